namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkSavePublishedOutputResponse", IsWrapped=true)]
    public partial class FdkSavePublishedOutputResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string objectId;
    }
}
