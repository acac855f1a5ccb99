namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkViewContentMtom", IsWrapped=true)]
    public partial class FdkViewContentMtomRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string objectId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string requestedFormat;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string requestedPageModifier;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public bool returnContent;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkParam[] @params;
    }
}
