namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPrintGetPrintModel", IsWrapped=true)]
    public partial class FdkPrintGetPrintModelRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string[] objectIds;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkPrinter[] localPrinters;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkParam[] @params;
    }
}
