namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkCheckinMtom", IsWrapped=true)]
    public partial class FdkCheckinMtomRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string objectId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkCheckinVersion version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string logEntry;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public bool retainLock;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceValueObject properties;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public byte[] content;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkContentData contentData;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=7)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=8)]
        public FdkParam[] @params;
    }
}
