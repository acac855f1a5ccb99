/*
 * Wraps a WCF service port behind ClientBase so callers can maintain dictionary relationship
 * definitions and entries, check and update dictionary admin users, expand recipient groups, fetch
 * initial user queries, dump objects by id and invoke methods through XML. Most operations come in
 * three forms: an explicit FdkwsPort implementation that takes a request message and forwards it
 * to base.Channel, a synchronous public overload that packs loose arguments into that request and
 * returns one field of the response, and an asynchronous public overload that packs the same
 * request but returns the whole response task. The public overloads reach the explicit
 * implementations by casting this to FdkwsPort, so the remote call itself is made in one place per
 * operation. Nothing is shared between calls except the channel owned by ClientBase; each request
 * object is created fresh inside the method that sends it.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// Packs the dictionary info, docbase, credentials and extra params into a status-change
        /// request and returns the interface method's task, which completes with the full response
        /// object rather than any single field of it.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintChangeRelationshipEntryStatusResponse> FdkDictMaintChangeRelationshipEntryStatusAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // A new request is built on every call, so concurrent calls never share or overwrite
            // each other's request fields.
            FdkDictMaintChangeRelationshipEntryStatusRequest inValue = new FdkDictMaintChangeRelationshipEntryStatusRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The cast is what makes this compile and route correctly: an explicit interface
            // member is reachable only through an interface-typed reference, and the only overload
            // callable on this directly takes four arguments, not a request object.
            return ((FdkwsPort)(this)).FdkDictMaintChangeRelationshipEntryStatusAsync(inValue);
        }
        
        /// <summary>
        /// EditorBrowsable Advanced hides this message-level member from default IntelliSense
        /// listings, steering callers toward the loose-argument overloads that build the request
        /// for them.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintDeleteRelationshipDefinitionResponse FdkwsPort.FdkDictMaintDeleteRelationshipDefinition(FdkDictMaintDeleteRelationshipDefinitionRequest request) {
            // base.Channel is the proxy that ClientBase opens for the FdkwsPort contract; the
            // request is serialized and sent over the configured binding, and service faults or
            // transport failures surface as exceptions from this call.
            return base.Channel.FdkDictMaintDeleteRelationshipDefinition(request);
        }
        
        /// <summary>
        /// Deletes a relationship definition described by dictionaryInfo; the method returns
        /// nothing, so completing without an exception is the caller's only sign of success.
        /// </summary>
        public void FdkDictMaintDeleteRelationshipDefinition(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteRelationshipDefinitionRequest inValue = new FdkDictMaintDeleteRelationshipDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintDeleteRelationshipDefinitionResponse retVal = ((FdkwsPort)(this)).FdkDictMaintDeleteRelationshipDefinition(inValue);
        }
        
        /// <summary>
        /// Asynchronous message-level form of the definition delete; the returned task faults
        /// instead of throwing when the remote call fails.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintDeleteRelationshipDefinitionResponse> FdkwsPort.FdkDictMaintDeleteRelationshipDefinitionAsync(FdkDictMaintDeleteRelationshipDefinitionRequest request) {
            return base.Channel.FdkDictMaintDeleteRelationshipDefinitionAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous delete, this overload hands the caller the response task, so a
        /// caller can await it to learn that the delete finished or failed.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintDeleteRelationshipDefinitionResponse> FdkDictMaintDeleteRelationshipDefinitionAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteRelationshipDefinitionRequest inValue = new FdkDictMaintDeleteRelationshipDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Goes through the interface cast for the same reason as the other overloads, reaching
            // the explicit async member that talks to the channel.
            return ((FdkwsPort)(this)).FdkDictMaintDeleteRelationshipDefinitionAsync(inValue);
        }
        
        /// <summary>
        /// Message-level entry delete; it takes and returns the wrapper types, so any field added
        /// to the request contract is reachable here without changing the public overloads.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintDeleteRelationshipEntryResponse FdkwsPort.FdkDictMaintDeleteRelationshipEntry(FdkDictMaintDeleteRelationshipEntryRequest request) {
            return base.Channel.FdkDictMaintDeleteRelationshipEntry(request);
        }
        
        /// <summary>
        /// Deletes a single relationship entry identified through dictionaryInfo, as opposed to the
        /// whole definition removed by FdkDictMaintDeleteRelationshipDefinition; no value comes
        /// back to the caller.
        /// </summary>
        public void FdkDictMaintDeleteRelationshipEntry(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteRelationshipEntryRequest inValue = new FdkDictMaintDeleteRelationshipEntryRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintDeleteRelationshipEntryResponse retVal = ((FdkwsPort)(this)).FdkDictMaintDeleteRelationshipEntry(inValue);
        }
        
        /// <summary>
        /// Async entry delete at message level; the caller owns the returned task and must observe
        /// it to see a failure.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintDeleteRelationshipEntryResponse> FdkwsPort.FdkDictMaintDeleteRelationshipEntryAsync(FdkDictMaintDeleteRelationshipEntryRequest request) {
            return base.Channel.FdkDictMaintDeleteRelationshipEntryAsync(request);
        }
        
        /// <summary>
        /// Builds the same request as the synchronous entry delete and returns the response task
        /// unchanged, without unwrapping any field.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintDeleteRelationshipEntryResponse> FdkDictMaintDeleteRelationshipEntryAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteRelationshipEntryRequest inValue = new FdkDictMaintDeleteRelationshipEntryRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintDeleteRelationshipEntryAsync(inValue);
        }
        
        /// <summary>
        /// Forwards a request that carries no dictionary info, only docbase, credentials and
        /// params, because listing definitions needs no specific target.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetRelationshipDefinitionsResponse FdkwsPort.FdkDictMaintGetRelationshipDefinitions(FdkDictMaintGetRelationshipDefinitionsRequest request) {
            return base.Channel.FdkDictMaintGetRelationshipDefinitions(request);
        }
        
        /// <summary>
        /// Lists relationship definitions in a docbase and returns the results field of the
        /// response; for example, a call with docbase "db1" sends a request with docbase "db1" and
        /// the given credentials and yields whatever FdkServiceQueryResults the service put in
        /// results.
        /// </summary>
        public FdkServiceQueryResults FdkDictMaintGetRelationshipDefinitions(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetRelationshipDefinitionsRequest inValue = new FdkDictMaintGetRelationshipDefinitionsRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetRelationshipDefinitionsResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetRelationshipDefinitions(inValue);
            // Only results is handed back; if the channel returned a null response, reading this
            // field would throw a NullReferenceException here rather than in the caller.
            return retVal.results;
        }
        
        /// <summary>
        /// Message-level async listing of definitions; it is the member the loose-argument async
        /// overload below reaches through the interface cast.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetRelationshipDefinitionsResponse> FdkwsPort.FdkDictMaintGetRelationshipDefinitionsAsync(FdkDictMaintGetRelationshipDefinitionsRequest request) {
            return base.Channel.FdkDictMaintGetRelationshipDefinitionsAsync(request);
        }
        
        /// <summary>
        /// The async form returns the whole response, so a caller must read results from it after
        /// awaiting, unlike the synchronous overload that does that step itself.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetRelationshipDefinitionsResponse> FdkDictMaintGetRelationshipDefinitionsAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetRelationshipDefinitionsRequest inValue = new FdkDictMaintGetRelationshipDefinitionsRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetRelationshipDefinitionsAsync(inValue);
        }
        
        /// <summary>
        /// Message-level call that fetches the entries of one relationship named in the request.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetRelationshipEntriesResponse FdkwsPort.FdkDictMaintGetRelationshipEntries(FdkDictMaintGetRelationshipEntriesRequest request) {
            return base.Channel.FdkDictMaintGetRelationshipEntries(request);
        }
        
        /// <summary>
        /// Takes relationName as the selector, where the related-entries query below takes
        /// relationCode; the two ask for different things, so passing one where the other is
        /// expected changes what the service looks up.
        /// </summary>
        public FdkServiceQueryResults FdkDictMaintGetRelationshipEntries(string relationName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetRelationshipEntriesRequest inValue = new FdkDictMaintGetRelationshipEntriesRequest();
            inValue.relationName = relationName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetRelationshipEntriesResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetRelationshipEntries(inValue);
            // Returns only the query results; any other data on the response is dropped by this
            // overload.
            return retVal.results;
        }
        
        /// <summary>
        /// Async message-level form of the entry listing, passing the request straight to the
        /// channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetRelationshipEntriesResponse> FdkwsPort.FdkDictMaintGetRelationshipEntriesAsync(FdkDictMaintGetRelationshipEntriesRequest request) {
            return base.Channel.FdkDictMaintGetRelationshipEntriesAsync(request);
        }
        
        /// <summary>
        /// Same packing as the synchronous entry listing, but the response is returned whole inside
        /// the task.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetRelationshipEntriesResponse> FdkDictMaintGetRelationshipEntriesAsync(string relationName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetRelationshipEntriesRequest inValue = new FdkDictMaintGetRelationshipEntriesRequest();
            inValue.relationName = relationName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetRelationshipEntriesAsync(inValue);
        }
        
        /// <summary>
        /// Message-level lookup of entries related to a relationship code.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetRelatedRelationshipEntriesResponse FdkwsPort.FdkDictMaintGetRelatedRelationshipEntries(FdkDictMaintGetRelatedRelationshipEntriesRequest request) {
            return base.Channel.FdkDictMaintGetRelatedRelationshipEntries(request);
        }
        
        /// <summary>
        /// Sends relationCode, docbase, credentials and params and returns the results field; the
        /// code is passed unchanged, so an empty or null code reaches the service as is and its
        /// handling is decided there.
        /// </summary>
        public FdkServiceQueryResults FdkDictMaintGetRelatedRelationshipEntries(string relationCode, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetRelatedRelationshipEntriesRequest inValue = new FdkDictMaintGetRelatedRelationshipEntriesRequest();
            inValue.relationCode = relationCode;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetRelatedRelationshipEntriesResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetRelatedRelationshipEntries(inValue);
            // Unwraps the query results in the same way as the other listing overloads, keeping
            // the return type consistent across the three queries.
            return retVal.results;
        }
        
        /// <summary>
        /// Async message-level related-entries lookup; it forwards without inspecting the request.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetRelatedRelationshipEntriesResponse> FdkwsPort.FdkDictMaintGetRelatedRelationshipEntriesAsync(FdkDictMaintGetRelatedRelationshipEntriesRequest request) {
            return base.Channel.FdkDictMaintGetRelatedRelationshipEntriesAsync(request);
        }
        
        /// <summary>
        /// Returns the full response task, so reading results is left to the caller after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetRelatedRelationshipEntriesResponse> FdkDictMaintGetRelatedRelationshipEntriesAsync(string relationCode, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetRelatedRelationshipEntriesRequest inValue = new FdkDictMaintGetRelatedRelationshipEntriesRequest();
            inValue.relationCode = relationCode;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetRelatedRelationshipEntriesAsync(inValue);
        }
        
        /// <summary>
        /// Message-level update of a relationship definition; unlike the delete calls it returns
        /// data the caller can use.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintUpdateRelationshipDefinitionResponse FdkwsPort.FdkDictMaintUpdateRelationshipDefinition(FdkDictMaintUpdateRelationshipDefinitionRequest request) {
            return base.Channel.FdkDictMaintUpdateRelationshipDefinition(request);
        }
        
        /// <summary>
        /// Sends the edited definition in dictionaryInfo and returns the
        /// dictionaryRelationshipProperties field of the response, which is the service's view of
        /// the definition after the update rather than the object the caller passed in.
        /// </summary>
        public FdkServiceValueObject FdkDictMaintUpdateRelationshipDefinition(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintUpdateRelationshipDefinitionRequest inValue = new FdkDictMaintUpdateRelationshipDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintUpdateRelationshipDefinitionResponse retVal = ((FdkwsPort)(this)).FdkDictMaintUpdateRelationshipDefinition(inValue);
            // The returned value object comes from the response, so callers should use it instead
            // of assuming their own dictionaryInfo now matches the stored definition.
            return retVal.dictionaryRelationshipProperties;
        }
        
        /// <summary>
        /// Async message-level definition update, forwarded to the channel as is.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintUpdateRelationshipDefinitionResponse> FdkwsPort.FdkDictMaintUpdateRelationshipDefinitionAsync(FdkDictMaintUpdateRelationshipDefinitionRequest request) {
            return base.Channel.FdkDictMaintUpdateRelationshipDefinitionAsync(request);
        }
        
        /// <summary>
        /// Returns the whole update response; a caller wanting the updated properties reads
        /// dictionaryRelationshipProperties from it after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintUpdateRelationshipDefinitionResponse> FdkDictMaintUpdateRelationshipDefinitionAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintUpdateRelationshipDefinitionRequest inValue = new FdkDictMaintUpdateRelationshipDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintUpdateRelationshipDefinitionAsync(inValue);
        }
        
        /// <summary>
        /// Message-level check for the delete-admin role, returning the response wrapper around a
        /// boolean.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintIsDictMaintDeleteAdminUserResponse FdkwsPort.FdkDictMaintIsDictMaintDeleteAdminUser(FdkDictMaintIsDictMaintDeleteAdminUserRequest request) {
            return base.Channel.FdkDictMaintIsDictMaintDeleteAdminUser(request);
        }
        
        /// <summary>
        /// Asks the service whether userName holds the delete-admin role in the docbase and returns
        /// the boolean in results; false here is the service's answer and does not signal a failed
        /// call, which would throw instead.
        /// </summary>
        public bool FdkDictMaintIsDictMaintDeleteAdminUser(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintIsDictMaintDeleteAdminUserRequest inValue = new FdkDictMaintIsDictMaintDeleteAdminUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintIsDictMaintDeleteAdminUserResponse retVal = ((FdkwsPort)(this)).FdkDictMaintIsDictMaintDeleteAdminUser(inValue);
            // results on this response is a bool, unlike the query results returned by the listing
            // calls with the same field name.
            return retVal.results;
        }
        
        /// <summary>
        /// Async message-level form of the delete-admin check.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintIsDictMaintDeleteAdminUserResponse> FdkwsPort.FdkDictMaintIsDictMaintDeleteAdminUserAsync(FdkDictMaintIsDictMaintDeleteAdminUserRequest request) {
            return base.Channel.FdkDictMaintIsDictMaintDeleteAdminUserAsync(request);
        }
        
        /// <summary>
        /// Returns the response task; the boolean stays inside its results field until the caller
        /// reads it.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintIsDictMaintDeleteAdminUserResponse> FdkDictMaintIsDictMaintDeleteAdminUserAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintIsDictMaintDeleteAdminUserRequest inValue = new FdkDictMaintIsDictMaintDeleteAdminUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintIsDictMaintDeleteAdminUserAsync(inValue);
        }
        
        /// <summary>
        /// Message-level general admin check, the counterpart of the delete-admin check with the
        /// same request shape.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintIsDictMaintAdminUserResponse FdkwsPort.FdkDictMaintIsDictMaintAdminUser(FdkDictMaintIsDictMaintAdminUserRequest request) {
            return base.Channel.FdkDictMaintIsDictMaintAdminUser(request);
        }
        
        /// <summary>
        /// Same inputs as the delete-admin check but asks about the general maintenance admin role;
        /// because both take identical arguments, swapping the two calls compiles and silently
        /// checks the wrong role.
        /// </summary>
        public bool FdkDictMaintIsDictMaintAdminUser(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintIsDictMaintAdminUserRequest inValue = new FdkDictMaintIsDictMaintAdminUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintIsDictMaintAdminUserResponse retVal = ((FdkwsPort)(this)).FdkDictMaintIsDictMaintAdminUser(inValue);
            // Returns the boolean answer carried in results.
            return retVal.results;
        }
        
        /// <summary>
        /// Async message-level admin check forwarded to the channel.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintIsDictMaintAdminUserResponse> FdkwsPort.FdkDictMaintIsDictMaintAdminUserAsync(FdkDictMaintIsDictMaintAdminUserRequest request) {
            return base.Channel.FdkDictMaintIsDictMaintAdminUserAsync(request);
        }
        
        /// <summary>
        /// Returns the response task rather than the bool, leaving the unwrap of results to the
        /// caller.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintIsDictMaintAdminUserResponse> FdkDictMaintIsDictMaintAdminUserAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintIsDictMaintAdminUserRequest inValue = new FdkDictMaintIsDictMaintAdminUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintIsDictMaintAdminUserAsync(inValue);
        }
        
        /// <summary>
        /// Message-level fetch of the initial user queries for a docbase.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetInitUserQueriesResponse FdkwsPort.FdkDictMaintGetInitUserQueries(FdkDictMaintGetInitUserQueriesRequest request) {
            return base.Channel.FdkDictMaintGetInitUserQueries(request);
        }
        
        /// <summary>
        /// Needs only docbase, credentials and params; returns the queries field of the response as
        /// an FdkUserQueries object.
        /// </summary>
        public FdkUserQueries FdkDictMaintGetInitUserQueries(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetInitUserQueriesRequest inValue = new FdkDictMaintGetInitUserQueriesRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetInitUserQueriesResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetInitUserQueries(inValue);
            // Only queries is returned; this response field has a different name from the results
            // field used by the listing calls.
            return retVal.queries;
        }
        
        /// <summary>
        /// Async message-level fetch of the initial queries.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetInitUserQueriesResponse> FdkwsPort.FdkDictMaintGetInitUserQueriesAsync(FdkDictMaintGetInitUserQueriesRequest request) {
            return base.Channel.FdkDictMaintGetInitUserQueriesAsync(request);
        }
        
        /// <summary>
        /// Returns the whole response; callers read queries from it after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetInitUserQueriesResponse> FdkDictMaintGetInitUserQueriesAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetInitUserQueriesRequest inValue = new FdkDictMaintGetInitUserQueriesRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetInitUserQueriesAsync(inValue);
        }
        
        /// <summary>
        /// Message-level group expansion, taking and returning the request and response wrappers.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintExpandGroupResponse FdkwsPort.FdkDictMaintExpandGroup(FdkDictMaintExpandGroupRequest request) {
            return base.Channel.FdkDictMaintExpandGroup(request);
        }
        
        /// <summary>
        /// Sends a single group recipient and returns the recipients array from the response, so
        /// one group in turns into the array of recipients the service reports for it.
        /// </summary>
        public FdkRecipient[] FdkDictMaintExpandGroup(string docbase, FdkRecipient group, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintExpandGroupRequest inValue = new FdkDictMaintExpandGroupRequest();
            inValue.docbase = docbase;
            inValue.group = group;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintExpandGroupResponse retVal = ((FdkwsPort)(this)).FdkDictMaintExpandGroup(inValue);
            // The array comes straight from the response; its length and content, including
            // whether it can be null or empty, are decided by the service.
            return retVal.recipients;
        }
        
        /// <summary>
        /// Async message-level group expansion.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintExpandGroupResponse> FdkwsPort.FdkDictMaintExpandGroupAsync(FdkDictMaintExpandGroupRequest request) {
            return base.Channel.FdkDictMaintExpandGroupAsync(request);
        }
        
        /// <summary>
        /// Packs the docbase and group the same way as the synchronous overload but returns the
        /// response task instead of the recipients array.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintExpandGroupResponse> FdkDictMaintExpandGroupAsync(string docbase, FdkRecipient group, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintExpandGroupRequest inValue = new FdkDictMaintExpandGroupRequest();
            inValue.docbase = docbase;
            inValue.group = group;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintExpandGroupAsync(inValue);
        }
        
        /// <summary>
        /// Message-level per-dictionary admin check; the request carries a dictionary name and a
        /// relationship flag in addition to the user.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintIsDictionaryAdminUserResponse FdkwsPort.FdkDictMaintIsDictionaryAdminUser(FdkDictMaintIsDictionaryAdminUserRequest request) {
            return base.Channel.FdkDictMaintIsDictionaryAdminUser(request);
        }
        
        /// <summary>
        /// Checks one user against one named dictionary; for example userName "u1", dictName "d1"
        /// and isRelationship true are copied into the request fields of the same names, and the
        /// bool the service sets in isAdminUser is returned.
        /// </summary>
        public bool FdkDictMaintIsDictionaryAdminUser(string userName, string dictName, bool isRelationship, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintIsDictionaryAdminUserRequest inValue = new FdkDictMaintIsDictionaryAdminUserRequest();
            inValue.userName = userName;
            inValue.dictName = dictName;
            inValue.isRelationship = isRelationship;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintIsDictionaryAdminUserResponse retVal = ((FdkwsPort)(this)).FdkDictMaintIsDictionaryAdminUser(inValue);
            // Reads isAdminUser, not results, because this response type names its answer
            // differently from the other admin checks.
            return retVal.isAdminUser;
        }
        
        /// <summary>
        /// Async message-level per-dictionary admin check.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintIsDictionaryAdminUserResponse> FdkwsPort.FdkDictMaintIsDictionaryAdminUserAsync(FdkDictMaintIsDictionaryAdminUserRequest request) {
            return base.Channel.FdkDictMaintIsDictionaryAdminUserAsync(request);
        }
        
        /// <summary>
        /// Same packing including isRelationship; returns the response task so the caller reads
        /// isAdminUser itself.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintIsDictionaryAdminUserResponse> FdkDictMaintIsDictionaryAdminUserAsync(string userName, string dictName, bool isRelationship, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintIsDictionaryAdminUserRequest inValue = new FdkDictMaintIsDictionaryAdminUserRequest();
            inValue.userName = userName;
            inValue.dictName = dictName;
            inValue.isRelationship = isRelationship;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintIsDictionaryAdminUserAsync(inValue);
        }
        
        /// <summary>
        /// Message-level listing of the admin users of one dictionary.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetDictionaryAdminUsersResponse FdkwsPort.FdkDictMaintGetDictionaryAdminUsers(FdkDictMaintGetDictionaryAdminUsersRequest request) {
            return base.Channel.FdkDictMaintGetDictionaryAdminUsers(request);
        }
        
        /// <summary>
        /// Returns the recipients the service lists as admins of dictName; isRelationship is passed
        /// through unchanged alongside the name.
        /// </summary>
        public FdkRecipient[] FdkDictMaintGetDictionaryAdminUsers(string dictName, bool isRelationship, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetDictionaryAdminUsersRequest inValue = new FdkDictMaintGetDictionaryAdminUsersRequest();
            inValue.dictName = dictName;
            inValue.isRelationship = isRelationship;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetDictionaryAdminUsersResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetDictionaryAdminUsers(inValue);
            // Returns the recipients array exactly as received from the response.
            return retVal.recipients;
        }
        
        /// <summary>
        /// Async message-level admin-user listing.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetDictionaryAdminUsersResponse> FdkwsPort.FdkDictMaintGetDictionaryAdminUsersAsync(FdkDictMaintGetDictionaryAdminUsersRequest request) {
            return base.Channel.FdkDictMaintGetDictionaryAdminUsersAsync(request);
        }
        
        /// <summary>
        /// Returns the response task; recipients stays inside it until the caller reads it.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetDictionaryAdminUsersResponse> FdkDictMaintGetDictionaryAdminUsersAsync(string dictName, bool isRelationship, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetDictionaryAdminUsersRequest inValue = new FdkDictMaintGetDictionaryAdminUsersRequest();
            inValue.dictName = dictName;
            inValue.isRelationship = isRelationship;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetDictionaryAdminUsersAsync(inValue);
        }
        
        /// <summary>
        /// Message-level admin-user update, sending the request and returning the response wrapper.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintUpdateDictionaryAdminUsersResponse FdkwsPort.FdkDictMaintUpdateDictionaryAdminUsers(FdkDictMaintUpdateDictionaryAdminUsersRequest request) {
            return base.Channel.FdkDictMaintUpdateDictionaryAdminUsers(request);
        }
        
        /// <summary>
        /// Sends the dictionaryInfo together with the isRelationship flag for the service to update
        /// the admin users; nothing is returned, so no exception means the service accepted the
        /// call.
        /// </summary>
        public void FdkDictMaintUpdateDictionaryAdminUsers(FdkServiceValueObject dictionaryInfo, bool isRelationship, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintUpdateDictionaryAdminUsersRequest inValue = new FdkDictMaintUpdateDictionaryAdminUsersRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.isRelationship = isRelationship;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintUpdateDictionaryAdminUsersResponse retVal = ((FdkwsPort)(this)).FdkDictMaintUpdateDictionaryAdminUsers(inValue);
        }
        
        /// <summary>
        /// Async message-level admin-user update.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintUpdateDictionaryAdminUsersResponse> FdkwsPort.FdkDictMaintUpdateDictionaryAdminUsersAsync(FdkDictMaintUpdateDictionaryAdminUsersRequest request) {
            return base.Channel.FdkDictMaintUpdateDictionaryAdminUsersAsync(request);
        }
        
        /// <summary>
        /// Returns the update task so the caller can await completion or observe a failure.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintUpdateDictionaryAdminUsersResponse> FdkDictMaintUpdateDictionaryAdminUsersAsync(FdkServiceValueObject dictionaryInfo, bool isRelationship, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintUpdateDictionaryAdminUsersRequest inValue = new FdkDictMaintUpdateDictionaryAdminUsersRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.isRelationship = isRelationship;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintUpdateDictionaryAdminUsersAsync(inValue);
        }
        
        /// <summary>
        /// Message-level dump of objects by id.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDumpObjectsResponse FdkwsPort.FdkDumpObjects(FdkDumpObjectsRequest request) {
            return base.Channel.FdkDumpObjects(request);
        }
        
        /// <summary>
        /// Takes an array of object ids with credentials and params, but no docbase, and returns
        /// the string array held in the response's dumpss field.
        /// </summary>
        public string[] FdkDumpObjects(string[] ids, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDumpObjectsRequest inValue = new FdkDumpObjectsRequest();
            inValue.ids = ids;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDumpObjectsResponse retVal = ((FdkwsPort)(this)).FdkDumpObjects(inValue);
            // The array is returned as received; whether it lines up one-to-one with ids is up to
            // the service.
            return retVal.dumpss;
        }
        
        /// <summary>
        /// Async message-level object dump.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDumpObjectsResponse> FdkwsPort.FdkDumpObjectsAsync(FdkDumpObjectsRequest request) {
            return base.Channel.FdkDumpObjectsAsync(request);
        }
        
        /// <summary>
        /// Packs the ids the same way as the synchronous dump and returns the response task.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDumpObjectsResponse> FdkDumpObjectsAsync(string[] ids, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDumpObjectsRequest inValue = new FdkDumpObjectsRequest();
            inValue.ids = ids;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDumpObjectsAsync(inValue);
        }
        
        /// <summary>
        /// Message-level XML invocation, forwarding the request untouched.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInvokeXmlResponse FdkwsPort.FdkInvokeXml(FdkInvokeXmlRequest request) {
            return base.Channel.FdkInvokeXml(request);
        }
        
        /// <summary>
        /// Generic entry point that names a remote method and passes its arguments as strings;
        /// unlike the other overloads, credentials and params are plain strings here rather than
        /// FdkServiceCredentials and FdkParam[], so the caller is responsible for their format.
        /// </summary>
        public string FdkInvokeXml(string methodName, string[] arguments, string credentials, string @params) {
            FdkInvokeXmlRequest inValue = new FdkInvokeXmlRequest();
            inValue.methodName = methodName;
            inValue.arguments = arguments;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkInvokeXmlResponse retVal = ((FdkwsPort)(this)).FdkInvokeXml(inValue);
            // The result comes back as XML text in resultXml, which the caller must parse.
            return retVal.resultXml;
        }
        
        /// <summary>
        /// Async message-level XML invocation.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInvokeXmlResponse> FdkwsPort.FdkInvokeXmlAsync(FdkInvokeXmlRequest request) {
            return base.Channel.FdkInvokeXmlAsync(request);
        }
        
        /// <summary>
        /// Returns the whole response task; resultXml is read by the caller after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkInvokeXmlResponse> FdkInvokeXmlAsync(string methodName, string[] arguments, string credentials, string @params) {
            FdkInvokeXmlRequest inValue = new FdkInvokeXmlRequest();
            inValue.methodName = methodName;
            inValue.arguments = arguments;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInvokeXmlAsync(inValue);
        }
        
        /// <summary>
        /// The MTOM variant is a public member that takes and returns the same bundle type and
        /// calls the channel directly, with no request packing or response unwrapping.
        /// </summary>
        public FdkInvokeXmlMtomDataBundle FdkInvokeXmlMtom(FdkInvokeXmlMtomDataBundle input) {
            return base.Channel.FdkInvokeXmlMtom(input);
        }
        
        /// <summary>
        /// Async MTOM call, returning the channel's task for the bundle unchanged.
        /// </summary>
        public System.Threading.Tasks.Task<FdkInvokeXmlMtomDataBundle> FdkInvokeXmlMtomAsync(FdkInvokeXmlMtomDataBundle input) {
            return base.Channel.FdkInvokeXmlMtomAsync(input);
        }
        
        /// <summary>
        /// Message-level lookup of the workflows for a document; only this explicit interface form
        /// appears, so callers reach it through an FdkwsPort reference.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetAllWorkflowsForDocumentResponse FdkwsPort.FdkGetAllWorkflowsForDocument(FdkGetAllWorkflowsForDocumentRequest request) {
            // Forwards the request to the channel like the other message-level members, returning
            // the response wrapper as received.
            return base.Channel.FdkGetAllWorkflowsForDocument(request);
        }
    }
}
