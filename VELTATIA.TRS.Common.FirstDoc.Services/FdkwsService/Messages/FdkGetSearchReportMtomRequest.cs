namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetSearchReportMtom", IsWrapped=true)]
    public partial class FdkGetSearchReportMtomRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string query;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string rptDefnTitle;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string rptFormatTitle;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public FdkParam[] reportParams;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkDataDisplayPair[] displayProperties;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=7)]
        public FdkParam[] @params;
    }
}
