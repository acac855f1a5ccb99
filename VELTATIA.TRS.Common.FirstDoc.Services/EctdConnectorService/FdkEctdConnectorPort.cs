namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="EctdConnectorService.FdkEctdConnectorPort")]
    public interface FdkEctdConnectorPort {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkImportDocumentResponse FdkImportDocument(FdkImportDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkImportDocumentResponse> FdkImportDocumentAsync(FdkImportDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkActivateObjectResponse FdkActivateObject(FdkActivateObjectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkActivateObjectResponse> FdkActivateObjectAsync(FdkActivateObjectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkImportDocumentMtomResponse FdkImportDocumentMtom(FdkImportDocumentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkImportDocumentMtomResponse> FdkImportDocumentMtomAsync(FdkImportDocumentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkExecuteQueryResponse FdkExecuteQuery(FdkExecuteQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkExecuteQueryResponse> FdkExecuteQueryAsync(FdkExecuteQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkExecuteQueryXmlResponse FdkExecuteQueryXml(FdkExecuteQueryXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkExecuteQueryXmlResponse> FdkExecuteQueryXmlAsync(FdkExecuteQueryXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAllProductsResponse FdkGetAllProducts(FdkGetAllProductsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAllProductsResponse> FdkGetAllProductsAsync(FdkGetAllProductsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductClinicalDataResponse FdkGetProductClinicalData(FdkGetProductClinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductClinicalDataResponse> FdkGetProductClinicalDataAsync(FdkGetProductClinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductNonclinicalDataResponse FdkGetProductNonclinicalData(FdkGetProductNonclinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductNonclinicalDataResponse> FdkGetProductNonclinicalDataAsync(FdkGetProductNonclinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductQualityDataResponse FdkGetProductQualityData(FdkGetProductQualityDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductQualityDataResponse> FdkGetProductQualityDataAsync(FdkGetProductQualityDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductRegulatoryDataResponse FdkGetProductRegulatoryData(FdkGetProductRegulatoryDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductRegulatoryDataResponse> FdkGetProductRegulatoryDataAsync(FdkGetProductRegulatoryDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetEctdCompliantValueResponse FdkGetEctdCompliantValue(FdkGetEctdCompliantValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetEctdCompliantValueResponse> FdkGetEctdCompliantValueAsync(FdkGetEctdCompliantValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSaveEctdBackboneResponse FdkSaveEctdBackbone(FdkSaveEctdBackboneRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSaveEctdBackboneResponse> FdkSaveEctdBackboneAsync(FdkSaveEctdBackboneRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSaveEctdBackboneMtomResponse FdkSaveEctdBackboneMtom(FdkSaveEctdBackboneMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSaveEctdBackboneMtomResponse> FdkSaveEctdBackboneMtomAsync(FdkSaveEctdBackboneMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSavePublishedOutputResponse FdkSavePublishedOutput(FdkSavePublishedOutputRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSavePublishedOutputResponse> FdkSavePublishedOutputAsync(FdkSavePublishedOutputRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSavePublishedOutputMtomResponse FdkSavePublishedOutputMtom(FdkSavePublishedOutputMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSavePublishedOutputMtomResponse> FdkSavePublishedOutputMtomAsync(FdkSavePublishedOutputMtomRequest request);
    }
}
