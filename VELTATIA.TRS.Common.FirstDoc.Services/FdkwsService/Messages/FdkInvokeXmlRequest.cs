namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkInvokeXml", IsWrapped=true)]
    public partial class FdkInvokeXmlRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string methodName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string[] arguments;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string @params;
    }
}
