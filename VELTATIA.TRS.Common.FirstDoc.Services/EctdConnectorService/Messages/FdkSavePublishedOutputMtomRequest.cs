namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkSavePublishedOutputMtom", IsWrapped=true)]
    public partial class FdkSavePublishedOutputMtomRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string xmlBackboneId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkCheckinVersion version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkServiceValueObject properties;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public byte[] content;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkParam[] @params;
    }
}
