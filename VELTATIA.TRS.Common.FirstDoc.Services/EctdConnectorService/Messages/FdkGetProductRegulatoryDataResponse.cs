namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetProductRegulatoryDataResponse", IsWrapped=true)]
    public partial class FdkGetProductRegulatoryDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkProductRegulatoryData[] productRegulatoryData;
    }
}
