namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkCreateRelation", IsWrapped=true)]
    public partial class FdkCreateRelationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string parentobjectId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string relationname;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string childobjectId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkParam[] @params;
    }
}
