namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetProductNonclinicalData", IsWrapped=true)]
    public partial class FdkGetProductNonclinicalDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public string productCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        public string studyNumberFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        public string speciesFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=3)]
        public string docbase;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=4)]
        public FdkServiceCredentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=5)]
        public FdkParam[] @params;
    }
}
