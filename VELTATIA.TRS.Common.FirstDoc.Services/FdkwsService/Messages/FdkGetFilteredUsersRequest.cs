namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetFilteredUsers", IsWrapped=true)]
    public partial class FdkGetFilteredUsersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string usersQuery;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string filterText;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkRecipient[] currentPath;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string userGroupBrowserClass;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public bool isCaseSensitive;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=7)]
        public FdkParam[] @params;
    }
}
