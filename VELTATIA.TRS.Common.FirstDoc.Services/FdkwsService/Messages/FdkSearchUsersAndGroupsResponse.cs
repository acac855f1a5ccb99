namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkSearchUsersAndGroupsResponse", IsWrapped=true)]
    public partial class FdkSearchUsersAndGroupsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkServiceQueryResults results;
    }
}
