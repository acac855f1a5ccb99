namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService
{
    /// <summary>Service Client</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort
    {

        public FdkwsPortClient()
        {
        }

#if NETFRAMEWORK
        public FdkwsPortClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public FdkwsPortClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public FdkwsPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }
#endif

        public FdkwsPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        /// <summary>Gets a list of available docbases</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetDocbaseListResponse FdkwsPort.FdkGetDocbaseList(FdkGetDocbaseListRequest request)
        {
            return base.Channel.FdkGetDocbaseList(request);
        }

        /// <summary>Gets a list of available docbases</summary>
        public FdkDocbaseInfo[] FdkGetDocbaseList(FdkParam[] @params)
        {
            FdkGetDocbaseListRequest inValue = new FdkGetDocbaseListRequest();
            inValue.@params = @params;
            FdkGetDocbaseListResponse retVal = ((FdkwsPort)(this)).FdkGetDocbaseList(inValue);
            return retVal.docbases;
        }

        /// <summary>Gets a list of available docbases</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetDocbaseListResponse> FdkwsPort.FdkGetDocbaseListAsync(FdkGetDocbaseListRequest request)
        {
            return base.Channel.FdkGetDocbaseListAsync(request);
        }

        /// <summary>Gets a list of available docbases</summary>
        public System.Threading.Tasks.Task<FdkGetDocbaseListResponse> FdkGetDocbaseListAsync(FdkParam[] @params)
        {
            FdkGetDocbaseListRequest inValue = new FdkGetDocbaseListRequest();
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetDocbaseListAsync(inValue);
        }

        /// <summary>Open a session and authenticate the caller</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInitServiceResponse FdkwsPort.FdkInitService(FdkInitServiceRequest request)
        {
            return base.Channel.FdkInitService(request);
        }

        /// <summary>Open a session and authenticate the caller</summary>
        public FdkServiceCredentials FdkInitService(FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkInitServiceRequest inValue = new FdkInitServiceRequest();
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkInitServiceResponse retVal = ((FdkwsPort)(this)).FdkInitService(inValue);
            return retVal.result;
        }

        /// <summary>Open a session and authenticate the caller</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInitServiceResponse> FdkwsPort.FdkInitServiceAsync(FdkInitServiceRequest request)
        {
            return base.Channel.FdkInitServiceAsync(request);
        }

        /// <summary>Open a session and authenticate the caller</summary>
        public System.Threading.Tasks.Task<FdkInitServiceResponse> FdkInitServiceAsync(FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkInitServiceRequest inValue = new FdkInitServiceRequest();
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInitServiceAsync(inValue);
        }

        /// <summary>Close a session</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDeinitServiceResponse FdkwsPort.FdkDeinitService(FdkDeinitServiceRequest request)
        {
            return base.Channel.FdkDeinitService(request);
        }

        /// <summary>Close a session</summary>
        public void FdkDeinitService(FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkDeinitServiceRequest inValue = new FdkDeinitServiceRequest();
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDeinitServiceResponse retVal = ((FdkwsPort)(this)).FdkDeinitService(inValue);
        }

        /// <summary>Close a session</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDeinitServiceResponse> FdkwsPort.FdkDeinitServiceAsync(FdkDeinitServiceRequest request)
        {
            return base.Channel.FdkDeinitServiceAsync(request);
        }

        /// <summary>Close a session</summary>
        public System.Threading.Tasks.Task<FdkDeinitServiceResponse> FdkDeinitServiceAsync(FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkDeinitServiceRequest inValue = new FdkDeinitServiceRequest();
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDeinitServiceAsync(inValue);
        }

        /// <summary>Gets selected properties of a docbase</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetFdkDocbaseInfoResponse FdkwsPort.FdkGetFdkDocbaseInfo(FdkGetFdkDocbaseInfoRequest request)
        {
            return base.Channel.FdkGetFdkDocbaseInfo(request);
        }

        /// <summary>Gets selected properties of a docbase</summary>
        public FdkFdkDocbaseInfo FdkGetFdkDocbaseInfo(string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetFdkDocbaseInfoRequest inValue = new FdkGetFdkDocbaseInfoRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetFdkDocbaseInfoResponse retVal = ((FdkwsPort)(this)).FdkGetFdkDocbaseInfo(inValue);
            return retVal.results;
        }

        /// <summary>Gets selected properties of a docbase</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetFdkDocbaseInfoResponse> FdkwsPort.FdkGetFdkDocbaseInfoAsync(FdkGetFdkDocbaseInfoRequest request)
        {
            return base.Channel.FdkGetFdkDocbaseInfoAsync(request);
        }

        /// <summary>Gets selected properties of a docbase</summary>
        public System.Threading.Tasks.Task<FdkGetFdkDocbaseInfoResponse> FdkGetFdkDocbaseInfoAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetFdkDocbaseInfoRequest inValue = new FdkGetFdkDocbaseInfoRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetFdkDocbaseInfoAsync(inValue);
        }

        /// <summary>Retrieve administration methods application names</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetApplicationNamesForUserResponse FdkwsPort.FdkGetApplicationNamesForUser(FdkGetApplicationNamesForUserRequest request)
        {
            return base.Channel.FdkGetApplicationNamesForUser(request);
        }

        /// <summary>Retrieve administration methods application names</summary>
        public string[] FdkGetApplicationNamesForUser(string docbase, string username, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetApplicationNamesForUserRequest inValue = new FdkGetApplicationNamesForUserRequest();
            inValue.docbase = docbase;
            inValue.username = username;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetApplicationNamesForUserResponse retVal = ((FdkwsPort)(this)).FdkGetApplicationNamesForUser(inValue);
            return retVal.application_names;
        }

        /// <summary>Retrieve administration methods application names</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetApplicationNamesForUserResponse> FdkwsPort.FdkGetApplicationNamesForUserAsync(FdkGetApplicationNamesForUserRequest request)
        {
            return base.Channel.FdkGetApplicationNamesForUserAsync(request);
        }

        /// <summary>Retrieve administration methods application names</summary>
        public System.Threading.Tasks.Task<FdkGetApplicationNamesForUserResponse> FdkGetApplicationNamesForUserAsync(string docbase, string username, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetApplicationNamesForUserRequest inValue = new FdkGetApplicationNamesForUserRequest();
            inValue.docbase = docbase;
            inValue.username = username;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetApplicationNamesForUserAsync(inValue);
        }

        /// <summary>Retrieve i18n NLS properties for the web/administration clients</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetNlsPropertiesResponse FdkwsPort.FdkGetNlsProperties(FdkGetNlsPropertiesRequest request)
        {
            return base.Channel.FdkGetNlsProperties(request);
        }

        /// <summary>Retrieve i18n NLS properties for the web/administration clients</summary>
        public FdkDataDisplayPair[] FdkGetNlsProperties(string docbase, string applicationName, string locale, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetNlsPropertiesRequest inValue = new FdkGetNlsPropertiesRequest();
            inValue.docbase = docbase;
            inValue.applicationName = applicationName;
            inValue.locale = locale;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetNlsPropertiesResponse retVal = ((FdkwsPort)(this)).FdkGetNlsProperties(inValue);
            return retVal.properties;
        }

        /// <summary>Retrieve i18n NLS properties for the web/administration clients</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetNlsPropertiesResponse> FdkwsPort.FdkGetNlsPropertiesAsync(FdkGetNlsPropertiesRequest request)
        {
            return base.Channel.FdkGetNlsPropertiesAsync(request);
        }

        /// <summary>Retrieve i18n NLS properties for the web/administration clients</summary>
        public System.Threading.Tasks.Task<FdkGetNlsPropertiesResponse> FdkGetNlsPropertiesAsync(string docbase, string applicationName, string locale, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetNlsPropertiesRequest inValue = new FdkGetNlsPropertiesRequest();
            inValue.docbase = docbase;
            inValue.applicationName = applicationName;
            inValue.locale = locale;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetNlsPropertiesAsync(inValue);
        }

        /// <summary>Determine if action is valid on an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkValidateActionResponse FdkwsPort.FdkValidateAction(FdkValidateActionRequest request)
        {
            return base.Channel.FdkValidateAction(request);
        }

        /// <summary>Determine if action is valid on an object</summary>
        public FdkValidateActionResult[] FdkValidateAction(string docbase, FdkValidateActionArguments[] validateArgs, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkValidateActionRequest inValue = new FdkValidateActionRequest();
            inValue.docbase = docbase;
            inValue.validateArgs = validateArgs;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkValidateActionResponse retVal = ((FdkwsPort)(this)).FdkValidateAction(inValue);
            return retVal.results;
        }

        /// <summary>Determine if action is valid on an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkValidateActionResponse> FdkwsPort.FdkValidateActionAsync(FdkValidateActionRequest request)
        {
            return base.Channel.FdkValidateActionAsync(request);
        }

        /// <summary>Determine if action is valid on an object</summary>
        public System.Threading.Tasks.Task<FdkValidateActionResponse> FdkValidateActionAsync(string docbase, FdkValidateActionArguments[] validateArgs, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkValidateActionRequest inValue = new FdkValidateActionRequest();
            inValue.docbase = docbase;
            inValue.validateArgs = validateArgs;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkValidateActionAsync(inValue);
        }

        /// <summary>Perform a query</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkExecuteQueryResponse FdkwsPort.FdkExecuteQuery(FdkExecuteQueryRequest request)
        {
            return base.Channel.FdkExecuteQuery(request);
        }

        /// <summary>Perform a query</summary>
        public FdkServiceQueryResults FdkExecuteQuery(string dql, string[] docbase, int maxResults, int skipRows, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkExecuteQueryRequest inValue = new FdkExecuteQueryRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkExecuteQueryResponse retVal = ((FdkwsPort)(this)).FdkExecuteQuery(inValue);
            return retVal.results;
        }

        /// <summary>Perform a query</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkExecuteQueryResponse> FdkwsPort.FdkExecuteQueryAsync(FdkExecuteQueryRequest request)
        {
            return base.Channel.FdkExecuteQueryAsync(request);
        }

        /// <summary>Perform a query</summary>
        public System.Threading.Tasks.Task<FdkExecuteQueryResponse> FdkExecuteQueryAsync(string dql, string[] docbase, int maxResults, int skipRows, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkExecuteQueryRequest inValue = new FdkExecuteQueryRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkExecuteQueryAsync(inValue);
        }

        /// <summary>Perform a query and return XML output</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkExecuteQueryXmlResponse FdkwsPort.FdkExecuteQueryXml(FdkExecuteQueryXmlRequest request)
        {
            return base.Channel.FdkExecuteQueryXml(request);
        }

        /// <summary>Perform a query and return XML output</summary>
        public string FdkExecuteQueryXml(string dql, string[] docbase, int maxResults, int skipRows, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkExecuteQueryXmlRequest inValue = new FdkExecuteQueryXmlRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkExecuteQueryXmlResponse retVal = ((FdkwsPort)(this)).FdkExecuteQueryXml(inValue);
            return retVal.results;
        }

        /// <summary>Perform a query and return XML output</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkExecuteQueryXmlResponse> FdkwsPort.FdkExecuteQueryXmlAsync(FdkExecuteQueryXmlRequest request)
        {
            return base.Channel.FdkExecuteQueryXmlAsync(request);
        }

        /// <summary>Perform a query and return XML output</summary>
        public System.Threading.Tasks.Task<FdkExecuteQueryXmlResponse> FdkExecuteQueryXmlAsync(string dql, string[] docbase, int maxResults, int skipRows, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkExecuteQueryXmlRequest inValue = new FdkExecuteQueryXmlRequest();
            inValue.dql = dql;
            inValue.docbase = docbase;
            inValue.maxResults = maxResults;
            inValue.skipRows = skipRows;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkExecuteQueryXmlAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetFdkDocumentConfigsResponse FdkwsPort.FdkGetFdkDocumentConfigs(FdkGetFdkDocumentConfigsRequest request)
        {
            return base.Channel.FdkGetFdkDocumentConfigs(request);
        }

        public FdkFdkDocumentConfigs FdkGetFdkDocumentConfigs(string id, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetFdkDocumentConfigsRequest inValue = new FdkGetFdkDocumentConfigsRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetFdkDocumentConfigsResponse retVal = ((FdkwsPort)(this)).FdkGetFdkDocumentConfigs(inValue);
            return retVal.configs;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetFdkDocumentConfigsResponse> FdkwsPort.FdkGetFdkDocumentConfigsAsync(FdkGetFdkDocumentConfigsRequest request)
        {
            return base.Channel.FdkGetFdkDocumentConfigsAsync(request);
        }

        public System.Threading.Tasks.Task<FdkGetFdkDocumentConfigsResponse> FdkGetFdkDocumentConfigsAsync(string id, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkGetFdkDocumentConfigsRequest inValue = new FdkGetFdkDocumentConfigsRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetFdkDocumentConfigsAsync(inValue);
        }

        /// <summary>Create an object and assign the properties provided</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCreateObjectResponse FdkwsPort.FdkCreateObject(FdkCreateObjectRequest request)
        {
            return base.Channel.FdkCreateObject(request);
        }

        /// <summary>Create an object and assign the properties provided</summary>
        public string FdkCreateObject(FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCreateObjectRequest inValue = new FdkCreateObjectRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCreateObjectResponse retVal = ((FdkwsPort)(this)).FdkCreateObject(inValue);
            return retVal.newId;
        }

        /// <summary>Create an object and assign the properties provided</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCreateObjectResponse> FdkwsPort.FdkCreateObjectAsync(FdkCreateObjectRequest request)
        {
            return base.Channel.FdkCreateObjectAsync(request);
        }

        /// <summary>Create an object and assign the properties provided</summary>
        public System.Threading.Tasks.Task<FdkCreateObjectResponse> FdkCreateObjectAsync(FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCreateObjectRequest inValue = new FdkCreateObjectRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCreateObjectAsync(inValue);
        }

        /// <summary>Create an object by copying the properties provided from another object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCreateObjectCopyPropertiesResponse FdkwsPort.FdkCreateObjectCopyProperties(FdkCreateObjectCopyPropertiesRequest request)
        {
            return base.Channel.FdkCreateObjectCopyProperties(request);
        }

        /// <summary>Create an object by copying the properties provided from another object</summary>
        public string FdkCreateObjectCopyProperties(string objectId, FdkServiceValueObject objectProperties, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCreateObjectCopyPropertiesRequest inValue = new FdkCreateObjectCopyPropertiesRequest();
            inValue.objectId = objectId;
            inValue.objectProperties = objectProperties;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCreateObjectCopyPropertiesResponse retVal = ((FdkwsPort)(this)).FdkCreateObjectCopyProperties(inValue);
            return retVal.newId;
        }

        /// <summary>Create an object by copying the properties provided from another object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCreateObjectCopyPropertiesResponse> FdkwsPort.FdkCreateObjectCopyPropertiesAsync(FdkCreateObjectCopyPropertiesRequest request)
        {
            return base.Channel.FdkCreateObjectCopyPropertiesAsync(request);
        }

        /// <summary>Create an object by copying the properties provided from another object</summary>
        public System.Threading.Tasks.Task<FdkCreateObjectCopyPropertiesResponse> FdkCreateObjectCopyPropertiesAsync(string objectId, FdkServiceValueObject objectProperties, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCreateObjectCopyPropertiesRequest inValue = new FdkCreateObjectCopyPropertiesRequest();
            inValue.objectId = objectId;
            inValue.objectProperties = objectProperties;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCreateObjectCopyPropertiesAsync(inValue);
        }

        /// <summary>Import a document - Uses an attachment for document content</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkImportDocumentResponse FdkwsPort.FdkImportDocument(FdkImportDocumentRequest request)
        {
            return base.Channel.FdkImportDocument(request);
        }

        /// <summary>Import a document - Uses an attachment for document content</summary>
        public string FdkImportDocument(FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkImportDocumentRequest inValue = new FdkImportDocumentRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkImportDocumentResponse retVal = ((FdkwsPort)(this)).FdkImportDocument(inValue);
            return retVal.newId;
        }

        /// <summary>Import a document - Uses an attachment for document content</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkImportDocumentResponse> FdkwsPort.FdkImportDocumentAsync(FdkImportDocumentRequest request)
        {
            return base.Channel.FdkImportDocumentAsync(request);
        }

        /// <summary>Import a document - Uses an attachment for document content</summary>
        public System.Threading.Tasks.Task<FdkImportDocumentResponse> FdkImportDocumentAsync(FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkImportDocumentRequest inValue = new FdkImportDocumentRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkImportDocumentAsync(inValue);
        }

        /// <summary>Import a document</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkImportDocumentMtomResponse FdkwsPort.FdkImportDocumentMtom(FdkImportDocumentMtomRequest request)
        {
            return base.Channel.FdkImportDocumentMtom(request);
        }

        /// <summary>Import a document</summary>
        public string FdkImportDocumentMtom(byte[] content, FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkImportDocumentMtomRequest inValue = new FdkImportDocumentMtomRequest();
            inValue.content = content;
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkImportDocumentMtomResponse retVal = ((FdkwsPort)(this)).FdkImportDocumentMtom(inValue);
            return retVal.newId;
        }

        /// <summary>Import a document</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkImportDocumentMtomResponse> FdkwsPort.FdkImportDocumentMtomAsync(FdkImportDocumentMtomRequest request)
        {
            return base.Channel.FdkImportDocumentMtomAsync(request);
        }

        /// <summary>Import a document</summary>
        public System.Threading.Tasks.Task<FdkImportDocumentMtomResponse> FdkImportDocumentMtomAsync(byte[] content, FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkImportDocumentMtomRequest inValue = new FdkImportDocumentMtomRequest();
            inValue.content = content;
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkImportDocumentMtomAsync(inValue);
        }

        /// <summary>Delete an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDestroyObjectResponse FdkwsPort.FdkDestroyObject(destroyObjectRequest request)
        {
            return base.Channel.FdkDestroyObject(request);
        }

        /// <summary>Delete an object</summary>
        public void FdkDestroyObject(string id, bool deleteAllVersions, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            destroyObjectRequest inValue = new destroyObjectRequest();
            inValue.id = id;
            inValue.deleteAllVersions = deleteAllVersions;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDestroyObjectResponse retVal = ((FdkwsPort)(this)).FdkDestroyObject(inValue);
        }

        /// <summary>Delete an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDestroyObjectResponse> FdkwsPort.FdkDestroyObjectAsync(destroyObjectRequest request)
        {
            return base.Channel.FdkDestroyObjectAsync(request);
        }

        /// <summary>Delete an object</summary>
        public System.Threading.Tasks.Task<FdkDestroyObjectResponse> FdkDestroyObjectAsync(string id, bool deleteAllVersions, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            destroyObjectRequest inValue = new destroyObjectRequest();
            inValue.id = id;
            inValue.deleteAllVersions = deleteAllVersions;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDestroyObjectAsync(inValue);
        }

        /// <summary>Fetch the properties of an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkFetchPropertiesResponse FdkwsPort.FdkFetchProperties(FdkFetchPropertiesRequest request)
        {
            return base.Channel.FdkFetchProperties(request);
        }

        /// <summary>Fetch the properties of an object</summary>
        public FdkServiceValueObject[] FdkFetchProperties(string[] id, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkFetchPropertiesRequest inValue = new FdkFetchPropertiesRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkFetchPropertiesResponse retVal = ((FdkwsPort)(this)).FdkFetchProperties(inValue);
            return retVal.results;
        }

        /// <summary>Fetch the properties of an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkFetchPropertiesResponse> FdkwsPort.FdkFetchPropertiesAsync(FdkFetchPropertiesRequest request)
        {
            return base.Channel.FdkFetchPropertiesAsync(request);
        }

        /// <summary>Fetch the properties of an object</summary>
        public System.Threading.Tasks.Task<FdkFetchPropertiesResponse> FdkFetchPropertiesAsync(string[] id, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkFetchPropertiesRequest inValue = new FdkFetchPropertiesRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkFetchPropertiesAsync(inValue);
        }

        /// <summary>Update the properties of an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkUpdatePropertiesResponse FdkwsPort.FdkUpdateProperties(FdkUpdatePropertiesRequest request)
        {
            return base.Channel.FdkUpdateProperties(request);
        }

        /// <summary>Update the properties of an object</summary>
        public FdkServiceValueObject FdkUpdateProperties(FdkServiceValueObject properties, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkUpdatePropertiesRequest inValue = new FdkUpdatePropertiesRequest();
            inValue.properties = properties;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkUpdatePropertiesResponse retVal = ((FdkwsPort)(this)).FdkUpdateProperties(inValue);
            return retVal.resultProperties;
        }

        /// <summary>Update the properties of an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkUpdatePropertiesResponse> FdkwsPort.FdkUpdatePropertiesAsync(FdkUpdatePropertiesRequest request)
        {
            return base.Channel.FdkUpdatePropertiesAsync(request);
        }

        /// <summary>Update the properties of an object</summary>
        public System.Threading.Tasks.Task<FdkUpdatePropertiesResponse> FdkUpdatePropertiesAsync(FdkServiceValueObject properties, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkUpdatePropertiesRequest inValue = new FdkUpdatePropertiesRequest();
            inValue.properties = properties;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkUpdatePropertiesAsync(inValue);
        }

        /// <summary>Copy an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCopyDocumentResponse FdkwsPort.FdkCopyDocument(FdkCopyDocumentRequest request)
        {
            return base.Channel.FdkCopyDocument(request);
        }

        /// <summary>Copy an object</summary>
        public string FdkCopyDocument(string objectId, FdkServiceValueObject properties, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCopyDocumentRequest inValue = new FdkCopyDocumentRequest();
            inValue.objectId = objectId;
            inValue.properties = properties;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCopyDocumentResponse retVal = ((FdkwsPort)(this)).FdkCopyDocument(inValue);
            return retVal.newId;
        }

        /// <summary>Copy an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCopyDocumentResponse> FdkwsPort.FdkCopyDocumentAsync(FdkCopyDocumentRequest request)
        {
            return base.Channel.FdkCopyDocumentAsync(request);
        }

        /// <summary>Copy an object</summary>
        public System.Threading.Tasks.Task<FdkCopyDocumentResponse> FdkCopyDocumentAsync(string objectId, FdkServiceValueObject properties, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCopyDocumentRequest inValue = new FdkCopyDocumentRequest();
            inValue.objectId = objectId;
            inValue.properties = properties;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCopyDocumentAsync(inValue);
        }

        /// <summary>Obtain an exclusive checkout on an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCheckoutResponse FdkwsPort.FdkCheckout(FdkCheckoutRequest request)
        {
            return base.Channel.FdkCheckout(request);
        }

        /// <summary>Obtain an exclusive checkout on an object</summary>
        public FdkCheckoutReturn FdkCheckout(string objectId, bool getContent, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCheckoutRequest inValue = new FdkCheckoutRequest();
            inValue.objectId = objectId;
            inValue.getContent = getContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCheckoutResponse retVal = ((FdkwsPort)(this)).FdkCheckout(inValue);
            return retVal.checkoutReturn;
        }

        /// <summary>Obtain an exclusive checkout on an object</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCheckoutResponse> FdkwsPort.FdkCheckoutAsync(FdkCheckoutRequest request)
        {
            return base.Channel.FdkCheckoutAsync(request);
        }

        /// <summary>Obtain an exclusive checkout on an object</summary>
        public System.Threading.Tasks.Task<FdkCheckoutResponse> FdkCheckoutAsync(string objectId, bool getContent, FdkServiceCredentials credentials, FdkParam[] @params)
        {
            FdkCheckoutRequest inValue = new FdkCheckoutRequest();
            inValue.objectId = objectId;
            inValue.getContent = getContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCheckoutAsync(inValue);
        }

        /// <summary>Obtain an exclusive checkout on an object &amp; get its contents using MTOM</summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCheckoutMtomResponse FdkwsPort.FdkCheckoutMtom(FdkCheckoutMtomRequest request)
        {
            return base.Channel.FdkCheckoutMtom(request);
        }
    }
}
