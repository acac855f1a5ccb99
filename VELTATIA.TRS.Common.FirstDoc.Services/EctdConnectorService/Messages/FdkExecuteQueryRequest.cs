namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkExecuteQuery", IsWrapped=true)]
    public partial class FdkExecuteQueryRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string dql;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string[] docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public int maxResults;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public int skipRows;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkParam[] @params;
    }
}
