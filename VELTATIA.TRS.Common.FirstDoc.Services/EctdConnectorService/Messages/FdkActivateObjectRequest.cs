namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkActivateObject", IsWrapped=true)]
    public partial class FdkActivateObjectRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkActivateObjectDocInfo[] docInfo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public bool runAsynchronously;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkParam[] @params;
    }
}
