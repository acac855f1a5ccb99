namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetProductClinicalData", IsWrapped=true)]
    public partial class FdkGetProductClinicalDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string productCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string studyNumberFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string studyNameFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string studySiteFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public string indicationFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=6)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=7)]
        public FdkParam[] @params;
    }
}
