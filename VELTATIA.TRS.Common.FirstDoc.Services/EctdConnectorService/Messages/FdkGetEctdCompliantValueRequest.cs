namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetEctdCompliantValue", IsWrapped=true)]
    public partial class FdkGetEctdCompliantValueRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string documentType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string propertyName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string niceValue;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkParam[] @params;
    }
}
