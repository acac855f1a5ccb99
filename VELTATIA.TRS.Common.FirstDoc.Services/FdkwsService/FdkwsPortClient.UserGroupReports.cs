#pragma warning disable 1591

namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        /// <summary>
        /// Unlike the blocking overloads, this Task form unwraps nothing. It puts groupName,
        /// enabledGroupsOnly, docbase, credentials and params into a request, and the task yields
        /// the whole FdkSearchGroupsResponse, whose fields the caller reads after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkSearchGroupsResponse> FdkSearchGroupsAsync(string groupName, bool enabledGroupsOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Each call allocates its own request object, so two calls running at once on the same
            // client never write into a shared request.
            FdkSearchGroupsRequest inValue = new FdkSearchGroupsRequest();
            inValue.groupName = groupName;
            // The flag is copied as given. What true or false selects is decided by the service,
            // not by this client.
            inValue.enabledGroupsOnly = enabledGroupsOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            // The @ prefix is needed because params is a C# keyword. The array reference goes into
            // the request as is, so a null array stays null and its elements are not copied.
            inValue.@params = @params;
            // The cast to FdkwsPort is required because the message-level method is an explicit
            // interface member and can only be reached through the interface. Without the cast,
            // the call would bind to a public overload and would not compile, since no public
            // overload takes a request object.
            return ((FdkwsPort)(this)).FdkSearchGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Explicit interface members like this one hold the message-contract shape that WCF sends.
        /// The EditorBrowsable Advanced attribute hides them from IntelliSense, so callers normally
        /// see only the flattened overloads. This method also lets FdkwsPort be used directly as a
        /// channel type.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetUsersInGroupResponse FdkwsPort.FdkGetUsersInGroup(FdkGetUsersInGroupRequest request) {
            // base.Channel is created by ClientBase on first use and then reused by every call on
            // this client. If the channel has faulted, later calls through it throw instead of
            // sending, and a new client is then needed.
            return base.Channel.FdkGetUsersInGroup(request);
        }
        
        /// <summary>
        /// The blocking overloads build the request, send it through the explicit interface member,
        /// and return only one field of the response. Faults and communication errors from the
        /// channel propagate to the caller unchanged. If the channel yields a null response,
        /// reading the field throws a NullReferenceException.
        /// </summary>
        public FdkServiceQueryResults FdkGetUsersInGroup(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The blocking and Task overloads fill this request from the same four arguments in
            // the same way, so a change to the request layout must be made in both methods.
            FdkGetUsersInGroupRequest inValue = new FdkGetUsersInGroupRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The calling thread waits here until the channel returns or throws. If it throws,
            // retVal is never assigned and the exception leaves the method unchanged.
            FdkGetUsersInGroupResponse retVal = ((FdkwsPort)(this)).FdkGetUsersInGroup(inValue);
            // Only the results field reaches the caller; any other members of the response wrapper
            // are dropped here.
            return retVal.results;
        }
        
        /// <summary>
        /// This explicit async member returns the channel's task as is, with no continuation added,
        /// so the completion, the result and any fault all come straight from the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetUsersInGroupResponse> FdkwsPort.FdkGetUsersInGroupAsync(FdkGetUsersInGroupRequest request) {
            // The task is passed through rather than awaited, so this layer captures no
            // synchronization context and schedules no continuation.
            return base.Channel.FdkGetUsersInGroupAsync(request);
        }
        
        /// <summary>
        /// This returns the full response wrapper, unlike the blocking overload, which returns only
        /// its results.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetUsersInGroupResponse> FdkGetUsersInGroupAsync(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The four arguments map one to one onto request fields. A null string or a null
            // params array is stored as null and never replaced by a default.
            FdkGetUsersInGroupRequest inValue = new FdkGetUsersInGroupRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The method is not marked async, so it returns the channel's task directly, with no
            // state machine and no extra exception wrapping.
            return ((FdkwsPort)(this)).FdkGetUsersInGroupAsync(inValue);
        }
        
        /// <summary>
        /// The explicit FdkGetAllGroups member has no logic of its own, so any change to how the
        /// request travels belongs to the channel and its binding, not here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetAllGroupsResponse FdkwsPort.FdkGetAllGroups(FdkGetAllGroupsRequest request) {
            return base.Channel.FdkGetAllGroups(request);
        }
        
        /// <summary>
        /// enabledGroupsOnly is a plain bool sent as given, so false is always transmitted
        /// explicitly and never left out.
        /// </summary>
        public FdkServiceQueryResults FdkGetAllGroups(bool enabledGroupsOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Listing all groups carries no name filter. Besides docbase, credentials and params,
            // enabledGroupsOnly is the only thing that narrows the request.
            FdkGetAllGroupsRequest inValue = new FdkGetAllGroupsRequest();
            inValue.enabledGroupsOnly = enabledGroupsOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The request goes through the explicit member so that the same channel path serves
            // both this overload and any caller that uses FdkwsPort directly.
            FdkGetAllGroupsResponse retVal = ((FdkwsPort)(this)).FdkGetAllGroups(inValue);
            // results is returned exactly as deserialized. This code applies no null check and no
            // empty-list default.
            return retVal.results;
        }
        
        /// <summary>
        /// Like the other explicit async members, this one takes no CancellationToken and adds no
        /// timeout of its own.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetAllGroupsResponse> FdkwsPort.FdkGetAllGroupsAsync(FdkGetAllGroupsRequest request) {
            return base.Channel.FdkGetAllGroupsAsync(request);
        }
        
        /// <summary>
        /// This sends the same four values as the blocking overload but yields
        /// FdkGetAllGroupsResponse, so await it and read results to get what the blocking call
        /// returns.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetAllGroupsResponse> FdkGetAllGroupsAsync(bool enabledGroupsOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAllGroupsRequest inValue = new FdkGetAllGroupsRequest();
            inValue.enabledGroupsOnly = enabledGroupsOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The unawaited task is handed back, so the caller decides when to observe completion
            // or failure.
            return ((FdkwsPort)(this)).FdkGetAllGroupsAsync(inValue);
        }
        
        /// <summary>
        /// FdkSearchACLs calls this explicit member. Its signature must stay identical to the one
        /// in FdkwsPort, or the cast in the public overload will not compile.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkSearchACLsResponse FdkwsPort.FdkSearchACLs(FdkSearchACLsRequest request) {
            return base.Channel.FdkSearchACLs(request);
        }
        
        /// <summary>
        /// The aclName is forwarded unchanged. Any matching or wildcard rules belong to the
        /// service, not to this client.
        /// </summary>
        public FdkServiceQueryResults FdkSearchACLs(string aclName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // An empty aclName is stored as empty and a null one as null. Neither is turned into a
            // wildcard or rejected on this side.
            FdkSearchACLsRequest inValue = new FdkSearchACLsRequest();
            inValue.aclName = aclName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // This is a blocking round trip: the thread waits for the ACL query to finish or fail.
            FdkSearchACLsResponse retVal = ((FdkwsPort)(this)).FdkSearchACLs(inValue);
            // Only results is returned, typed FdkServiceQueryResults, the same type that the group
            // and folder listing overloads return.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkSearchACLsResponse> FdkwsPort.FdkSearchACLsAsync(FdkSearchACLsRequest request) {
            // The channel's task for the ACL query is returned untouched.
            return base.Channel.FdkSearchACLsAsync(request);
        }
        
        /// <summary>
        /// This async ACL search returns the response wrapper, so await it and read results to
        /// match the blocking overload.
        /// </summary>
        public System.Threading.Tasks.Task<FdkSearchACLsResponse> FdkSearchACLsAsync(string aclName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSearchACLsRequest inValue = new FdkSearchACLsRequest();
            inValue.aclName = aclName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkSearchACLsAsync(inValue);
        }
        
        /// <summary>
        /// This explicit member for the sub-folder listing forwards the request to the shared
        /// channel without inspecting it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetSubFoldersResponse FdkwsPort.FdkGetSubFolders(FdkGetSubFoldersRequest request) {
            return base.Channel.FdkGetSubFolders(request);
        }
        
        /// <summary>
        /// parentFolderPath is sent as an unvalidated string, so the path format is whatever the
        /// service accepts.
        /// </summary>
        public FdkServiceQueryResults FdkGetSubFolders(string parentFolderPath, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // A null or empty parentFolderPath is stored unchanged. This side does no trimming,
            // separator handling or normalization of the path.
            FdkGetSubFoldersRequest inValue = new FdkGetSubFoldersRequest();
            inValue.parentFolderPath = parentFolderPath;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocking call: the thread waits until the listing for parentFolderPath comes back or
            // the channel throws.
            FdkGetSubFoldersResponse retVal = ((FdkwsPort)(this)).FdkGetSubFolders(inValue);
            // results is returned without a null check, so a response with no results yields null
            // to the caller.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetSubFoldersResponse> FdkwsPort.FdkGetSubFoldersAsync(FdkGetSubFoldersRequest request) {
            return base.Channel.FdkGetSubFoldersAsync(request);
        }
        
        /// <summary>
        /// This async form of the sub-folder listing fills the same four fields and yields
        /// FdkGetSubFoldersResponse.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetSubFoldersResponse> FdkGetSubFoldersAsync(string parentFolderPath, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetSubFoldersRequest inValue = new FdkGetSubFoldersRequest();
            inValue.parentFolderPath = parentFolderPath;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetSubFoldersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetSubObjectsResponse FdkwsPort.FdkGetSubObjects(FdkGetSubObjectsRequest request) {
            // The request, including scope and foldersOnly, is passed to the channel exactly as
            // the public overload built it.
            return base.Channel.FdkGetSubObjects(request);
        }
        
        /// <summary>
        /// scope is a free string with no client-side check. foldersOnly and scope are sent
        /// together in the same request.
        /// </summary>
        public FdkServiceQueryResults FdkGetSubObjects(string parentFolderPath, string scope, bool foldersOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Three inputs choose what is listed (parentFolderPath, scope and foldersOnly),
            // followed by the docbase, credentials and params that every call here carries.
            FdkGetSubObjectsRequest inValue = new FdkGetSubObjectsRequest();
            inValue.parentFolderPath = parentFolderPath;
            inValue.scope = scope;
            // foldersOnly is a bool, so false is placed in the request just like true. This
            // overload has no way to leave the flag unset.
            inValue.foldersOnly = foldersOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The thread blocks until the sub-object listing returns or the channel throws.
            FdkGetSubObjectsResponse retVal = ((FdkwsPort)(this)).FdkGetSubObjects(inValue);
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetSubObjectsResponse> FdkwsPort.FdkGetSubObjectsAsync(FdkGetSubObjectsRequest request) {
            return base.Channel.FdkGetSubObjectsAsync(request);
        }
        
        /// <summary>
        /// The async sub-object call sets the same six fields in the same order as the blocking
        /// form, and its task yields the full FdkGetSubObjectsResponse.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetSubObjectsResponse> FdkGetSubObjectsAsync(string parentFolderPath, string scope, bool foldersOnly, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetSubObjectsRequest inValue = new FdkGetSubObjectsRequest();
            inValue.parentFolderPath = parentFolderPath;
            inValue.scope = scope;
            inValue.foldersOnly = foldersOnly;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The task is returned without awaiting; read results from its value.
            return ((FdkwsPort)(this)).FdkGetSubObjectsAsync(inValue);
        }
        
        /// <summary>
        /// This explicit member for the folder test is what FdkGetIsFolder calls through the cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetIsFolderResponse FdkwsPort.FdkGetIsFolder(FdkGetIsFolderRequest request) {
            return base.Channel.FdkGetIsFolder(request);
        }
        
        /// <summary>
        /// The bool comes from the response's result field. A false value may mean either "not a
        /// folder" or whatever the service returns for a missing path, because this code cannot
        /// tell the two apart.
        /// </summary>
        public bool FdkGetIsFolder(string folderPath, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // folderPath is the only input that identifies the object. Like every other string
            // here, it is sent without any check.
            FdkGetIsFolderRequest inValue = new FdkGetIsFolderRequest();
            inValue.folderPath = folderPath;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The thread waits for the response; an exception from the channel leaves before
            // result is read.
            FdkGetIsFolderResponse retVal = ((FdkwsPort)(this)).FdkGetIsFolder(inValue);
            // retVal.result is a value type, so a missing element in the reply becomes false once
            // deserialized, not an error.
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetIsFolderResponse> FdkwsPort.FdkGetIsFolderAsync(FdkGetIsFolderRequest request) {
            return base.Channel.FdkGetIsFolderAsync(request);
        }
        
        /// <summary>
        /// The async folder test yields FdkGetIsFolderResponse. Its result field holds the bool
        /// that the blocking overload returns.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetIsFolderResponse> FdkGetIsFolderAsync(string folderPath, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetIsFolderRequest inValue = new FdkGetIsFolderRequest();
            inValue.folderPath = folderPath;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetIsFolderAsync(inValue);
        }
        
        /// <summary>
        /// This explicit member for the group test forwards to the shared channel like the others.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetIsGroupResponse FdkwsPort.FdkGetIsGroup(FdkGetIsGroupRequest request) {
            return base.Channel.FdkGetIsGroup(request);
        }
        
        /// <summary>
        /// This has the same unwrapping as FdkGetIsFolder: the caller receives only retVal.result.
        /// </summary>
        public bool FdkGetIsGroup(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // groupName is the only value that identifies the object being tested, alongside the
            // usual docbase, credentials and params.
            FdkGetIsGroupRequest inValue = new FdkGetIsGroupRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // This blocks the calling thread until the group test returns or the channel throws.
            FdkGetIsGroupResponse retVal = ((FdkwsPort)(this)).FdkGetIsGroup(inValue);
            // The result is returned as given; this layer does no null or existence handling.
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetIsGroupResponse> FdkwsPort.FdkGetIsGroupAsync(FdkGetIsGroupRequest request) {
            return base.Channel.FdkGetIsGroupAsync(request);
        }
        
        /// <summary>
        /// The async group test returns the whole FdkGetIsGroupResponse, so await it and read
        /// result for the bool.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetIsGroupResponse> FdkGetIsGroupAsync(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetIsGroupRequest inValue = new FdkGetIsGroupRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetIsGroupAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for the single-user report. It returns the whole response,
        /// from which the public overload takes reportReturn.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunSingleUserReportResponse FdkwsPort.FdkRunSingleUserReport(FdkRunSingleUserReportRequest request) {
            return base.Channel.FdkRunSingleUserReport(request);
        }
        
        /// <summary>
        /// Report overloads return the reportReturn field as an FdkReportFileResult. The async
        /// forms return the wrapper, so callers must read reportReturn themselves.
        /// </summary>
        public FdkReportFileResult FdkRunSingleUserReport(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The single-user report is selected by userName alone. A null or empty name is
            // forwarded as is.
            FdkRunSingleUserReportRequest inValue = new FdkRunSingleUserReportRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocking call: the thread waits until the service has built the report and the reply
            // has arrived.
            FdkRunSingleUserReportResponse retVal = ((FdkwsPort)(this)).FdkRunSingleUserReport(inValue);
            // reportReturn, typed FdkReportFileResult, is returned without a null check.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunSingleUserReportResponse> FdkwsPort.FdkRunSingleUserReportAsync(FdkRunSingleUserReportRequest request) {
            return base.Channel.FdkRunSingleUserReportAsync(request);
        }
        
        /// <summary>
        /// The async single-user report yields FdkRunSingleUserReportResponse, and reportReturn is
        /// read from that.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunSingleUserReportResponse> FdkRunSingleUserReportAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunSingleUserReportRequest inValue = new FdkRunSingleUserReportRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunSingleUserReportAsync(inValue);
        }
        
        /// <summary>
        /// This explicit member for the user audit trail sends all seven request fields to the
        /// channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunUserAuditTrailReportResponse FdkwsPort.FdkRunUserAuditTrailReport(FdkRunUserAuditTrailReportRequest request) {
            return base.Channel.FdkRunUserAuditTrailReport(request);
        }
        
        /// <summary>
        /// startDate and endDate are strings passed through without parsing. The date format and
        /// whether the range is inclusive are decided by the service. An empty or null value is
        /// sent as given.
        /// </summary>
        public FdkReportFileResult FdkRunUserAuditTrailReport(string userName, string objectId, string startDate, string endDate, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The audit-trail request has four filters: userName, objectId, startDate and endDate.
            // Any of them may be null or empty here, because nothing checks them.
            FdkRunUserAuditTrailReportRequest inValue = new FdkRunUserAuditTrailReportRequest();
            inValue.userName = userName;
            inValue.objectId = objectId;
            // The client does not check that the start date comes before the end date.
            inValue.startDate = startDate;
            // endDate is copied as a string, just like startDate. No parsing means no format is
            // imposed here and none is enforced.
            inValue.endDate = endDate;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The thread blocks for the whole round trip, which includes building the report on
            // the service.
            FdkRunUserAuditTrailReportResponse retVal = ((FdkwsPort)(this)).FdkRunUserAuditTrailReport(inValue);
            // Only reportReturn reaches the caller.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunUserAuditTrailReportResponse> FdkwsPort.FdkRunUserAuditTrailReportAsync(FdkRunUserAuditTrailReportRequest request) {
            return base.Channel.FdkRunUserAuditTrailReportAsync(request);
        }
        
        /// <summary>
        /// Async audit-trail calls send the same fields as the blocking overload; only the return
        /// shape differs.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunUserAuditTrailReportResponse> FdkRunUserAuditTrailReportAsync(string userName, string objectId, string startDate, string endDate, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The request is filled field for field like the blocking overload, so the two stay
            // interchangeable apart from what they return.
            FdkRunUserAuditTrailReportRequest inValue = new FdkRunUserAuditTrailReportRequest();
            inValue.userName = userName;
            inValue.objectId = objectId;
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunUserAuditTrailReportAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for the all-users report, with the same pass-through
        /// behavior as the other explicit members.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunAllUsersReportResponse FdkwsPort.FdkRunAllUsersReport(FdkRunAllUsersReportRequest request) {
            return base.Channel.FdkRunAllUsersReport(request);
        }
        
        /// <summary>
        /// This overload has no name or date argument. The all-users report is scoped only by
        /// docbase, credentials and params.
        /// </summary>
        public FdkReportFileResult FdkRunAllUsersReport(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunAllUsersReportRequest inValue = new FdkRunAllUsersReportRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The blocking call waits for the service to finish the report before returning.
            FdkRunAllUsersReportResponse retVal = ((FdkwsPort)(this)).FdkRunAllUsersReport(inValue);
            // reportReturn is returned as deserialized.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunAllUsersReportResponse> FdkwsPort.FdkRunAllUsersReportAsync(FdkRunAllUsersReportRequest request) {
            return base.Channel.FdkRunAllUsersReportAsync(request);
        }
        
        /// <summary>
        /// The async all-users report sets the same three fields and yields the full
        /// FdkRunAllUsersReportResponse.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunAllUsersReportResponse> FdkRunAllUsersReportAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunAllUsersReportRequest inValue = new FdkRunAllUsersReportRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunAllUsersReportAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for the single-group report.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunSingleGroupReportResponse FdkwsPort.FdkRunSingleGroupReport(FdkRunSingleGroupReportRequest request) {
            return base.Channel.FdkRunSingleGroupReport(request);
        }
        
        /// <summary>
        /// The single-group report is selected by groupName alone, which is forwarded without any
        /// check.
        /// </summary>
        public FdkReportFileResult FdkRunSingleGroupReport(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunSingleGroupReportRequest inValue = new FdkRunSingleGroupReportRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The thread waits here for the report round trip.
            FdkRunSingleGroupReportResponse retVal = ((FdkwsPort)(this)).FdkRunSingleGroupReport(inValue);
            // Only reportReturn is returned; the rest of the response is dropped.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunSingleGroupReportResponse> FdkwsPort.FdkRunSingleGroupReportAsync(FdkRunSingleGroupReportRequest request) {
            return base.Channel.FdkRunSingleGroupReportAsync(request);
        }
        
        /// <summary>
        /// The async single-group report returns the wrapper, so await it and read reportReturn.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunSingleGroupReportResponse> FdkRunSingleGroupReportAsync(string groupName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunSingleGroupReportRequest inValue = new FdkRunSingleGroupReportRequest();
            inValue.groupName = groupName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunSingleGroupReportAsync(inValue);
        }
        
        /// <summary>
        /// This explicit member for the group audit trail forwards the request unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunGroupAuditTrailReportResponse FdkwsPort.FdkRunGroupAuditTrailReport(FdkRunGroupAuditTrailReportRequest request) {
            return base.Channel.FdkRunGroupAuditTrailReport(request);
        }
        
        /// <summary>
        /// The group audit trail mirrors the user audit trail, with groupName in place of userName
        /// and the same unparsed date strings.
        /// </summary>
        public FdkReportFileResult FdkRunGroupAuditTrailReport(string groupName, string objectId, string startDate, string endDate, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The request holds the same four filters as the user audit trail, with groupName in
            // place of userName. None of them is checked.
            FdkRunGroupAuditTrailReportRequest inValue = new FdkRunGroupAuditTrailReportRequest();
            inValue.groupName = groupName;
            inValue.objectId = objectId;
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocking call: the thread waits until the group audit report comes back or the
            // channel throws.
            FdkRunGroupAuditTrailReportResponse retVal = ((FdkwsPort)(this)).FdkRunGroupAuditTrailReport(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunGroupAuditTrailReportResponse> FdkwsPort.FdkRunGroupAuditTrailReportAsync(FdkRunGroupAuditTrailReportRequest request) {
            return base.Channel.FdkRunGroupAuditTrailReportAsync(request);
        }
        
        /// <summary>
        /// The async group audit trail builds the same request and yields
        /// FdkRunGroupAuditTrailReportResponse.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunGroupAuditTrailReportResponse> FdkRunGroupAuditTrailReportAsync(string groupName, string objectId, string startDate, string endDate, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunGroupAuditTrailReportRequest inValue = new FdkRunGroupAuditTrailReportRequest();
            inValue.groupName = groupName;
            inValue.objectId = objectId;
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunGroupAuditTrailReportAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for the all-main-groups report.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunAllMainGroupsReportResponse FdkwsPort.FdkRunAllMainGroupsReport(FdkRunAllMainGroupsReportRequest request) {
            return base.Channel.FdkRunAllMainGroupsReport(request);
        }
        
        /// <summary>
        /// This takes the same three inputs as the all-users report. Only the request type tells
        /// the service which report to build.
        /// </summary>
        public FdkReportFileResult FdkRunAllMainGroupsReport(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunAllMainGroupsReportRequest inValue = new FdkRunAllMainGroupsReportRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkRunAllMainGroupsReportResponse retVal = ((FdkwsPort)(this)).FdkRunAllMainGroupsReport(inValue);
            // reportReturn is returned without a null check.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunAllMainGroupsReportResponse> FdkwsPort.FdkRunAllMainGroupsReportAsync(FdkRunAllMainGroupsReportRequest request) {
            return base.Channel.FdkRunAllMainGroupsReportAsync(request);
        }
        
        /// <summary>
        /// The async all-main-groups report returns the full response wrapper.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunAllMainGroupsReportResponse> FdkRunAllMainGroupsReportAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunAllMainGroupsReportRequest inValue = new FdkRunAllMainGroupsReportRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunAllMainGroupsReportAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for the all-sub-groups report.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunAllSubGroupsReportResponse FdkwsPort.FdkRunAllSubGroupsReport(FdkRunAllSubGroupsReportRequest request) {
            return base.Channel.FdkRunAllSubGroupsReport(request);
        }
        
        /// <summary>
        /// This has the same shape as the all-main-groups overload. The two differ only in the
        /// request and response types that travel over the channel.
        /// </summary>
        public FdkReportFileResult FdkRunAllSubGroupsReport(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunAllSubGroupsReportRequest inValue = new FdkRunAllSubGroupsReportRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkRunAllSubGroupsReportResponse retVal = ((FdkwsPort)(this)).FdkRunAllSubGroupsReport(inValue);
            // Only reportReturn is handed back.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunAllSubGroupsReportResponse> FdkwsPort.FdkRunAllSubGroupsReportAsync(FdkRunAllSubGroupsReportRequest request) {
            return base.Channel.FdkRunAllSubGroupsReportAsync(request);
        }
        
        /// <summary>
        /// The async all-sub-groups report yields FdkRunAllSubGroupsReportResponse.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunAllSubGroupsReportResponse> FdkRunAllSubGroupsReportAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunAllSubGroupsReportRequest inValue = new FdkRunAllSubGroupsReportRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunAllSubGroupsReportAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for the failed-logon report.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRunFailedLogonReportResponse FdkwsPort.FdkRunFailedLogonReport(FdkRunFailedLogonReportRequest request) {
            return base.Channel.FdkRunFailedLogonReport(request);
        }
        
        /// <summary>
        /// The failed-logon report is filtered only by the two date strings, which are forwarded
        /// without validation.
        /// </summary>
        public FdkReportFileResult FdkRunFailedLogonReport(string startDate, string endDate, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The failed-logon request has no user or group field. startDate and endDate are the
            // only filters, both copied unchanged.
            FdkRunFailedLogonReportRequest inValue = new FdkRunFailedLogonReportRequest();
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The thread blocks until the report arrives or the channel throws.
            FdkRunFailedLogonReportResponse retVal = ((FdkwsPort)(this)).FdkRunFailedLogonReport(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRunFailedLogonReportResponse> FdkwsPort.FdkRunFailedLogonReportAsync(FdkRunFailedLogonReportRequest request) {
            return base.Channel.FdkRunFailedLogonReportAsync(request);
        }
        
        /// <summary>
        /// The async failed-logon report fills the same five fields and returns the response
        /// wrapper.
        /// </summary>
        public System.Threading.Tasks.Task<FdkRunFailedLogonReportResponse> FdkRunFailedLogonReportAsync(string startDate, string endDate, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRunFailedLogonReportRequest inValue = new FdkRunFailedLogonReportRequest();
            inValue.startDate = startDate;
            inValue.endDate = endDate;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRunFailedLogonReportAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for listing the groups owned by a user.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetGroupsOwnedByUserResponse FdkwsPort.FdkGetGroupsOwnedByUser(FdkGetGroupsOwnedByUserRequest request) {
            return base.Channel.FdkGetGroupsOwnedByUser(request);
        }
        
        /// <summary>
        /// The owning userName is sent as given; an unknown name is handled by the service, not
        /// here.
        /// </summary>
        public FdkServiceQueryResults FdkGetGroupsOwnedByUser(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // userName identifies the owner. It is stored exactly as passed, including null.
            FdkGetGroupsOwnedByUserRequest inValue = new FdkGetGroupsOwnedByUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The thread waits here for the query to return.
            FdkGetGroupsOwnedByUserResponse retVal = ((FdkwsPort)(this)).FdkGetGroupsOwnedByUser(inValue);
            // results is returned as deserialized, with no null check.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetGroupsOwnedByUserResponse> FdkwsPort.FdkGetGroupsOwnedByUserAsync(FdkGetGroupsOwnedByUserRequest request) {
            return base.Channel.FdkGetGroupsOwnedByUserAsync(request);
        }
        
        /// <summary>
        /// The async form yields FdkGetGroupsOwnedByUserResponse; read results from it after
        /// awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetGroupsOwnedByUserResponse> FdkGetGroupsOwnedByUserAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetGroupsOwnedByUserRequest inValue = new FdkGetGroupsOwnedByUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetGroupsOwnedByUserAsync(inValue);
        }
        
        /// <summary>
        /// Unlike the query and report members, this explicit member carries a request that changes
        /// state on the service.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeUserStateResponse FdkwsPort.FdkChangeUserState(FdkChangeUserStateRequest request) {
            return base.Channel.FdkChangeUserState(request);
        }
        
        /// <summary>
        /// doEnable selects the direction: true enables and false disables. The method returns
        /// updatedProperties, the value object from the response. Calling it twice with the same
        /// flag sends two identical requests, because nothing here checks the current state.
        /// </summary>
        public FdkServiceValueObject FdkChangeUserState(string userName, bool doEnable, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // userName names the account to change. It goes into the request without any check
            // that it exists.
            FdkChangeUserStateRequest inValue = new FdkChangeUserStateRequest();
            inValue.userName = userName;
            // doEnable is copied straight from the argument, so both true and false are placed in
            // the request.
            inValue.doEnable = doEnable;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // This blocks until the service replies or the channel throws. Nothing is retried, so
            // a failed call leaves the outcome to the caller.
            FdkChangeUserStateResponse retVal = ((FdkwsPort)(this)).FdkChangeUserState(inValue);
            // Only updatedProperties is returned; the caller never sees the rest of the response.
            return retVal.updatedProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeUserStateResponse> FdkwsPort.FdkChangeUserStateAsync(FdkChangeUserStateRequest request) {
            return base.Channel.FdkChangeUserStateAsync(request);
        }
        
        /// <summary>
        /// The async form returns the whole FdkChangeUserStateResponse, so callers read
        /// updatedProperties from its value.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeUserStateResponse> FdkChangeUserStateAsync(string userName, bool doEnable, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The async user-state change sets the same five fields in the same order as the
            // blocking overload.
            FdkChangeUserStateRequest inValue = new FdkChangeUserStateRequest();
            inValue.userName = userName;
            inValue.doEnable = doEnable;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeUserStateAsync(inValue);
        }
        
        /// <summary>
        /// This is the explicit member for changing a group's state. It forwards the request to the
        /// channel like the user-state member does.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeGroupStateResponse FdkwsPort.FdkChangeGroupState(FdkChangeGroupStateRequest request) {
            return base.Channel.FdkChangeGroupState(request);
        }
        
        /// <summary>
        /// This has the same contract as FdkChangeUserState, applied to a group: doEnable true
        /// enables, false disables, and the updated properties come back.
        /// </summary>
        public FdkServiceValueObject FdkChangeGroupState(string groupName, bool doEnable, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // groupName is the group to change. It is stored unchecked, just like userName in the
            // user-state call.
            FdkChangeGroupStateRequest inValue = new FdkChangeGroupStateRequest();
            inValue.groupName = groupName;
            inValue.doEnable = doEnable;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // This blocks until the group-state change is answered or the channel throws.
            FdkChangeGroupStateResponse retVal = ((FdkwsPort)(this)).FdkChangeGroupState(inValue);
            // Only updatedProperties is returned; any other members of the response are dropped.
            return retVal.updatedProperties;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeGroupStateResponse> FdkwsPort.FdkChangeGroupStateAsync(FdkChangeGroupStateRequest request) {
            return base.Channel.FdkChangeGroupStateAsync(request);
        }
        
        /// <summary>
        /// The task's value is the full response wrapper, not the FdkServiceValueObject itself.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeGroupStateResponse> FdkChangeGroupStateAsync(string groupName, bool doEnable, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The request is filled exactly as in the blocking group-state overload, so both send
            // the same change.
            FdkChangeGroupStateRequest inValue = new FdkChangeGroupStateRequest();
            inValue.groupName = groupName;
            inValue.doEnable = doEnable;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeGroupStateAsync(inValue);
        }
    }
}
