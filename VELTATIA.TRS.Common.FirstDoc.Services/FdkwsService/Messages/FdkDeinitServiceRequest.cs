namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkDeinitService", IsWrapped=true)]
    public partial class FdkDeinitServiceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkParam[] @params;
    }
}
