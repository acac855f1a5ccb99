namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkDictMaintGetDictionaryEntries", IsWrapped=true)]
    public partial class FdkDictMaintGetDictionaryEntriesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string dictionaryName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string filter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public bool activeValuesOnly;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkParam[] @params;
    }
}
