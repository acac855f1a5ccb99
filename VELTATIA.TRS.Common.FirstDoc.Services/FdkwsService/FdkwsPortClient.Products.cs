/*
 * Exposes the remote operations of the FdkwsPort contract as plain method calls on a WCF client:
 * view queries, reports, product listing, product clinical, nonclinical, quality and regulatory
 * data, interest state, view paths, licensed options and user source lists. Each operation shown
 * follows the same pattern. A public method packs loose arguments into a request wrapper. An
 * explicit interface implementation forwards that wrapper unchanged to the ClientBase channel. The
 * synchronous form then returns a single member of the response. Every call also carries the
 * caller's credentials and an optional FdkParam array, and nothing here validates or alters them.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// Packs the four arguments into a request and calls the contract operation synchronously
        /// through the interface cast. It returns only the result member, so the caller never
        /// handles the response wrapper. Arguments, including null arrays, are assigned as they are
        /// without any checks.
        /// </summary>
        public FdkFdkViewQuery FdkGetFdkViewQuery(string viewId, string[] selectedObjectIds, FdkServiceCredentials credentials, FdkParam[] @params) {
            // A new request object is created on every call, so concurrent calls through this
            // client never share request state. Nothing is sent until the contract call, so the
            // order of the assignments below does not matter.
            FdkGetFdkViewQueryRequest inValue = new FdkGetFdkViewQueryRequest();
            inValue.viewId = viewId;
            inValue.selectedObjectIds = selectedObjectIds;
            inValue.credentials = credentials;
            // The @ prefix is needed because params is a C# keyword. Nothing here rejects a null
            // array for this member.
            inValue.@params = @params;
            // The cast to FdkwsPort is required. The overload that takes the request wrapper is an
            // explicit interface implementation, which can only be reached through the interface
            // type. Without the cast, the call would not bind to any member of this class. No
            // try/catch surrounds it, so a transport or service fault propagates straight to the
            // caller.
            FdkGetFdkViewQueryResponse retVal = ((FdkwsPort)(this)).FdkGetFdkViewQuery(inValue);
            // Only this one member is unwrapped from the response. Any other content of the
            // response wrapper is dropped for synchronous callers.
            return retVal.result;
        }
        
        /// <summary>
        /// EditorBrowsableState.Advanced hides this member from code completion by default, which
        /// steers callers toward the argument-based overloads that take the request wrapper on
        /// their behalf.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetFdkViewQueryResponse> FdkwsPort.FdkGetFdkViewQueryAsync(FdkGetFdkViewQueryRequest request) {
            // The channel's task is returned as it is, without awaiting, so completion and any
            // fault are observed by whoever awaits it.
            return base.Channel.FdkGetFdkViewQueryAsync(request);
        }
        
        /// <summary>
        /// Async counterpart of FdkGetFdkViewQuery. It fills the same four request members but
        /// returns a task of the full response, so after awaiting, the caller must read the result
        /// member itself.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetFdkViewQueryResponse> FdkGetFdkViewQueryAsync(string viewId, string[] selectedObjectIds, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetFdkViewQueryRequest inValue = new FdkGetFdkViewQueryRequest();
            inValue.viewId = viewId;
            inValue.selectedObjectIds = selectedObjectIds;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Uses the same interface cast as the synchronous form, because the request-taking
            // async overload is also an explicit implementation.
            return ((FdkwsPort)(this)).FdkGetFdkViewQueryAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level report call. It passes the request to the channel unchanged and returns
        /// the complete response wrapper to the convenience method below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkReportManagerGetReportsResponse FdkwsPort.FdkReportManagerGetReports(FdkReportManagerGetReportsRequest request) {
            return base.Channel.FdkReportManagerGetReports(request);
        }
        
        /// <summary>
        /// Sends a batch of object ids together with a web context path and a docbase, and returns
        /// only the reportReturn string from the response. The string's content and format are
        /// decided by the service, not by this method.
        /// </summary>
        public string FdkReportManagerGetReports(string[] objectIds, string webContextPath, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReportManagerGetReportsRequest inValue = new FdkReportManagerGetReportsRequest();
            inValue.objectIds = objectIds;
            inValue.webContextPath = webContextPath;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Runs the call synchronously, blocking the calling thread until the channel returns a
            // response or throws.
            FdkReportManagerGetReportsResponse retVal = ((FdkwsPort)(this)).FdkReportManagerGetReports(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkReportManagerGetReportsResponse> FdkwsPort.FdkReportManagerGetReportsAsync(FdkReportManagerGetReportsRequest request) {
            return base.Channel.FdkReportManagerGetReportsAsync(request);
        }
        
        /// <summary>
        /// Builds the same five-member request as the synchronous report call. After awaiting, the
        /// caller reads reportReturn from the response, because this method does not unwrap it.
        /// </summary>
        public System.Threading.Tasks.Task<FdkReportManagerGetReportsResponse> FdkReportManagerGetReportsAsync(string[] objectIds, string webContextPath, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReportManagerGetReportsRequest inValue = new FdkReportManagerGetReportsRequest();
            inValue.objectIds = objectIds;
            inValue.webContextPath = webContextPath;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkReportManagerGetReportsAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the product listing request to the channel. It is reachable only through an
        /// FdkwsPort reference, such as the cast used by the overloads below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetAllProductsResponse FdkwsPort.FdkGetAllProducts(FdkGetAllProductsRequest request) {
            return base.Channel.FdkGetAllProducts(request);
        }
        
        /// <summary>
        /// Passes the filter and docbase through untouched, so any interpretation of the filter
        /// happens on the service. It returns the products array from the response, which this code
        /// neither copies nor checks for null.
        /// </summary>
        public FdkProductData[] FdkGetAllProducts(string filter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAllProductsRequest inValue = new FdkGetAllProductsRequest();
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetAllProductsResponse retVal = ((FdkwsPort)(this)).FdkGetAllProducts(inValue);
            return retVal.products;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetAllProductsResponse> FdkwsPort.FdkGetAllProductsAsync(FdkGetAllProductsRequest request) {
            return base.Channel.FdkGetAllProductsAsync(request);
        }
        
        /// <summary>
        /// Async product listing. It returns a task of FdkGetAllProductsResponse, so after
        /// awaiting, the caller reads products from the response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetAllProductsResponse> FdkGetAllProductsAsync(string filter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAllProductsRequest inValue = new FdkGetAllProductsRequest();
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetAllProductsAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level clinical data call, forwarding the request wrapper to the channel with no
        /// changes.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetProductClinicalDataResponse FdkwsPort.FdkGetProductClinicalData(FdkGetProductClinicalDataRequest request) {
            return base.Channel.FdkGetProductClinicalData(request);
        }
        
        /// <summary>
        /// Has the longest argument list in this class: a product code, four independent filters, a
        /// docbase, credentials and params, each assigned to the request member of the same name.
        /// Leaving a filter null simply leaves that request member null. The method returns the
        /// productClinicalData array.
        /// </summary>
        public FdkProductClinicalData[] FdkGetProductClinicalData(string productCode, string studyNumberFilter, string studyNameFilter, string studySiteFilter, string indicationFilter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductClinicalDataRequest inValue = new FdkGetProductClinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.studyNameFilter = studyNameFilter;
            inValue.studySiteFilter = studySiteFilter;
            inValue.indicationFilter = indicationFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // One synchronous round trip fetches all clinical records that match; this code
            // applies no paging or further filtering on the client.
            FdkGetProductClinicalDataResponse retVal = ((FdkwsPort)(this)).FdkGetProductClinicalData(inValue);
            return retVal.productClinicalData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetProductClinicalDataResponse> FdkwsPort.FdkGetProductClinicalDataAsync(FdkGetProductClinicalDataRequest request) {
            return base.Channel.FdkGetProductClinicalDataAsync(request);
        }
        
        /// <summary>
        /// Async clinical data call. It fills the same eight request members in the same way, and
        /// the caller unwraps productClinicalData after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetProductClinicalDataResponse> FdkGetProductClinicalDataAsync(string productCode, string studyNumberFilter, string studyNameFilter, string studySiteFilter, string indicationFilter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductClinicalDataRequest inValue = new FdkGetProductClinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.studyNameFilter = studyNameFilter;
            inValue.studySiteFilter = studySiteFilter;
            inValue.indicationFilter = indicationFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetProductClinicalDataAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level nonclinical data call, handed straight to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetProductNonclinicalDataResponse FdkwsPort.FdkGetProductNonclinicalData(FdkGetProductNonclinicalDataRequest request) {
            return base.Channel.FdkGetProductNonclinicalData(request);
        }
        
        /// <summary>
        /// Builds a request from a product code, a study number filter and a species filter, plus a
        /// docbase, credentials and params. It returns the productNonclinicalData array from the
        /// response.
        /// </summary>
        public FdkProductNonclinicalData[] FdkGetProductNonclinicalData(string productCode, string studyNumberFilter, string speciesFilter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductNonclinicalDataRequest inValue = new FdkGetProductNonclinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.speciesFilter = speciesFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetProductNonclinicalDataResponse retVal = ((FdkwsPort)(this)).FdkGetProductNonclinicalData(inValue);
            return retVal.productNonclinicalData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetProductNonclinicalDataResponse> FdkwsPort.FdkGetProductNonclinicalDataAsync(FdkGetProductNonclinicalDataRequest request) {
            return base.Channel.FdkGetProductNonclinicalDataAsync(request);
        }
        
        /// <summary>
        /// Async nonclinical data call. It returns a task of the whole response rather than the
        /// unwrapped array.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetProductNonclinicalDataResponse> FdkGetProductNonclinicalDataAsync(string productCode, string studyNumberFilter, string speciesFilter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductNonclinicalDataRequest inValue = new FdkGetProductNonclinicalDataRequest();
            inValue.productCode = productCode;
            inValue.studyNumberFilter = studyNumberFilter;
            inValue.speciesFilter = speciesFilter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetProductNonclinicalDataAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level quality data call, forwarded to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetProductQualityDataResponse FdkwsPort.FdkGetProductQualityData(FdkGetProductQualityDataRequest request) {
            return base.Channel.FdkGetProductQualityData(request);
        }
        
        /// <summary>
        /// Unlike the clinical and nonclinical calls, this one takes a single generic filter next
        /// to the product code. It returns the productQualityData array.
        /// </summary>
        public FdkProductQualityData[] FdkGetProductQualityData(string productCode, string filter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductQualityDataRequest inValue = new FdkGetProductQualityDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetProductQualityDataResponse retVal = ((FdkwsPort)(this)).FdkGetProductQualityData(inValue);
            return retVal.productQualityData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetProductQualityDataResponse> FdkwsPort.FdkGetProductQualityDataAsync(FdkGetProductQualityDataRequest request) {
            return base.Channel.FdkGetProductQualityDataAsync(request);
        }
        
        /// <summary>
        /// Async quality data call. It fills the same five members, and after awaiting, the caller
        /// reads productQualityData.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetProductQualityDataResponse> FdkGetProductQualityDataAsync(string productCode, string filter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductQualityDataRequest inValue = new FdkGetProductQualityDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetProductQualityDataAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level regulatory data call, forwarded to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetProductRegulatoryDataResponse FdkwsPort.FdkGetProductRegulatoryData(FdkGetProductRegulatoryDataRequest request) {
            return base.Channel.FdkGetProductRegulatoryData(request);
        }
        
        /// <summary>
        /// Same argument shape as the quality data call, but it returns FdkProductRegulatoryData
        /// entries from productRegulatoryData. Each entry nests application data and FdkParam
        /// arrays that the service fills in.
        /// </summary>
        public FdkProductRegulatoryData[] FdkGetProductRegulatoryData(string productCode, string filter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductRegulatoryDataRequest inValue = new FdkGetProductRegulatoryDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetProductRegulatoryDataResponse retVal = ((FdkwsPort)(this)).FdkGetProductRegulatoryData(inValue);
            return retVal.productRegulatoryData;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetProductRegulatoryDataResponse> FdkwsPort.FdkGetProductRegulatoryDataAsync(FdkGetProductRegulatoryDataRequest request) {
            return base.Channel.FdkGetProductRegulatoryDataAsync(request);
        }
        
        /// <summary>
        /// Async regulatory data call. It returns a task of the full response, so after awaiting,
        /// the caller must unwrap productRegulatoryData.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetProductRegulatoryDataResponse> FdkGetProductRegulatoryDataAsync(string productCode, string filter, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetProductRegulatoryDataRequest inValue = new FdkGetProductRegulatoryDataRequest();
            inValue.productCode = productCode;
            inValue.filter = filter;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetProductRegulatoryDataAsync(inValue);
        }
        
        /// <summary>
        /// The name of this contract operation starts with a lowercase letter, and so do its
        /// request and response types. Code calling it must use that exact casing.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        fdkRegisterInterestGetStateInfoForDocumentAndUserResponse FdkwsPort.fdkRegisterInterestGetStateInfoForDocumentAndUser(fdkRegisterInterestGetStateInfoForDocumentAndUserRequest request) {
            return base.Channel.fdkRegisterInterestGetStateInfoForDocumentAndUser(request);
        }
        
        /// <summary>
        /// Asks for the interest state of one object for one named user and returns the stateInfo
        /// array. Unlike most calls here, it sends no docbase.
        /// </summary>
        public FdkRegisterInterestStateInfoForUser[] fdkRegisterInterestGetStateInfoForDocumentAndUser(string objectId, string userName, FdkServiceCredentials credentials, FdkParam[] @params) {
            fdkRegisterInterestGetStateInfoForDocumentAndUserRequest inValue = new fdkRegisterInterestGetStateInfoForDocumentAndUserRequest();
            inValue.objectId = objectId;
            inValue.userName = userName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            fdkRegisterInterestGetStateInfoForDocumentAndUserResponse retVal = ((FdkwsPort)(this)).fdkRegisterInterestGetStateInfoForDocumentAndUser(inValue);
            return retVal.stateInfo;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<fdkRegisterInterestGetStateInfoForDocumentAndUserResponse> FdkwsPort.fdkRegisterInterestGetStateInfoForDocumentAndUserAsync(fdkRegisterInterestGetStateInfoForDocumentAndUserRequest request) {
            return base.Channel.fdkRegisterInterestGetStateInfoForDocumentAndUserAsync(request);
        }
        
        /// <summary>
        /// Async interest state call. It builds the same four-member request, and after awaiting,
        /// the caller reads stateInfo.
        /// </summary>
        public System.Threading.Tasks.Task<fdkRegisterInterestGetStateInfoForDocumentAndUserResponse> fdkRegisterInterestGetStateInfoForDocumentAndUserAsync(string objectId, string userName, FdkServiceCredentials credentials, FdkParam[] @params) {
            fdkRegisterInterestGetStateInfoForDocumentAndUserRequest inValue = new fdkRegisterInterestGetStateInfoForDocumentAndUserRequest();
            inValue.objectId = objectId;
            inValue.userName = userName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).fdkRegisterInterestGetStateInfoForDocumentAndUserAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level view path call, forwarded to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkComputeViewPathResponse FdkwsPort.FdkComputeViewPath(FdkComputeViewPathRequest request) {
            return base.Channel.FdkComputeViewPath(request);
        }
        
        /// <summary>
        /// Sends a single object id and a docbase, and returns the path string that the service
        /// computes.
        /// </summary>
        public string FdkComputeViewPath(string objectId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkComputeViewPathRequest inValue = new FdkComputeViewPathRequest();
            inValue.objectId = objectId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkComputeViewPathResponse retVal = ((FdkwsPort)(this)).FdkComputeViewPath(inValue);
            return retVal.path;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkComputeViewPathResponse> FdkwsPort.FdkComputeViewPathAsync(FdkComputeViewPathRequest request) {
            return base.Channel.FdkComputeViewPathAsync(request);
        }
        
        /// <summary>
        /// Async view path call. After awaiting, the caller reads path from the response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkComputeViewPathResponse> FdkComputeViewPathAsync(string objectId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkComputeViewPathRequest inValue = new FdkComputeViewPathRequest();
            inValue.objectId = objectId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkComputeViewPathAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level licensed options call, forwarded to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetLicensedOptionsResponse FdkwsPort.FdkGetLicensedOptions(FdkGetLicensedOptionsRequest request) {
            return base.Channel.FdkGetLicensedOptions(request);
        }
        
        /// <summary>
        /// Takes only credentials and params, so the request carries no object or docbase. It
        /// returns the licensedOptions string as the service sends it.
        /// </summary>
        public string FdkGetLicensedOptions(FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetLicensedOptionsRequest inValue = new FdkGetLicensedOptionsRequest();
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetLicensedOptionsResponse retVal = ((FdkwsPort)(this)).FdkGetLicensedOptions(inValue);
            return retVal.licensedOptions;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetLicensedOptionsResponse> FdkwsPort.FdkGetLicensedOptionsAsync(FdkGetLicensedOptionsRequest request) {
            return base.Channel.FdkGetLicensedOptionsAsync(request);
        }
        
        /// <summary>
        /// Async licensed options call. After awaiting, the caller reads licensedOptions from the
        /// response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetLicensedOptionsResponse> FdkGetLicensedOptionsAsync(FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetLicensedOptionsRequest inValue = new FdkGetLicensedOptionsRequest();
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetLicensedOptionsAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level viewer path call, forwarded to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkComputeTrsViewerPathResponse FdkwsPort.FdkComputeTrsViewerPath(FdkComputeTrsViewerPathRequest request) {
            return base.Channel.FdkComputeTrsViewerPath(request);
        }
        
        /// <summary>
        /// Same inputs as FdkComputeViewPath, but it returns the structured
        /// FdkComputeTrsViewerPathResult from the result member instead of a plain string.
        /// </summary>
        public FdkComputeTrsViewerPathResult FdkComputeTrsViewerPath(string objectId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkComputeTrsViewerPathRequest inValue = new FdkComputeTrsViewerPathRequest();
            inValue.objectId = objectId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkComputeTrsViewerPathResponse retVal = ((FdkwsPort)(this)).FdkComputeTrsViewerPath(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkComputeTrsViewerPathResponse> FdkwsPort.FdkComputeTrsViewerPathAsync(FdkComputeTrsViewerPathRequest request) {
            return base.Channel.FdkComputeTrsViewerPathAsync(request);
        }
        
        /// <summary>
        /// Async viewer path call. It returns the response task, so the caller unwraps result after
        /// awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkComputeTrsViewerPathResponse> FdkComputeTrsViewerPathAsync(string objectId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkComputeTrsViewerPathRequest inValue = new FdkComputeTrsViewerPathRequest();
            inValue.objectId = objectId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkComputeTrsViewerPathAsync(inValue);
        }
        
        /// <summary>
        /// Contract-level user source list call, forwarded to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetUserSourceListResponse FdkwsPort.FdkGetUserSourceList(FdkGetUserSourceListRequest request) {
            return base.Channel.FdkGetUserSourceList(request);
        }
        
        /// <summary>
        /// Sends a docbase with credentials and params, and returns the user_source_list string
        /// array. The underscore in that member name must be used as it is written.
        /// </summary>
        public string[] FdkGetUserSourceList(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetUserSourceListRequest inValue = new FdkGetUserSourceListRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetUserSourceListResponse retVal = ((FdkwsPort)(this)).FdkGetUserSourceList(inValue);
            return retVal.user_source_list;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetUserSourceListResponse> FdkwsPort.FdkGetUserSourceListAsync(FdkGetUserSourceListRequest request) {
            return base.Channel.FdkGetUserSourceListAsync(request);
        }
        
        /// <summary>
        /// Async user source list call, built the same way. After awaiting, the caller reads
        /// user_source_list from the response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetUserSourceListResponse> FdkGetUserSourceListAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetUserSourceListRequest inValue = new FdkGetUserSourceListRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetUserSourceListAsync(inValue);
        }
    }
}
