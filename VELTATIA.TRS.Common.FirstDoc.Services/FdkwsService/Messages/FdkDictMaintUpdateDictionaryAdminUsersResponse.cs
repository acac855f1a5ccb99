namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkDictMaintUpdateDictionaryAdminUsersResponse", IsWrapped=true)]
    public partial class FdkDictMaintUpdateDictionaryAdminUsersResponse {
    }
}
