namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPrintGetPrintSummaries", IsWrapped=true)]
    public partial class FdkPrintGetPrintSummariesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkPrintModel printModel;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkParam[] @params;
    }
}
