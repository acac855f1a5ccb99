namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPrintGetAvailablePrintRecipientsFromQuery", IsWrapped=true)]
    public partial class FdkPrintGetAvailablePrintRecipientsFromQueryRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkPrintDocument printDocument;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string sQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkParam[] @params;
    }
}
