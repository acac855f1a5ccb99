namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetSubObjects", IsWrapped=true)]
    public partial class FdkGetSubObjectsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string parentFolderPath;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string scope;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public bool foldersOnly;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkParam[] @params;
    }
}
