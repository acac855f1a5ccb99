namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkInboxUpdateAttachmentProgressStatus", IsWrapped=true)]
    public partial class FdkInboxUpdateAttachmentProgressStatusRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string taskId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public FdkInboxTaskAttachment attachment;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string newStatus;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkParam[] @params;
    }
}
