namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkChangeStateExecute", IsWrapped=true)]
    public partial class FdkChangeStateExecuteRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkChangeStateModel changeStateModel;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkWorkflowDetail workflowDetail;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public bool oneOutcomeForAll;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public int vdocProcessingMode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public bool allDocumentsMustSucceed;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public bool launchAsync;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=7)]
        public FdkParam[] @params;
    }
}
