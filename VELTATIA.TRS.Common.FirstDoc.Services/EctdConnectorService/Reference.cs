namespace VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.jalvania.com/fdk/common")]
    public enum FdkDataType {
        
        /// <remarks/>
        fdString,
        
        /// <remarks/>
        fdDate,
        
        /// <remarks/>
        fdBoolean,
        
        /// <remarks/>
        fdInteger,
        
        /// <remarks/>
        fdLong,
        
        /// <remarks/>
        fdDouble,
        
        /// <remarks/>
        fdId,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.jalvania.com/fdk/common")]
    public enum FdkCheckinVersion {
        
        /// <remarks/>
        fdMajorVersion,
        
        /// <remarks/>
        fdMinorVersion,
        
        /// <remarks/>
        fdSameVersion,
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FdkEctdConnectorPortClient : System.ServiceModel.ClientBase<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort>, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort {
        
        public FdkEctdConnectorPortClient() {
        }
        
#if NETFRAMEWORK
        public FdkEctdConnectorPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FdkEctdConnectorPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FdkEctdConnectorPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
#endif
        
        public FdkEctdConnectorPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkImportDocument(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentRequest request) {
            return base.Channel.FdkImportDocument(request);
        }
        
        public string FdkImportDocument(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject objectProperties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkImportDocument(inValue);
            return retVal.newId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkImportDocumentAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentRequest request) {
            return base.Channel.FdkImportDocumentAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentResponse> FdkImportDocumentAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject objectProperties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkImportDocumentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkActivateObject(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectRequest request) {
            return base.Channel.FdkActivateObject(request);
        }
        
        public void FdkActivateObject(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectDocInfo[] docInfo, bool runAsynchronously, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectRequest();
            inValue.docInfo = docInfo;
            inValue.runAsynchronously = runAsynchronously;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkActivateObject(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkActivateObjectAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectRequest request) {
            return base.Channel.FdkActivateObjectAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectResponse> FdkActivateObjectAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectDocInfo[] docInfo, bool runAsynchronously, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkActivateObjectRequest();
            inValue.docInfo = docInfo;
            inValue.runAsynchronously = runAsynchronously;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkActivateObjectAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkImportDocumentMtom(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomRequest request) {
            return base.Channel.FdkImportDocumentMtom(request);
        }
        
        public string FdkImportDocumentMtom(byte[] content, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject objectProperties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomRequest();
            inValue.content = content;
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkImportDocumentMtom(inValue);
            return retVal.newId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkImportDocumentMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomRequest request) {
            return base.Channel.FdkImportDocumentMtomAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomResponse> FdkImportDocumentMtomAsync(byte[] content, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject objectProperties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkImportDocumentMtomRequest();
            inValue.content = content;
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkImportDocumentMtomAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkExecuteQuery(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryRequest request) {
            return base.Channel.FdkExecuteQuery(request);
        }
        
        public VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceQueryResults FdkExecuteQuery(string dql, string[] docbase, int maxResults, int skipRows, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkExecuteQuery(inValue);
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkExecuteQueryAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryRequest request) {
            return base.Channel.FdkExecuteQueryAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryResponse> FdkExecuteQueryAsync(string dql, string[] docbase, int maxResults, int skipRows, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkExecuteQueryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkExecuteQueryXml(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlRequest request) {
            return base.Channel.FdkExecuteQueryXml(request);
        }
        
        public string FdkExecuteQueryXml(string dql, string[] docbase, int maxResults, int skipRows, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkExecuteQueryXml(inValue);
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkExecuteQueryXmlAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlRequest request) {
            return base.Channel.FdkExecuteQueryXmlAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlResponse> FdkExecuteQueryXmlAsync(string dql, string[] docbase, int maxResults, int skipRows, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkExecuteQueryXmlRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkExecuteQueryXmlAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetAllProducts(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsRequest request) {
            return base.Channel.FdkGetAllProducts(request);
        }
        
        public VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkProductData[] FdkGetAllProducts(string filter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsRequest();
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetAllProducts(inValue);
            return retVal.products;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetAllProductsAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsRequest request) {
            return base.Channel.FdkGetAllProductsAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsResponse> FdkGetAllProductsAsync(string filter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetAllProductsRequest();
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetAllProductsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductClinicalData(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataRequest request) {
            return base.Channel.FdkGetProductClinicalData(request);
        }
        
        public VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkProductClinicalData[] FdkGetProductClinicalData(string productCode, string studyNumberFilter, string studyNameFilter, string studySiteFilter, string indicationFilter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.studyNameFilter = studyNameFilter;
            inValue.studySiteFilter = studySiteFilter;
            inValue.indicationFilter = indicationFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductClinicalData(inValue);
            return retVal.productClinicalData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductClinicalDataAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataRequest request) {
            return base.Channel.FdkGetProductClinicalDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataResponse> FdkGetProductClinicalDataAsync(string productCode, string studyNumberFilter, string studyNameFilter, string studySiteFilter, string indicationFilter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductClinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.studyNameFilter = studyNameFilter;
            inValue.studySiteFilter = studySiteFilter;
            inValue.indicationFilter = indicationFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductClinicalDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductNonclinicalData(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataRequest request) {
            return base.Channel.FdkGetProductNonclinicalData(request);
        }
        
        public VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkProductNonclinicalData[] FdkGetProductNonclinicalData(string productCode, string studyNumberFilter, string speciesFilter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.speciesFilter = speciesFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductNonclinicalData(inValue);
            return retVal.productNonclinicalData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductNonclinicalDataAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataRequest request) {
            return base.Channel.FdkGetProductNonclinicalDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataResponse> FdkGetProductNonclinicalDataAsync(string productCode, string studyNumberFilter, string speciesFilter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductNonclinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.speciesFilter = speciesFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductNonclinicalDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductQualityData(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataRequest request) {
            return base.Channel.FdkGetProductQualityData(request);
        }
        
        public VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkProductQualityData[] FdkGetProductQualityData(string productCode, string filter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductQualityData(inValue);
            return retVal.productQualityData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductQualityDataAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataRequest request) {
            return base.Channel.FdkGetProductQualityDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataResponse> FdkGetProductQualityDataAsync(string productCode, string filter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductQualityDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductQualityDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductRegulatoryData(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataRequest request) {
            return base.Channel.FdkGetProductRegulatoryData(request);
        }
        
        public VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkProductRegulatoryData[] FdkGetProductRegulatoryData(string productCode, string filter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductRegulatoryData(inValue);
            return retVal.productRegulatoryData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetProductRegulatoryDataAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataRequest request) {
            return base.Channel.FdkGetProductRegulatoryDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataResponse> FdkGetProductRegulatoryDataAsync(string productCode, string filter, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetProductRegulatoryDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetProductRegulatoryDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetEctdCompliantValue(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueRequest request) {
            return base.Channel.FdkGetEctdCompliantValue(request);
        }
        
        public string FdkGetEctdCompliantValue(string documentType, string propertyName, string niceValue, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueRequest();
            inValue.documentType = documentType;
            inValue.propertyName = propertyName;
            inValue.niceValue = niceValue;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetEctdCompliantValue(inValue);
            return retVal.ectdCompliantValue;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkGetEctdCompliantValueAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueRequest request) {
            return base.Channel.FdkGetEctdCompliantValueAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueResponse> FdkGetEctdCompliantValueAsync(string documentType, string propertyName, string niceValue, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkGetEctdCompliantValueRequest();
            inValue.documentType = documentType;
            inValue.propertyName = propertyName;
            inValue.niceValue = niceValue;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkGetEctdCompliantValueAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSaveEctdBackbone(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneRequest request) {
            return base.Channel.FdkSaveEctdBackbone(request);
        }
        
        public string FdkSaveEctdBackbone(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneRequest();
            inValue.version = version;
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSaveEctdBackbone(inValue);
            return retVal.backboneId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSaveEctdBackboneAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneRequest request) {
            return base.Channel.FdkSaveEctdBackboneAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneResponse> FdkSaveEctdBackboneAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneRequest();
            inValue.version = version;
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSaveEctdBackboneAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSaveEctdBackboneMtom(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomRequest request) {
            return base.Channel.FdkSaveEctdBackboneMtom(request);
        }
        
        public string FdkSaveEctdBackboneMtom(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, byte[] content, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomRequest();
            inValue.version = version;
            inValue.properties = properties;
            inValue.content = content;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSaveEctdBackboneMtom(inValue);
            return retVal.backboneId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSaveEctdBackboneMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomRequest request) {
            return base.Channel.FdkSaveEctdBackboneMtomAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomResponse> FdkSaveEctdBackboneMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, byte[] content, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSaveEctdBackboneMtomRequest();
            inValue.version = version;
            inValue.properties = properties;
            inValue.content = content;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSaveEctdBackboneMtomAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSavePublishedOutput(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputRequest request) {
            return base.Channel.FdkSavePublishedOutput(request);
        }
        
        public string FdkSavePublishedOutput(string xmlBackboneId, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputRequest();
            inValue.xmlBackboneId = xmlBackboneId;
            inValue.version = version;
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSavePublishedOutput(inValue);
            return retVal.objectId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSavePublishedOutputAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputRequest request) {
            return base.Channel.FdkSavePublishedOutputAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputResponse> FdkSavePublishedOutputAsync(string xmlBackboneId, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputRequest();
            inValue.xmlBackboneId = xmlBackboneId;
            inValue.version = version;
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSavePublishedOutputAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSavePublishedOutputMtom(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomRequest request) {
            return base.Channel.FdkSavePublishedOutputMtom(request);
        }
        
        public string FdkSavePublishedOutputMtom(string xmlBackboneId, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, byte[] content, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomRequest();
            inValue.xmlBackboneId = xmlBackboneId;
            inValue.version = version;
            inValue.properties = properties;
            inValue.content = content;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSavePublishedOutputMtom(inValue);
            return retVal.objectId;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort.FdkSavePublishedOutputMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomRequest request) {
            return base.Channel.FdkSavePublishedOutputMtomAsync(request);
        }
        
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomResponse> FdkSavePublishedOutputMtomAsync(string xmlBackboneId, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkCheckinVersion version, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceValueObject properties, byte[] content, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkParam[] @params) {
            VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomRequest inValue = new VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkSavePublishedOutputMtomRequest();
            inValue.xmlBackboneId = xmlBackboneId;
            inValue.version = version;
            inValue.properties = properties;
            inValue.content = content;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService.FdkEctdConnectorPort)(this)).FdkSavePublishedOutputMtomAsync(inValue);
        }
    }
}
