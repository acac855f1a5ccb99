namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkCopyUser", IsWrapped=true)]
    public partial class FdkCopyUserRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string oldUserName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string newUserName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string osName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public bool doDisableOriginal;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkParam[] @params;
    }
}
