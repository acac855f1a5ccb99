namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkPublicSavedSearchExecute", IsWrapped=true)]
    public partial class FdkPublicSavedSearchExecuteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string objectId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string appName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string[] selectedUsers;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public string objectName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkParam[] @params;
    }
}
