#pragma warning disable 1591

namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// The Advanced editor-browsable state keeps this message-level member out of default code
        /// completion, pointing callers toward the argument-based overload below. It has no effect
        /// at run time.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkUnlockObjectsResponse FdkwsPort.FdkUnlockObjects(FdkUnlockObjectsRequest request) {
            // Sends the request over the channel that ClientBase manages and returns the reply
            // message exactly as received. The public FdkUnlockObjects overload below reaches the
            // service through this member.
            return base.Channel.FdkUnlockObjects(request);
        }
        
        /// <summary>
        /// Blocking call that returns nothing. It builds an FdkUnlockObjectsRequest from the four
        /// arguments, sends it and waits for the reply, then discards that reply, so the only sign
        /// of success is returning without an exception.
        /// </summary>
        public void FdkUnlockObjects(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUnlockObjectsRequest inValue = new FdkUnlockObjectsRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            // @params is the verbatim spelling of the C# keyword params. The array is stored by
            // reference, and a null array is sent as null without any check.
            inValue.@params = @params;
            // The cast is required because the request-taking member is an explicit interface
            // implementation, reachable only through an FdkwsPort reference. Without the cast no
            // member of this class accepts a request object, and the call would not compile.
            // retVal is never read.
            FdkUnlockObjectsResponse retVal = ((FdkwsPort)(this)).FdkUnlockObjects(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkUnlockObjectsResponse> FdkwsPort.FdkUnlockObjectsAsync(FdkUnlockObjectsRequest request) {
            return base.Channel.FdkUnlockObjectsAsync(request);
        }
        
        /// <summary>
        /// Unlike the blocking overload, which returns nothing, this one returns the whole response
        /// message inside the task. Any channel failure surfaces when the task is awaited rather
        /// than at this call.
        /// </summary>
        public System.Threading.Tasks.Task<FdkUnlockObjectsResponse> FdkUnlockObjectsAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUnlockObjectsRequest inValue = new FdkUnlockObjectsRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The channel's task is returned directly, without awaiting. This method comes back as
            // soon as the channel method returns its task, and the reply arrives later through
            // that task.
            return ((FdkwsPort)(this)).FdkUnlockObjectsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCopyUserResponse FdkwsPort.FdkCopyUser(FdkCopyUserRequest request) {
            // Forwards the message-level request unchanged and returns the whole
            // FdkCopyUserResponse. The unwrapping to updatedProperties happens only in the
            // overload below.
            return base.Channel.FdkCopyUser(request);
        }
        
        /// <summary>
        /// Packs all seven arguments into FdkCopyUserRequest field by field, sends it
        /// synchronously, and returns only the updatedProperties value from the reply instead of
        /// the reply itself.
        /// </summary>
        public FdkServiceValueObject FdkCopyUser(string oldUserName, string newUserName, string osName, bool doDisableOriginal, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCopyUserRequest inValue = new FdkCopyUserRequest();
            inValue.oldUserName = oldUserName;
            inValue.newUserName = newUserName;
            inValue.osName = osName;
            // doDisableOriginal is a bool, so it is always sent. Passing false sends an explicit
            // false, because there is no unset state for this field.
            inValue.doDisableOriginal = doDisableOriginal;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCopyUserResponse retVal = ((FdkwsPort)(this)).FdkCopyUser(inValue);
            // Only updatedProperties is handed back, and any other members of FdkCopyUserResponse
            // are dropped. The field is returned as it stands, with no null check.
            return retVal.updatedProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCopyUserResponse> FdkwsPort.FdkCopyUserAsync(FdkCopyUserRequest request) {
            return base.Channel.FdkCopyUserAsync(request);
        }
        
        /// <summary>
        /// Builds the same request as the blocking overload but returns
        /// Task&lt;FdkCopyUserResponse&gt;, so an awaiting caller must read updatedProperties from
        /// the result itself.
        /// </summary>
        public System.Threading.Tasks.Task<FdkCopyUserResponse> FdkCopyUserAsync(string oldUserName, string newUserName, string osName, bool doDisableOriginal, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCopyUserRequest inValue = new FdkCopyUserRequest();
            inValue.oldUserName = oldUserName;
            inValue.newUserName = newUserName;
            inValue.osName = osName;
            inValue.doDisableOriginal = doDisableOriginal;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCopyUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCopyGroupResponse FdkwsPort.FdkCopyGroup(FdkCopyGroupRequest request) {
            // Passes FdkCopyGroupRequest straight to the channel. The group copy follows the same
            // request, send and unwrap steps as the user copy above.
            return base.Channel.FdkCopyGroup(request);
        }
        
        /// <summary>
        /// Same shape as FdkCopyUser without osName. Six arguments go into FdkCopyGroupRequest, and
        /// the reply is unwrapped to its updatedProperties field.
        /// </summary>
        public FdkServiceValueObject FdkCopyGroup(string oldGroupName, string newGroupName, bool doDisableOriginal, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCopyGroupRequest inValue = new FdkCopyGroupRequest();
            inValue.oldGroupName = oldGroupName;
            inValue.newGroupName = newGroupName;
            inValue.doDisableOriginal = doDisableOriginal;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkCopyGroupResponse retVal = ((FdkwsPort)(this)).FdkCopyGroup(inValue);
            return retVal.updatedProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCopyGroupResponse> FdkwsPort.FdkCopyGroupAsync(FdkCopyGroupRequest request) {
            return base.Channel.FdkCopyGroupAsync(request);
        }
        
        /// <summary>
        /// The async form returns the whole FdkCopyGroupResponse inside the task. Unwrapping
        /// updatedProperties is left to the caller.
        /// </summary>
        public System.Threading.Tasks.Task<FdkCopyGroupResponse> FdkCopyGroupAsync(string oldGroupName, string newGroupName, bool doDisableOriginal, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkCopyGroupRequest inValue = new FdkCopyGroupRequest();
            inValue.oldGroupName = oldGroupName;
            inValue.newGroupName = newGroupName;
            inValue.doDisableOriginal = doDisableOriginal;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCopyGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetDomainsResponse FdkwsPort.FdkGetDomains(FdkGetDomainsRequest request) {
            // Forwards the domains request and returns the full response, whose results array the
            // overload below extracts.
            return base.Channel.FdkGetDomains(request);
        }
        
        /// <summary>
        /// Needs only docbase, credentials and params. The reply's results string array is returned
        /// as is, so whatever length the service sends, including zero, reaches the caller
        /// unchanged.
        /// </summary>
        public string[] FdkGetDomains(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetDomainsRequest inValue = new FdkGetDomainsRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetDomainsResponse retVal = ((FdkwsPort)(this)).FdkGetDomains(inValue);
            // No length or null check is made on results before returning it.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetDomainsResponse> FdkwsPort.FdkGetDomainsAsync(FdkGetDomainsRequest request) {
            return base.Channel.FdkGetDomainsAsync(request);
        }
        
        /// <summary>
        /// Returns Task&lt;FdkGetDomainsResponse&gt;, not the string array. After awaiting, the
        /// caller reads results from the response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetDomainsResponse> FdkGetDomainsAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetDomainsRequest inValue = new FdkGetDomainsRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetDomainsAsync(inValue);
        }
        
        /// <summary>
        /// The dictionary-definition add works differently from the operations above. The request
        /// wraps a single FdkDictMaintAddDictionaryDefinition object instead of loose arguments,
        /// and the reply type has a 1 suffix.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintAddDictionaryDefinitionResponse1 FdkwsPort.FdkDictMaintAddDictionaryDefinition(FdkDictMaintAddDictionaryDefinitionRequest request) {
            return base.Channel.FdkDictMaintAddDictionaryDefinition(request);
        }
        
        /// <summary>
        /// Takes one caller-built FdkDictMaintAddDictionaryDefinition object and returns the inner
        /// FdkDictMaintAddDictionaryDefinitionResponse, not the outer ...Response1 message.
        /// </summary>
        public FdkDictMaintAddDictionaryDefinitionResponse FdkDictMaintAddDictionaryDefinition(FdkDictMaintAddDictionaryDefinition FdkDictMaintAddDictionaryDefinition1) {
            FdkDictMaintAddDictionaryDefinitionRequest inValue = new FdkDictMaintAddDictionaryDefinitionRequest();
            // Whatever the caller set on the argument object is all that is sent. This method adds
            // nothing of its own, such as docbase or credentials, to the request.
            inValue.FdkDictMaintAddDictionaryDefinition = FdkDictMaintAddDictionaryDefinition1;
            FdkDictMaintAddDictionaryDefinitionResponse1 retVal = ((FdkwsPort)(this)).FdkDictMaintAddDictionaryDefinition(inValue);
            // Worked unwrap: the channel returns FdkDictMaintAddDictionaryDefinitionResponse1, and
            // this line returns that wrapper's FdkDictMaintAddDictionaryDefinitionResponse member.
            return retVal.FdkDictMaintAddDictionaryDefinitionResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintAddDictionaryDefinitionResponse1> FdkwsPort.FdkDictMaintAddDictionaryDefinitionAsync(FdkDictMaintAddDictionaryDefinitionRequest request) {
            return base.Channel.FdkDictMaintAddDictionaryDefinitionAsync(request);
        }
        
        /// <summary>
        /// The async overload returns a task of the outer ...Response1 wrapper, so awaiting callers
        /// must read the inner member themselves. The parameter shares its name with its type,
        /// which C# allows.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintAddDictionaryDefinitionResponse1> FdkDictMaintAddDictionaryDefinitionAsync(FdkDictMaintAddDictionaryDefinition FdkDictMaintAddDictionaryDefinition) {
            FdkDictMaintAddDictionaryDefinitionRequest inValue = new FdkDictMaintAddDictionaryDefinitionRequest();
            inValue.FdkDictMaintAddDictionaryDefinition = FdkDictMaintAddDictionaryDefinition;
            return ((FdkwsPort)(this)).FdkDictMaintAddDictionaryDefinitionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintAddDictionaryEntryResponse1 FdkwsPort.FdkDictMaintAddDictionaryEntry(FdkDictMaintAddDictionaryEntryRequest request) {
            // Sends the entry-add request message and returns the ...Response1 wrapper unchanged.
            return base.Channel.FdkDictMaintAddDictionaryEntry(request);
        }
        
        /// <summary>
        /// Same wrapping pattern as the definition add: a single FdkDictMaintAddDictionaryEntry
        /// object goes in, and the inner FdkDictMaintAddDictionaryEntryResponse comes out.
        /// </summary>
        public FdkDictMaintAddDictionaryEntryResponse FdkDictMaintAddDictionaryEntry(FdkDictMaintAddDictionaryEntry FdkDictMaintAddDictionaryEntry1) {
            FdkDictMaintAddDictionaryEntryRequest inValue = new FdkDictMaintAddDictionaryEntryRequest();
            // The argument object is placed into the request by reference, with no null check.
            inValue.FdkDictMaintAddDictionaryEntry = FdkDictMaintAddDictionaryEntry1;
            FdkDictMaintAddDictionaryEntryResponse1 retVal = ((FdkwsPort)(this)).FdkDictMaintAddDictionaryEntry(inValue);
            // Returns the inner response member of the ...Response1 wrapper. Other parts of the
            // wrapper are not exposed.
            return retVal.FdkDictMaintAddDictionaryEntryResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintAddDictionaryEntryResponse1> FdkwsPort.FdkDictMaintAddDictionaryEntryAsync(FdkDictMaintAddDictionaryEntryRequest request) {
            return base.Channel.FdkDictMaintAddDictionaryEntryAsync(request);
        }
        
        /// <summary>
        /// Returns a task of the ...Response1 wrapper, not the inner response, so async callers
        /// must unwrap it themselves.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintAddDictionaryEntryResponse1> FdkDictMaintAddDictionaryEntryAsync(FdkDictMaintAddDictionaryEntry FdkDictMaintAddDictionaryEntry) {
            FdkDictMaintAddDictionaryEntryRequest inValue = new FdkDictMaintAddDictionaryEntryRequest();
            inValue.FdkDictMaintAddDictionaryEntry = FdkDictMaintAddDictionaryEntry;
            return ((FdkwsPort)(this)).FdkDictMaintAddDictionaryEntryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintChangeDictionaryEntryStatusResponse1 FdkwsPort.FdkDictMaintChangeDictionaryEntryStatus(FdkDictMaintChangeDictionaryEntryStatusRequest request) {
            // Forwards the status-change request to the channel and returns the ...Response1
            // wrapper.
            return base.Channel.FdkDictMaintChangeDictionaryEntryStatus(request);
        }
        
        /// <summary>
        /// Wraps a single FdkDictMaintChangeDictionaryEntryStatus object, sends it, and returns the
        /// inner FdkDictMaintChangeDictionaryEntryStatusResponse from the wrapper.
        /// </summary>
        public FdkDictMaintChangeDictionaryEntryStatusResponse FdkDictMaintChangeDictionaryEntryStatus(FdkDictMaintChangeDictionaryEntryStatus FdkDictMaintChangeDictionaryEntryStatus1) {
            FdkDictMaintChangeDictionaryEntryStatusRequest inValue = new FdkDictMaintChangeDictionaryEntryStatusRequest();
            inValue.FdkDictMaintChangeDictionaryEntryStatus = FdkDictMaintChangeDictionaryEntryStatus1;
            FdkDictMaintChangeDictionaryEntryStatusResponse1 retVal = ((FdkwsPort)(this)).FdkDictMaintChangeDictionaryEntryStatus(inValue);
            // The unwrap mirrors the add operations: the outer ...Response1 goes to the inner
            // member of the same base name.
            return retVal.FdkDictMaintChangeDictionaryEntryStatusResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintChangeDictionaryEntryStatusResponse1> FdkwsPort.FdkDictMaintChangeDictionaryEntryStatusAsync(FdkDictMaintChangeDictionaryEntryStatusRequest request) {
            return base.Channel.FdkDictMaintChangeDictionaryEntryStatusAsync(request);
        }
        
        /// <summary>
        /// Async form that returns the outer wrapper. It builds the request exactly like the
        /// blocking overload.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintChangeDictionaryEntryStatusResponse1> FdkDictMaintChangeDictionaryEntryStatusAsync(FdkDictMaintChangeDictionaryEntryStatus FdkDictMaintChangeDictionaryEntryStatus) {
            FdkDictMaintChangeDictionaryEntryStatusRequest inValue = new FdkDictMaintChangeDictionaryEntryStatusRequest();
            inValue.FdkDictMaintChangeDictionaryEntryStatus = FdkDictMaintChangeDictionaryEntryStatus;
            return ((FdkwsPort)(this)).FdkDictMaintChangeDictionaryEntryStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintDeleteDictionaryDefinitionResponse FdkwsPort.FdkDictMaintDeleteDictionaryDefinition(FdkDictMaintDeleteDictionaryDefinitionRequest request) {
            // Sends the delete-definition request. The response type here has no 1 suffix, unlike
            // the add and status-change dictionary operations.
            return base.Channel.FdkDictMaintDeleteDictionaryDefinition(request);
        }
        
        /// <summary>
        /// Deletes by FdkServiceValueObject plus docbase, credentials and params and returns
        /// nothing. The reply is still awaited synchronously, so a failure surfaces as an exception
        /// before this returns.
        /// </summary>
        public void FdkDictMaintDeleteDictionaryDefinition(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteDictionaryDefinitionRequest inValue = new FdkDictMaintDeleteDictionaryDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // retVal is never read. The call exists for its effect and for any exception it
            // raises.
            FdkDictMaintDeleteDictionaryDefinitionResponse retVal = ((FdkwsPort)(this)).FdkDictMaintDeleteDictionaryDefinition(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintDeleteDictionaryDefinitionResponse> FdkwsPort.FdkDictMaintDeleteDictionaryDefinitionAsync(FdkDictMaintDeleteDictionaryDefinitionRequest request) {
            return base.Channel.FdkDictMaintDeleteDictionaryDefinitionAsync(request);
        }
        
        /// <summary>
        /// Unlike the void blocking overload, the async form exposes the delete response inside its
        /// task.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintDeleteDictionaryDefinitionResponse> FdkDictMaintDeleteDictionaryDefinitionAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteDictionaryDefinitionRequest inValue = new FdkDictMaintDeleteDictionaryDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintDeleteDictionaryDefinitionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintDeleteDictionaryEntryResponse FdkwsPort.FdkDictMaintDeleteDictionaryEntry(FdkDictMaintDeleteDictionaryEntryRequest request) {
            return base.Channel.FdkDictMaintDeleteDictionaryEntry(request);
        }
        
        /// <summary>
        /// Same four-argument shape as the definition delete. The request is built field by field
        /// and the reply is discarded.
        /// </summary>
        public void FdkDictMaintDeleteDictionaryEntry(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteDictionaryEntryRequest inValue = new FdkDictMaintDeleteDictionaryEntryRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The reply is dropped here, so any content it carries is lost to callers of this
            // overload.
            FdkDictMaintDeleteDictionaryEntryResponse retVal = ((FdkwsPort)(this)).FdkDictMaintDeleteDictionaryEntry(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintDeleteDictionaryEntryResponse> FdkwsPort.FdkDictMaintDeleteDictionaryEntryAsync(FdkDictMaintDeleteDictionaryEntryRequest request) {
            return base.Channel.FdkDictMaintDeleteDictionaryEntryAsync(request);
        }
        
        /// <summary>
        /// Async form returning Task&lt;FdkDictMaintDeleteDictionaryEntryResponse&gt;. Awaiting it
        /// is how a caller observes completion or failure.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintDeleteDictionaryEntryResponse> FdkDictMaintDeleteDictionaryEntryAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintDeleteDictionaryEntryRequest inValue = new FdkDictMaintDeleteDictionaryEntryRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintDeleteDictionaryEntryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetAuditTrailEntriesResponse FdkwsPort.FdkDictMaintGetAuditTrailEntries(FdkDictMaintGetAuditTrailEntriesRequest request) {
            // Forwards the audit-trail query message and returns the full response, whose results
            // field the overload below extracts.
            return base.Channel.FdkDictMaintGetAuditTrailEntries(request);
        }
        
        /// <summary>
        /// Query-style call. auditType and auditCriteria are forwarded as plain strings, with no
        /// parsing, trimming or escaping here, and the reply's results field of type
        /// FdkServiceQueryResults is returned.
        /// </summary>
        public FdkServiceQueryResults FdkDictMaintGetAuditTrailEntries(string auditType, string auditCriteria, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetAuditTrailEntriesRequest inValue = new FdkDictMaintGetAuditTrailEntriesRequest();
            inValue.auditType = auditType;
            inValue.auditCriteria = auditCriteria;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetAuditTrailEntriesResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetAuditTrailEntries(inValue);
            // Returns results directly from the response. An empty or missing result set is passed
            // through exactly as it was received.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetAuditTrailEntriesResponse> FdkwsPort.FdkDictMaintGetAuditTrailEntriesAsync(FdkDictMaintGetAuditTrailEntriesRequest request) {
            return base.Channel.FdkDictMaintGetAuditTrailEntriesAsync(request);
        }
        
        /// <summary>
        /// Returns the whole response in the task, so the caller reads results after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetAuditTrailEntriesResponse> FdkDictMaintGetAuditTrailEntriesAsync(string auditType, string auditCriteria, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetAuditTrailEntriesRequest inValue = new FdkDictMaintGetAuditTrailEntriesRequest();
            inValue.auditType = auditType;
            inValue.auditCriteria = auditCriteria;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetAuditTrailEntriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetDictionaryDefinitionsResponse FdkwsPort.FdkDictMaintGetDictionaryDefinitions(FdkDictMaintGetDictionaryDefinitionsRequest request) {
            return base.Channel.FdkDictMaintGetDictionaryDefinitions(request);
        }
        
        /// <summary>
        /// Lists definitions for a docbase. Only docbase, credentials and params are sent, and the
        /// FdkServiceQueryResults in results is returned.
        /// </summary>
        public FdkServiceQueryResults FdkDictMaintGetDictionaryDefinitions(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetDictionaryDefinitionsRequest inValue = new FdkDictMaintGetDictionaryDefinitionsRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetDictionaryDefinitionsResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetDictionaryDefinitions(inValue);
            // Same unwrap as the audit-trail query: the results field is returned without checks.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetDictionaryDefinitionsResponse> FdkwsPort.FdkDictMaintGetDictionaryDefinitionsAsync(FdkDictMaintGetDictionaryDefinitionsRequest request) {
            return base.Channel.FdkDictMaintGetDictionaryDefinitionsAsync(request);
        }
        
        /// <summary>
        /// Async form returning Task&lt;FdkDictMaintGetDictionaryDefinitionsResponse&gt;.
        /// Unwrapping results is left to the caller.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetDictionaryDefinitionsResponse> FdkDictMaintGetDictionaryDefinitionsAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetDictionaryDefinitionsRequest inValue = new FdkDictMaintGetDictionaryDefinitionsRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetDictionaryDefinitionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintGetDictionaryEntriesResponse FdkwsPort.FdkDictMaintGetDictionaryEntries(FdkDictMaintGetDictionaryEntriesRequest request) {
            return base.Channel.FdkDictMaintGetDictionaryEntries(request);
        }
        
        /// <summary>
        /// dictionaryName, filter and activeValuesOnly are forwarded unchanged. activeValuesOnly is
        /// always sent, so passing false sends an explicit false rather than leaving the field out.
        /// </summary>
        public FdkServiceQueryResults FdkDictMaintGetDictionaryEntries(string dictionaryName, string filter, bool activeValuesOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetDictionaryEntriesRequest inValue = new FdkDictMaintGetDictionaryEntriesRequest();
            inValue.dictionaryName = dictionaryName;
            // filter is copied as given. A null or empty filter is not replaced by a default here.
            inValue.filter = filter;
            inValue.activeValuesOnly = activeValuesOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintGetDictionaryEntriesResponse retVal = ((FdkwsPort)(this)).FdkDictMaintGetDictionaryEntries(inValue);
            // The entries come back as FdkServiceQueryResults in the reply's results field,
            // returned as is.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintGetDictionaryEntriesResponse> FdkwsPort.FdkDictMaintGetDictionaryEntriesAsync(FdkDictMaintGetDictionaryEntriesRequest request) {
            return base.Channel.FdkDictMaintGetDictionaryEntriesAsync(request);
        }
        
        /// <summary>
        /// Builds the identical six-field request but returns the whole response in a task.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintGetDictionaryEntriesResponse> FdkDictMaintGetDictionaryEntriesAsync(string dictionaryName, string filter, bool activeValuesOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintGetDictionaryEntriesRequest inValue = new FdkDictMaintGetDictionaryEntriesRequest();
            inValue.dictionaryName = dictionaryName;
            inValue.filter = filter;
            inValue.activeValuesOnly = activeValuesOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintGetDictionaryEntriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintUpdateDictionaryDefinitionResponse FdkwsPort.FdkDictMaintUpdateDictionaryDefinition(FdkDictMaintUpdateDictionaryDefinitionRequest request) {
            return base.Channel.FdkDictMaintUpdateDictionaryDefinition(request);
        }
        
        /// <summary>
        /// Sends the caller's FdkServiceValueObject with docbase, credentials and params. The
        /// return value is the dictionaryDefinitionProperties field of the reply, not the object
        /// that was passed in.
        /// </summary>
        public FdkServiceValueObject FdkDictMaintUpdateDictionaryDefinition(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintUpdateDictionaryDefinitionRequest inValue = new FdkDictMaintUpdateDictionaryDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintUpdateDictionaryDefinitionResponse retVal = ((FdkwsPort)(this)).FdkDictMaintUpdateDictionaryDefinition(inValue);
            // The caller gets a separate value object taken from the reply. The dictionaryInfo
            // argument is not updated in place by this method.
            return retVal.dictionaryDefinitionProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintUpdateDictionaryDefinitionResponse> FdkwsPort.FdkDictMaintUpdateDictionaryDefinitionAsync(FdkDictMaintUpdateDictionaryDefinitionRequest request) {
            return base.Channel.FdkDictMaintUpdateDictionaryDefinitionAsync(request);
        }
        
        /// <summary>
        /// Async form that returns the full update response, from which
        /// dictionaryDefinitionProperties must be read after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintUpdateDictionaryDefinitionResponse> FdkDictMaintUpdateDictionaryDefinitionAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintUpdateDictionaryDefinitionRequest inValue = new FdkDictMaintUpdateDictionaryDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintUpdateDictionaryDefinitionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintAddRelationshipDefinitionResponse FdkwsPort.FdkDictMaintAddRelationshipDefinition(FdkDictMaintAddRelationshipDefinitionRequest request) {
            return base.Channel.FdkDictMaintAddRelationshipDefinition(request);
        }
        
        /// <summary>
        /// Same four-argument request shape as the definition update. The reply is unwrapped to
        /// dictionaryRelationshipProperties.
        /// </summary>
        public FdkServiceValueObject FdkDictMaintAddRelationshipDefinition(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintAddRelationshipDefinitionRequest inValue = new FdkDictMaintAddRelationshipDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintAddRelationshipDefinitionResponse retVal = ((FdkwsPort)(this)).FdkDictMaintAddRelationshipDefinition(inValue);
            // Returns the relationship properties field from the reply without a null check.
            return retVal.dictionaryRelationshipProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintAddRelationshipDefinitionResponse> FdkwsPort.FdkDictMaintAddRelationshipDefinitionAsync(FdkDictMaintAddRelationshipDefinitionRequest request) {
            return base.Channel.FdkDictMaintAddRelationshipDefinitionAsync(request);
        }
        
        /// <summary>
        /// Returns Task&lt;FdkDictMaintAddRelationshipDefinitionResponse&gt;. The relationship
        /// properties are left inside the response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintAddRelationshipDefinitionResponse> FdkDictMaintAddRelationshipDefinitionAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintAddRelationshipDefinitionRequest inValue = new FdkDictMaintAddRelationshipDefinitionRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintAddRelationshipDefinitionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintAddRelationshipEntryResponse FdkwsPort.FdkDictMaintAddRelationshipEntry(FdkDictMaintAddRelationshipEntryRequest request) {
            return base.Channel.FdkDictMaintAddRelationshipEntry(request);
        }
        
        /// <summary>
        /// Adds a relationship entry from the same four arguments and returns the reply's
        /// dictionaryRelationshipEntryProperties field.
        /// </summary>
        public FdkServiceValueObject FdkDictMaintAddRelationshipEntry(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintAddRelationshipEntryRequest inValue = new FdkDictMaintAddRelationshipEntryRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintAddRelationshipEntryResponse retVal = ((FdkwsPort)(this)).FdkDictMaintAddRelationshipEntry(inValue);
            // This is the same field name that the relationship status change below returns, so
            // both calls hand back entry properties in the same field.
            return retVal.dictionaryRelationshipEntryProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintAddRelationshipEntryResponse> FdkwsPort.FdkDictMaintAddRelationshipEntryAsync(FdkDictMaintAddRelationshipEntryRequest request) {
            return base.Channel.FdkDictMaintAddRelationshipEntryAsync(request);
        }
        
        /// <summary>
        /// The async counterpart returns the whole response rather than the entry properties.
        /// </summary>
        public System.Threading.Tasks.Task<FdkDictMaintAddRelationshipEntryResponse> FdkDictMaintAddRelationshipEntryAsync(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintAddRelationshipEntryRequest inValue = new FdkDictMaintAddRelationshipEntryRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDictMaintAddRelationshipEntryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDictMaintChangeRelationshipEntryStatusResponse FdkwsPort.FdkDictMaintChangeRelationshipEntryStatus(FdkDictMaintChangeRelationshipEntryStatusRequest request) {
            return base.Channel.FdkDictMaintChangeRelationshipEntryStatus(request);
        }
        
        /// <summary>
        /// Sends the caller's FdkServiceValueObject, docbase, credentials and params, and returns
        /// the dictionaryRelationshipEntryProperties from the reply.
        /// </summary>
        public FdkServiceValueObject FdkDictMaintChangeRelationshipEntryStatus(FdkServiceValueObject dictionaryInfo, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDictMaintChangeRelationshipEntryStatusRequest inValue = new FdkDictMaintChangeRelationshipEntryStatusRequest();
            inValue.dictionaryInfo = dictionaryInfo;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkDictMaintChangeRelationshipEntryStatusResponse retVal = ((FdkwsPort)(this)).FdkDictMaintChangeRelationshipEntryStatus(inValue);
            // The returned value object comes from the reply. The dictionaryInfo argument is not
            // modified here.
            return retVal.dictionaryRelationshipEntryProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDictMaintChangeRelationshipEntryStatusResponse> FdkwsPort.FdkDictMaintChangeRelationshipEntryStatusAsync(FdkDictMaintChangeRelationshipEntryStatusRequest request) {
            // Hands the status-change request to the channel's async operation and returns its
            // task unchanged. The full response becomes available only once the task completes.
            return base.Channel.FdkDictMaintChangeRelationshipEntryStatusAsync(request);
        }
    }
}
#pragma warning restore 1591
