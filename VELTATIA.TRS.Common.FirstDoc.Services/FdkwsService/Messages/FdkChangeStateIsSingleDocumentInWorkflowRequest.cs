namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkChangeStateIsSingleDocumentInWorkflow", IsWrapped=true)]
    public partial class FdkChangeStateIsSingleDocumentInWorkflowRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkChangeStateModel changeStateModel;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string workflowConfigId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public int vdocProcessingMode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkParam[] @params;
    }
}
