namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetLicensedOptions", IsWrapped=true)]
    public partial class FdkGetLicensedOptionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkParam[] @params;
    }
}
