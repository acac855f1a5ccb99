namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetAllGroups", IsWrapped=true)]
    public partial class FdkGetAllGroupsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public bool enabledGroupsOnly;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkParam[] @params;
    }
}
