namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse", IsWrapped=true)]
    public partial class FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkUserGroupFilteredQueryResults results;
    }
}
