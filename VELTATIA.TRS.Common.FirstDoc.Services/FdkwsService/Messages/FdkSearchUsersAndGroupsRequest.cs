namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkSearchUsersAndGroups", IsWrapped=true)]
    public partial class FdkSearchUsersAndGroupsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string userOrGroupName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public bool enabledUsersOnly;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkParam[] @params;
    }
}
