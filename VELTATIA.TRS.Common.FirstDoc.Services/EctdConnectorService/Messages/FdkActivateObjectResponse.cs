namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkActivateObjectResponse", IsWrapped=true)]
    public partial class FdkActivateObjectResponse {
    }
}
