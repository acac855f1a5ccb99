namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkSaveEctdBackboneMtomResponse", IsWrapped=true)]
    public partial class FdkSaveEctdBackboneMtomResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string backboneId;
    }
}
