/*
 * Wraps the FdkwsPort service contract with one pair of methods per operation, covering print
 * models and recipients, printers, and user and group records. Each operation has an explicit
 * interface member that takes a whole request message and passes it to the channel provided by
 * ClientBase. Each also has a public overload that takes plain arguments, copies them into a new
 * request object and calls the explicit member through an FdkwsPort cast. Synchronous overloads
 * hand back a single field of the response, while Async overloads return the full response message
 * in a Task. No state is held here beyond what ClientBase keeps for the channel.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// Explicit interface implementation, so it can only be called through an FdkwsPort
        /// reference, and the EditorBrowsable Advanced attribute can hide it from code completion.
        /// The public overload below is the usual entry point, and this member is the single place
        /// where its request reaches the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintGetPrintModelResponse> FdkwsPort.FdkPrintGetPrintModelAsync(FdkPrintGetPrintModelRequest request) {
            // base.Channel is the proxy that ClientBase keeps for FdkwsPort, so the request is
            // serialized and sent here, and service faults or transport errors come back out of
            // this call or its Task as exceptions.
            return base.Channel.FdkPrintGetPrintModelAsync(request);
        }
        
        /// <summary>
        /// Builds the request from loose arguments. It returns the whole response rather than an
        /// unwrapped field, so callers must read the print model out of the awaited response
        /// themselves. Nulls are copied into the request unchecked.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintGetPrintModelResponse> FdkPrintGetPrintModelAsync(string[] objectIds, FdkPrinter[] localPrinters, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetPrintModelRequest inValue = new FdkPrintGetPrintModelRequest();
            inValue.objectIds = objectIds;
            inValue.localPrinters = localPrinters;
            inValue.credentials = credentials;
            // The leading @ lets the C# keyword params be used as a field and parameter name; it
            // is still the identifier params.
            inValue.@params = @params;
            // The cast is required because the request-taking overload is an explicit interface
            // member, so a call through the class type would not find it. It is also what sends
            // control to the forwarder above rather than recursing.
            return ((FdkwsPort)(this)).FdkPrintGetPrintModelAsync(inValue);
        }
        
        /// <summary>
        /// Synchronous forwarder for the print model update; it blocks until the channel returns
        /// the response message or throws.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintUpdateModelResponse FdkwsPort.FdkPrintUpdateModel(FdkPrintUpdateModelRequest request) {
            return base.Channel.FdkPrintUpdateModel(request);
        }
        
        /// <summary>
        /// Sends an edited print model and returns the model the service sends back in the
        /// response's result field, not the instance passed in. Callers should continue with the
        /// returned object.
        /// </summary>
        public FdkPrintModel FdkPrintUpdateModel(FdkPrintModel printModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintUpdateModelRequest inValue = new FdkPrintUpdateModelRequest();
            inValue.printModel = printModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is used only to read result; any other data it carries is dropped by
            // this overload.
            FdkPrintUpdateModelResponse retVal = ((FdkwsPort)(this)).FdkPrintUpdateModel(inValue);
            return retVal.result;
        }
        
        /// <summary>
        /// Task-based forwarder for the update; awaiting the Task gives the full response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintUpdateModelResponse> FdkwsPort.FdkPrintUpdateModelAsync(FdkPrintUpdateModelRequest request) {
            return base.Channel.FdkPrintUpdateModelAsync(request);
        }
        
        /// <summary>
        /// Async twin of the update overload above; the same three fields are set, but the caller
        /// unwraps result from the awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintUpdateModelResponse> FdkPrintUpdateModelAsync(FdkPrintModel printModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintUpdateModelRequest inValue = new FdkPrintUpdateModelRequest();
            inValue.printModel = printModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintUpdateModelAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the summaries request; it takes a print model shaped like the one the
        /// update call exchanges.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintGetPrintSummariesResponse FdkwsPort.FdkPrintGetPrintSummaries(FdkPrintGetPrintSummariesRequest request) {
            return base.Channel.FdkPrintGetPrintSummaries(request);
        }
        
        /// <summary>
        /// Returns the string array from the response's result field. The array can be null or
        /// empty, depending on what the service sends, because it is passed through unchanged.
        /// </summary>
        public string[] FdkPrintGetPrintSummaries(FdkPrintModel printModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetPrintSummariesRequest inValue = new FdkPrintGetPrintSummariesRequest();
            inValue.printModel = printModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocking call; an exception from the channel propagates before result is read.
            FdkPrintGetPrintSummariesResponse retVal = ((FdkwsPort)(this)).FdkPrintGetPrintSummaries(inValue);
            return retVal.result;
        }
        
        /// <summary>
        /// Task-based forwarder for summaries, with the same request type as the synchronous path.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintGetPrintSummariesResponse> FdkwsPort.FdkPrintGetPrintSummariesAsync(FdkPrintGetPrintSummariesRequest request) {
            return base.Channel.FdkPrintGetPrintSummariesAsync(request);
        }
        
        /// <summary>
        /// Async twin of the summaries overload; the awaited response exposes result, which the
        /// synchronous version returns directly.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintGetPrintSummariesResponse> FdkPrintGetPrintSummariesAsync(FdkPrintModel printModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetPrintSummariesRequest inValue = new FdkPrintGetPrintSummariesRequest();
            inValue.printModel = printModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintGetPrintSummariesAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the recipient-queries operation, which works on a single print document
        /// rather than a full print model.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintGetRecipientQueriesResponse FdkwsPort.FdkPrintGetRecipientQueries(FdkPrintGetRecipientQueriesRequest request) {
            return base.Channel.FdkPrintGetRecipientQueries(request);
        }
        
        /// <summary>
        /// Returns the recipients field, an FdkUserQueries value. The query strings it yields are
        /// what the sQuery argument of the recipient lookup below accepts.
        /// </summary>
        public FdkUserQueries FdkPrintGetRecipientQueries(FdkPrintDocument printDocument, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetRecipientQueriesRequest inValue = new FdkPrintGetRecipientQueriesRequest();
            inValue.printDocument = printDocument;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkPrintGetRecipientQueriesResponse retVal = ((FdkwsPort)(this)).FdkPrintGetRecipientQueries(inValue);
            // Only recipients is taken from the response; the returned value is whatever object
            // the service deserialized, with no copy made here.
            return retVal.recipients;
        }
        
        /// <summary>
        /// Task-based forwarder for recipient queries.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintGetRecipientQueriesResponse> FdkwsPort.FdkPrintGetRecipientQueriesAsync(FdkPrintGetRecipientQueriesRequest request) {
            return base.Channel.FdkPrintGetRecipientQueriesAsync(request);
        }
        
        /// <summary>
        /// Async form; it takes the same print document, credentials and params as the synchronous
        /// call.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintGetRecipientQueriesResponse> FdkPrintGetRecipientQueriesAsync(FdkPrintDocument printDocument, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetRecipientQueriesRequest inValue = new FdkPrintGetRecipientQueriesRequest();
            inValue.printDocument = printDocument;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintGetRecipientQueriesAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder that resolves a recipient query into concrete recipients.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintGetAvailablePrintRecipientsFromQueryResponse FdkwsPort.FdkPrintGetAvailablePrintRecipientsFromQuery(FdkPrintGetAvailablePrintRecipientsFromQueryRequest request) {
            return base.Channel.FdkPrintGetAvailablePrintRecipientsFromQuery(request);
        }
        
        /// <summary>
        /// Combines a print document with a query string, such as one taken from the
        /// recipient-queries result, and returns the recipients array from the response. Neither
        /// the query nor the document is checked before sending.
        /// </summary>
        public FdkRecipient[] FdkPrintGetAvailablePrintRecipientsFromQuery(FdkPrintDocument printDocument, string sQuery, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetAvailablePrintRecipientsFromQueryRequest inValue = new FdkPrintGetAvailablePrintRecipientsFromQueryRequest();
            inValue.printDocument = printDocument;
            inValue.sQuery = sQuery;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkPrintGetAvailablePrintRecipientsFromQueryResponse retVal = ((FdkwsPort)(this)).FdkPrintGetAvailablePrintRecipientsFromQuery(inValue);
            // The response field here is named recipients, as in the queries call, but holds an
            // FdkRecipient array instead of FdkUserQueries.
            return retVal.recipients;
        }
        
        /// <summary>
        /// Task-based forwarder for query-based recipient lookup.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintGetAvailablePrintRecipientsFromQueryResponse> FdkwsPort.FdkPrintGetAvailablePrintRecipientsFromQueryAsync(FdkPrintGetAvailablePrintRecipientsFromQueryRequest request) {
            return base.Channel.FdkPrintGetAvailablePrintRecipientsFromQueryAsync(request);
        }
        
        /// <summary>
        /// Async form; same four fields as the synchronous overload, with the caller reading
        /// recipients from the awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintGetAvailablePrintRecipientsFromQueryResponse> FdkPrintGetAvailablePrintRecipientsFromQueryAsync(FdkPrintDocument printDocument, string sQuery, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetAvailablePrintRecipientsFromQueryRequest inValue = new FdkPrintGetAvailablePrintRecipientsFromQueryRequest();
            inValue.printDocument = printDocument;
            inValue.sQuery = sQuery;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintGetAvailablePrintRecipientsFromQueryAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for expanding one recipient group into its members.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintExpandRecipientGroupResponse FdkwsPort.FdkPrintExpandRecipientGroup(FdkPrintExpandRecipientGroupRequest request) {
            return base.Channel.FdkPrintExpandRecipientGroup(request);
        }
        
        /// <summary>
        /// Takes a recipient that stands for a group, for example one returned by the query lookup,
        /// and returns the recipients array from the response. Expanding a returned member that is
        /// itself a group means calling this again with that member.
        /// </summary>
        public FdkRecipient[] FdkPrintExpandRecipientGroup(FdkPrintDocument printDocument, FdkRecipient group, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintExpandRecipientGroupRequest inValue = new FdkPrintExpandRecipientGroupRequest();
            inValue.printDocument = printDocument;
            inValue.group = group;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkPrintExpandRecipientGroupResponse retVal = ((FdkwsPort)(this)).FdkPrintExpandRecipientGroup(inValue);
            // The result is the group's members as sent by the service; this overload does not
            // flatten or filter further.
            return retVal.recipients;
        }
        
        /// <summary>
        /// Task-based forwarder for group expansion.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintExpandRecipientGroupResponse> FdkwsPort.FdkPrintExpandRecipientGroupAsync(FdkPrintExpandRecipientGroupRequest request) {
            return base.Channel.FdkPrintExpandRecipientGroupAsync(request);
        }
        
        /// <summary>
        /// Async form of group expansion; same request fields, with the full response returned in
        /// the Task.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintExpandRecipientGroupResponse> FdkPrintExpandRecipientGroupAsync(FdkPrintDocument printDocument, FdkRecipient group, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintExpandRecipientGroupRequest inValue = new FdkPrintExpandRecipientGroupRequest();
            inValue.printDocument = printDocument;
            inValue.group = group;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintExpandRecipientGroupAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the filtered recipient search, whose request carries the most fields among
        /// the print operations here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse FdkwsPort.FdkPrintGetAvailablePrintRecipientsFromFilteredQuery(FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest request) {
            return base.Channel.FdkPrintGetAvailablePrintRecipientsFromFilteredQuery(request);
        }
        
        /// <summary>
        /// Adds filter text, a case-sensitivity flag and currentPath to the query lookup, and
        /// returns an FdkUserGroupFilteredQueryResults instead of a plain recipient array.
        /// currentPath is passed as given, so an empty or null array is sent unchanged.
        /// </summary>
        public FdkUserGroupFilteredQueryResults FdkPrintGetAvailablePrintRecipientsFromFilteredQuery(FdkPrintDocument printDocument, string sQuery, string filterText, FdkRecipient[] currentPath, bool isCaseSensitive, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest inValue = new FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest();
            inValue.printDocument = printDocument;
            inValue.sQuery = sQuery;
            inValue.filterText = filterText;
            inValue.currentPath = currentPath;
            // isCaseSensitive is a value type, so it is always sent; false is sent when the caller
            // passes false and is not the same as omitting the field.
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse retVal = ((FdkwsPort)(this)).FdkPrintGetAvailablePrintRecipientsFromFilteredQuery(inValue);
            // The response field is results, plural, unlike the recipients field used by the
            // unfiltered lookups.
            return retVal.results;
        }
        
        /// <summary>
        /// Task-based forwarder for the filtered recipient search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse> FdkwsPort.FdkPrintGetAvailablePrintRecipientsFromFilteredQueryAsync(FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest request) {
            return base.Channel.FdkPrintGetAvailablePrintRecipientsFromFilteredQueryAsync(request);
        }
        
        /// <summary>
        /// Async form; all seven arguments are copied into the request exactly as in the
        /// synchronous overload.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse> FdkPrintGetAvailablePrintRecipientsFromFilteredQueryAsync(FdkPrintDocument printDocument, string sQuery, string filterText, FdkRecipient[] currentPath, bool isCaseSensitive, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest inValue = new FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest();
            inValue.printDocument = printDocument;
            inValue.sQuery = sQuery;
            inValue.filterText = filterText;
            inValue.currentPath = currentPath;
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintGetAvailablePrintRecipientsFromFilteredQueryAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the filtered group expansion.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintExpandRecipientGroupFilteredResponse FdkwsPort.FdkPrintExpandRecipientGroupFiltered(FdkPrintExpandRecipientGroupFilteredRequest request) {
            return base.Channel.FdkPrintExpandRecipientGroupFiltered(request);
        }
        
        /// <summary>
        /// Filtered counterpart of group expansion. It has no query or path arguments, only the
        /// group, filter text and case flag, and it returns the same
        /// FdkUserGroupFilteredQueryResults type as the filtered search.
        /// </summary>
        public FdkUserGroupFilteredQueryResults FdkPrintExpandRecipientGroupFiltered(FdkPrintDocument printDocument, FdkRecipient group, string filterText, bool isCaseSensitive, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintExpandRecipientGroupFilteredRequest inValue = new FdkPrintExpandRecipientGroupFilteredRequest();
            inValue.printDocument = printDocument;
            inValue.group = group;
            inValue.filterText = filterText;
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkPrintExpandRecipientGroupFilteredResponse retVal = ((FdkwsPort)(this)).FdkPrintExpandRecipientGroupFiltered(inValue);
            // results is returned as received; no filtering is repeated on the client.
            return retVal.results;
        }
        
        /// <summary>
        /// Task-based forwarder for filtered group expansion.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintExpandRecipientGroupFilteredResponse> FdkwsPort.FdkPrintExpandRecipientGroupFilteredAsync(FdkPrintExpandRecipientGroupFilteredRequest request) {
            return base.Channel.FdkPrintExpandRecipientGroupFilteredAsync(request);
        }
        
        /// <summary>
        /// Async form of filtered group expansion; the caller reads results from the awaited
        /// response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintExpandRecipientGroupFilteredResponse> FdkPrintExpandRecipientGroupFilteredAsync(FdkPrintDocument printDocument, FdkRecipient group, string filterText, bool isCaseSensitive, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintExpandRecipientGroupFilteredRequest inValue = new FdkPrintExpandRecipientGroupFilteredRequest();
            inValue.printDocument = printDocument;
            inValue.group = group;
            inValue.filterText = filterText;
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintExpandRecipientGroupFilteredAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the printer search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintSearchPrintersResponse FdkwsPort.FdkPrintSearchPrinters(FdkPrintSearchPrintersRequest request) {
            return base.Channel.FdkPrintSearchPrinters(request);
        }
        
        /// <summary>
        /// Sends object ids, a list of candidate printers and filter text, and returns the string
        /// array from result. The strings returned are not converted back into FdkPrinter objects
        /// here.
        /// </summary>
        public string[] FdkPrintSearchPrinters(string[] objectIds, FdkPrinter[] availablePrinters, string filterText, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintSearchPrintersRequest inValue = new FdkPrintSearchPrintersRequest();
            inValue.objectIds = objectIds;
            inValue.availablePrinters = availablePrinters;
            inValue.filterText = filterText;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocking call; the availablePrinters array reference is placed in the request as is.
            FdkPrintSearchPrintersResponse retVal = ((FdkwsPort)(this)).FdkPrintSearchPrinters(inValue);
            return retVal.result;
        }
        
        /// <summary>
        /// Task-based forwarder for the printer search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintSearchPrintersResponse> FdkwsPort.FdkPrintSearchPrintersAsync(FdkPrintSearchPrintersRequest request) {
            return base.Channel.FdkPrintSearchPrintersAsync(request);
        }
        
        /// <summary>
        /// Async form of the printer search; same five request fields.
        /// </summary>
        public System.Threading.Tasks.Task<FdkPrintSearchPrintersResponse> FdkPrintSearchPrintersAsync(string[] objectIds, FdkPrinter[] availablePrinters, string filterText, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintSearchPrintersRequest inValue = new FdkPrintSearchPrintersRequest();
            inValue.objectIds = objectIds;
            inValue.availablePrinters = availablePrinters;
            inValue.filterText = filterText;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintSearchPrintersAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for creating a user.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCreateUserResponse FdkwsPort.FdkCreateUser(FdkCreateUserRequest request) {
            return base.Channel.FdkCreateUser(request);
        }
        
        /// <summary>
        /// Sends the property set and docbase and returns newUserProperties from the response,
        /// which is a separate object from the properties argument. Callers should use it for
        /// values filled in by the service.
        /// </summary>
        public FdkServiceValueObject FdkCreateUser(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCreateUserRequest inValue = new FdkCreateUserRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The create response names its field newUserProperties, unlike the update and fetch
            // responses, so each overload reads a different member.
            FdkCreateUserResponse retVal = ((FdkwsPort)(this)).FdkCreateUser(inValue);
            return retVal.newUserProperties;
        }
        
        /// <summary>
        /// Task-based forwarder for user creation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCreateUserResponse> FdkwsPort.FdkCreateUserAsync(FdkCreateUserRequest request) {
            return base.Channel.FdkCreateUserAsync(request);
        }
        
        /// <summary>
        /// Async form; the awaited response exposes newUserProperties.
        /// </summary>
        public System.Threading.Tasks.Task<FdkCreateUserResponse> FdkCreateUserAsync(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCreateUserRequest inValue = new FdkCreateUserRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCreateUserAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for reading a single user.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkFetchUserResponse FdkwsPort.FdkFetchUser(FdkFetchUserRequest request) {
            return base.Channel.FdkFetchUser(request);
        }
        
        /// <summary>
        /// Looks up a user by name within the given docbase and returns the properties field.
        /// Behaviour on an unknown name is decided by the service; this code only passes on what
        /// comes back or what is thrown.
        /// </summary>
        public FdkServiceValueObject FdkFetchUser(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkFetchUserRequest inValue = new FdkFetchUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkFetchUserResponse retVal = ((FdkwsPort)(this)).FdkFetchUser(inValue);
            // properties is returned directly with no null check, so a null response field reaches
            // the caller as null.
            return retVal.properties;
        }
        
        /// <summary>
        /// Task-based forwarder for fetching a user.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkFetchUserResponse> FdkwsPort.FdkFetchUserAsync(FdkFetchUserRequest request) {
            return base.Channel.FdkFetchUserAsync(request);
        }
        
        /// <summary>
        /// Async form of the user fetch; the same four fields are set.
        /// </summary>
        public System.Threading.Tasks.Task<FdkFetchUserResponse> FdkFetchUserAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkFetchUserRequest inValue = new FdkFetchUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkFetchUserAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for updating a user.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkUpdateUserResponse FdkwsPort.FdkUpdateUser(FdkUpdateUserRequest request) {
            return base.Channel.FdkUpdateUser(request);
        }
        
        /// <summary>
        /// Sends a full property set and returns updatedProperties from the response. A typical
        /// flow is fetch, change the returned object, then pass it here.
        /// </summary>
        public FdkServiceValueObject FdkUpdateUser(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUpdateUserRequest inValue = new FdkUpdateUserRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkUpdateUserResponse retVal = ((FdkwsPort)(this)).FdkUpdateUser(inValue);
            // updatedProperties is the service's view after the update, so it can differ from the
            // object that was sent.
            return retVal.updatedProperties;
        }
        
        /// <summary>
        /// Task-based forwarder for the user update.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkUpdateUserResponse> FdkwsPort.FdkUpdateUserAsync(FdkUpdateUserRequest request) {
            return base.Channel.FdkUpdateUserAsync(request);
        }
        
        /// <summary>
        /// Async form of the user update; the caller unwraps updatedProperties.
        /// </summary>
        public System.Threading.Tasks.Task<FdkUpdateUserResponse> FdkUpdateUserAsync(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUpdateUserRequest inValue = new FdkUpdateUserRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkUpdateUserAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for creating a group.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCreateGroupResponse FdkwsPort.FdkCreateGroup(FdkCreateGroupRequest request) {
            return base.Channel.FdkCreateGroup(request);
        }
        
        /// <summary>
        /// Same argument shape as user creation, but the request type differs and the result comes
        /// from the groupProperties field.
        /// </summary>
        public FdkServiceValueObject FdkCreateGroup(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCreateGroupRequest inValue = new FdkCreateGroupRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCreateGroupResponse retVal = ((FdkwsPort)(this)).FdkCreateGroup(inValue);
            // groupProperties is the only member read from the create-group response.
            return retVal.groupProperties;
        }
        
        /// <summary>
        /// Task-based forwarder for group creation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCreateGroupResponse> FdkwsPort.FdkCreateGroupAsync(FdkCreateGroupRequest request) {
            return base.Channel.FdkCreateGroupAsync(request);
        }
        
        /// <summary>
        /// Async form of group creation.
        /// </summary>
        public System.Threading.Tasks.Task<FdkCreateGroupResponse> FdkCreateGroupAsync(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCreateGroupRequest inValue = new FdkCreateGroupRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCreateGroupAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for reading one group.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkFetchGroupResponse FdkwsPort.FdkFetchGroup(FdkFetchGroupRequest request) {
            return base.Channel.FdkFetchGroup(request);
        }
        
        /// <summary>
        /// Looks up a group by name in the docbase and returns properties. It mirrors the user
        /// fetch, with groupName in place of userName.
        /// </summary>
        public FdkServiceValueObject FdkFetchGroup(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkFetchGroupRequest inValue = new FdkFetchGroupRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkFetchGroupResponse retVal = ((FdkwsPort)(this)).FdkFetchGroup(inValue);
            return retVal.properties;
        }
        
        /// <summary>
        /// Task-based forwarder for fetching a group.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkFetchGroupResponse> FdkwsPort.FdkFetchGroupAsync(FdkFetchGroupRequest request) {
            return base.Channel.FdkFetchGroupAsync(request);
        }
        
        /// <summary>
        /// Async form of the group fetch.
        /// </summary>
        public System.Threading.Tasks.Task<FdkFetchGroupResponse> FdkFetchGroupAsync(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkFetchGroupRequest inValue = new FdkFetchGroupRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkFetchGroupAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for updating a group.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkUpdateGroupResponse FdkwsPort.FdkUpdateGroup(FdkUpdateGroupRequest request) {
            return base.Channel.FdkUpdateGroup(request);
        }
        
        /// <summary>
        /// Returns updatedProperties, the same field name the user update reads, from a response of
        /// the group type.
        /// </summary>
        public FdkServiceValueObject FdkUpdateGroup(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUpdateGroupRequest inValue = new FdkUpdateGroupRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkUpdateGroupResponse retVal = ((FdkwsPort)(this)).FdkUpdateGroup(inValue);
            return retVal.updatedProperties;
        }
        
        /// <summary>
        /// Task-based forwarder for the group update.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkUpdateGroupResponse> FdkwsPort.FdkUpdateGroupAsync(FdkUpdateGroupRequest request) {
            return base.Channel.FdkUpdateGroupAsync(request);
        }
        
        /// <summary>
        /// Async form of the group update; same four request fields.
        /// </summary>
        public System.Threading.Tasks.Task<FdkUpdateGroupResponse> FdkUpdateGroupAsync(FdkServiceValueObject properties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUpdateGroupRequest inValue = new FdkUpdateGroupRequest();
            inValue.properties = properties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkUpdateGroupAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the user search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkSearchUsersResponse FdkwsPort.FdkSearchUsers(FdkSearchUsersRequest request) {
            return base.Channel.FdkSearchUsers(request);
        }
        
        /// <summary>
        /// Sends three separate name criteria, userName, osName and groupName, together with the
        /// enabledUsersOnly flag, and returns the results field as FdkServiceQueryResults. How
        /// empty or null criteria are matched is left to the service, since every value is copied
        /// through unchanged.
        /// </summary>
        public FdkServiceQueryResults FdkSearchUsers(string userName, string osName, string groupName, bool enabledUsersOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSearchUsersRequest inValue = new FdkSearchUsersRequest();
            inValue.userName = userName;
            inValue.osName = osName;
            inValue.groupName = groupName;
            inValue.enabledUsersOnly = enabledUsersOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkSearchUsersResponse retVal = ((FdkwsPort)(this)).FdkSearchUsers(inValue);
            // results is the only part of the search response returned by this overload.
            return retVal.results;
        }
        
        /// <summary>
        /// Task-based forwarder for the user search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkSearchUsersResponse> FdkwsPort.FdkSearchUsersAsync(FdkSearchUsersRequest request) {
            return base.Channel.FdkSearchUsersAsync(request);
        }
        
        /// <summary>
        /// Async form of the user search; all seven fields are set before the call.
        /// </summary>
        public System.Threading.Tasks.Task<FdkSearchUsersResponse> FdkSearchUsersAsync(string userName, string osName, string groupName, bool enabledUsersOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSearchUsersRequest inValue = new FdkSearchUsersRequest();
            inValue.userName = userName;
            inValue.osName = osName;
            inValue.groupName = groupName;
            inValue.enabledUsersOnly = enabledUsersOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkSearchUsersAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the combined user and group search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkSearchUsersAndGroupsResponse FdkwsPort.FdkSearchUsersAndGroups(FdkSearchUsersAndGroupsRequest request) {
            return base.Channel.FdkSearchUsersAndGroups(request);
        }
        
        /// <summary>
        /// Uses one userOrGroupName criterion instead of the split criteria of the user search and
        /// returns the same FdkServiceQueryResults type. That lets callers handle the results of
        /// both searches the same way.
        /// </summary>
        public FdkServiceQueryResults FdkSearchUsersAndGroups(string userOrGroupName, bool enabledUsersOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSearchUsersAndGroupsRequest inValue = new FdkSearchUsersAndGroupsRequest();
            inValue.userOrGroupName = userOrGroupName;
            inValue.enabledUsersOnly = enabledUsersOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkSearchUsersAndGroupsResponse retVal = ((FdkwsPort)(this)).FdkSearchUsersAndGroups(inValue);
            // Only results is returned from the combined search response.
            return retVal.results;
        }
        
        /// <summary>
        /// Task-based forwarder for the combined search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkSearchUsersAndGroupsResponse> FdkwsPort.FdkSearchUsersAndGroupsAsync(FdkSearchUsersAndGroupsRequest request) {
            return base.Channel.FdkSearchUsersAndGroupsAsync(request);
        }
        
        /// <summary>
        /// Async form of the combined search.
        /// </summary>
        public System.Threading.Tasks.Task<FdkSearchUsersAndGroupsResponse> FdkSearchUsersAndGroupsAsync(string userOrGroupName, bool enabledUsersOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSearchUsersAndGroupsRequest inValue = new FdkSearchUsersAndGroupsRequest();
            inValue.userOrGroupName = userOrGroupName;
            inValue.enabledUsersOnly = enabledUsersOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkSearchUsersAndGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Forwarder for the group-only search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkSearchGroupsResponse FdkwsPort.FdkSearchGroups(FdkSearchGroupsRequest request) {
            return base.Channel.FdkSearchGroups(request);
        }
        
        /// <summary>
        /// Searches groups by name, with enabledGroupsOnly in place of the user flag, and returns
        /// results in the same FdkServiceQueryResults type used by both user searches.
        /// </summary>
        public FdkServiceQueryResults FdkSearchGroups(string groupName, bool enabledGroupsOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSearchGroupsRequest inValue = new FdkSearchGroupsRequest();
            inValue.groupName = groupName;
            inValue.enabledGroupsOnly = enabledGroupsOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkSearchGroupsResponse retVal = ((FdkwsPort)(this)).FdkSearchGroups(inValue);
            // results is returned as received, with no paging or filtering on the client.
            return retVal.results;
        }
        
        /// <summary>
        /// Task-based forwarder for the group search; awaiting it yields the full
        /// FdkSearchGroupsResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkSearchGroupsResponse> FdkwsPort.FdkSearchGroupsAsync(FdkSearchGroupsRequest request) {
            return base.Channel.FdkSearchGroupsAsync(request);
        }
    }
}
