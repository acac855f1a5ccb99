namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkSavePublishedOutputMtomResponse", IsWrapped=true)]
    public partial class FdkSavePublishedOutputMtomResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string objectId;
    }
}
