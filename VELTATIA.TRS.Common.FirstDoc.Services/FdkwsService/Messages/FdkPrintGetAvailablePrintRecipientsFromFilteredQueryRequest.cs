namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPrintGetAvailablePrintRecipientsFromFilteredQuery", IsWrapped=true)]
    public partial class FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkPrintDocument printDocument;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string sQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string filterText;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkRecipient[] currentPath;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public bool isCaseSensitive;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkParam[] @params;
    }
}
