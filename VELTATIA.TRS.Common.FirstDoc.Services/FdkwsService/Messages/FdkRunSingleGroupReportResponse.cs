namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkRunSingleGroupReportResponse", IsWrapped=true)]
    public partial class FdkRunSingleGroupReportResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkReportFileResult reportReturn;
    }
}
