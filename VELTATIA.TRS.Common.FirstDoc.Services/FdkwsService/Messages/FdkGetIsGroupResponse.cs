namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetIsGroupResponse", IsWrapped=true)]
    public partial class FdkGetIsGroupResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public bool result;
    }
}
