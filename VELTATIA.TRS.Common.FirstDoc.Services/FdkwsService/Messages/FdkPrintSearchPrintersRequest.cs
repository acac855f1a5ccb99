namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPrintSearchPrinters", IsWrapped=true)]
    public partial class FdkPrintSearchPrintersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string[] objectIds;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkPrinter[] availablePrinters;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string filterText;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkParam[] @params;
    }
}
