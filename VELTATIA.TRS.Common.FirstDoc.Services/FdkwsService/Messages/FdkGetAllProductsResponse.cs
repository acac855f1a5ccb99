namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FdkGetAllProductsResponse", IsWrapped=true)]
    public partial class FdkGetAllProductsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        public FdkProductData[] products;
    }
}
