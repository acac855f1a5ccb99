namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkViewContentMtomResponse", IsWrapped=true)]
    public partial class FdkViewContentMtomResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkViewContentDataMtom results;
    }
}
