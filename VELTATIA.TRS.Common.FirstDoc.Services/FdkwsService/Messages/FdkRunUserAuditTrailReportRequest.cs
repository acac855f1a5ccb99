namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkRunUserAuditTrailReport", IsWrapped=true)]
    public partial class FdkRunUserAuditTrailReportRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string userName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string objectId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string startDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string endDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkParam[] @params;
    }
}
