namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkValidateActionResponse", IsWrapped=true)]
    public partial class FdkValidateActionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkValidateActionResult[] results;
    }
}
