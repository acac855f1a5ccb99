/*
 * Exposes the workflow control, user and group browsing, and report operations of the FdkwsPort
 * service contract as methods on this WCF client. Each operation has four members: an explicit
 * interface member that hands a request object to base.Channel, a public overload that builds that
 * request from loose arguments, and a Task-returning pair of each. Control always runs from the
 * public overload, through a cast to FdkwsPort, into the explicit member and then into the
 * channel. The channel is therefore the single point that talks to the service. The synchronous
 * overloads return one field of the reply, or nothing for the workflow control calls. The async
 * overloads return the whole response object.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    using System.ServiceModel;
    
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// Packs the loose arguments into the request message and unwraps only results from the
        /// reply. The arrays and credentials object are assigned by reference, so changing them
        /// before the call is sent changes what is sent.
        /// </summary>
        public FdkServiceQueryResults FdkGetAllWorkflowsForDocument(string documentId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // A new request object is built on every call, so no field set by an earlier call can
            // carry over into this one.
            FdkGetAllWorkflowsForDocumentRequest inValue = new FdkGetAllWorkflowsForDocumentRequest();
            inValue.documentId = documentId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            // The @ prefix is needed because params is a C# keyword; the request field keeps the
            // same escaped name, so both sides of the assignment read alike.
            inValue.@params = @params;
            // The cast to FdkwsPort is needed to reach the explicitly implemented interface member
            // that takes the request object; a plain this call would pick this four-argument
            // overload again and recurse without end.
            FdkGetAllWorkflowsForDocumentResponse retVal = ((FdkwsPort)(this)).FdkGetAllWorkflowsForDocument(inValue);
            // Only the results member of the reply reaches the caller, so anything else the
            // response object holds is not visible through this overload.
            return retVal.results;
        }
        
        /// <summary>
        /// EditorBrowsable Advanced hides these request-object members from IntelliSense by
        /// default; they stay callable through an FdkwsPort reference.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetAllWorkflowsForDocumentResponse> FdkwsPort.FdkGetAllWorkflowsForDocumentAsync(FdkGetAllWorkflowsForDocumentRequest request) {
            // Hands the request straight to the channel. Communication and fault errors from the
            // channel surface here and are not caught.
            return base.Channel.FdkGetAllWorkflowsForDocumentAsync(request);
        }
        
        /// <summary>
        /// Builds the same request as the synchronous overload but does not await anything. The
        /// task returned is the one produced by the channel, passed back unchanged through the
        /// explicit member, so nothing is captured or rescheduled inside this client.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetAllWorkflowsForDocumentResponse> FdkGetAllWorkflowsForDocumentAsync(string documentId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The same fields are filled as in the synchronous overload, so for identical
            // arguments both forms hand the channel identical request contents.
            FdkGetAllWorkflowsForDocumentRequest inValue = new FdkGetAllWorkflowsForDocumentRequest();
            inValue.documentId = documentId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Unlike the synchronous overload, this returns the whole response wrapper, so callers
            // read results themselves once the task completes.
            return ((FdkwsPort)(this)).FdkGetAllWorkflowsForDocumentAsync(inValue);
        }
        
        /// <summary>
        /// The same pass-through pattern as the other explicit members: the request object goes to
        /// the channel unchanged, and the full response comes back to the public overload that
        /// built it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetDocumentsInWorkflowResponse FdkwsPort.FdkGetDocumentsInWorkflow(FdkGetDocumentsInWorkflowRequest request) {
            // ClientBase creates the underlying channel the first time Channel is read. If the
            // client has already been closed or has faulted, the failure is raised from this line
            // to the caller.
            return base.Channel.FdkGetDocumentsInWorkflow(request);
        }
        
        /// <summary>
        /// Returns an FdkServiceValueObject, not the FdkServiceQueryResults of the
        /// workflows-for-document call, even though both read a field named results from their
        /// replies.
        /// </summary>
        public FdkServiceValueObject FdkGetDocumentsInWorkflow(string workflowId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetDocumentsInWorkflowRequest inValue = new FdkGetDocumentsInWorkflowRequest();
            // The workflow identifier goes into workflowId. Because the document and workflow
            // identifiers are both plain strings, passing one where the other is expected is not
            // caught here.
            inValue.workflowId = workflowId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetDocumentsInWorkflowResponse retVal = ((FdkwsPort)(this)).FdkGetDocumentsInWorkflow(inValue);
            return retVal.results;
        }
        
        /// <summary>
        /// Like every explicit async member here, it returns the channel's task directly, so
        /// awaiting it is where any communication failure is observed.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetDocumentsInWorkflowResponse> FdkwsPort.FdkGetDocumentsInWorkflowAsync(FdkGetDocumentsInWorkflowRequest request) {
            return base.Channel.FdkGetDocumentsInWorkflowAsync(request);
        }
        
        /// <summary>
        /// Returns the response object rather than its results field, so callers read results
        /// themselves after the task completes, as with the other async overloads.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetDocumentsInWorkflowResponse> FdkGetDocumentsInWorkflowAsync(string workflowId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetDocumentsInWorkflowRequest inValue = new FdkGetDocumentsInWorkflowRequest();
            inValue.workflowId = workflowId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetDocumentsInWorkflowAsync(inValue);
        }
        
        /// <summary>
        /// Explicit member for aborting a workflow. It is reached only through the public
        /// FdkAbortWorkflow overloads or an FdkwsPort reference.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkAbortWorkflowResponse FdkwsPort.FdkAbortWorkflow(FdkAbortWorkflowRequest request) {
            return base.Channel.FdkAbortWorkflow(request);
        }
        
        /// <summary>
        /// Aborts the selected workflow. All arguments are passed unchecked, so null or empty
        /// values reach the service as they are.
        /// </summary>
        public void FdkAbortWorkflow(string selectedWorkflowId, string currentTime, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The order of these assignments has no effect on the request that is sent. Each line
            // only sets one field of the request object before the object is handed on.
            FdkAbortWorkflowRequest inValue = new FdkAbortWorkflowRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            // currentTime goes over the wire as a string exactly as given; no format is applied or
            // checked here.
            inValue.currentTime = currentTime;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is kept in a local and never read; the operation returns nothing
            // useful, and success means only that no fault was thrown.
            FdkAbortWorkflowResponse retVal = ((FdkwsPort)(this)).FdkAbortWorkflow(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkAbortWorkflowResponse> FdkwsPort.FdkAbortWorkflowAsync(FdkAbortWorkflowRequest request) {
            // The abort task is returned unawaited, so a fault from the service shows up only when
            // the caller awaits or inspects the task.
            return base.Channel.FdkAbortWorkflowAsync(request);
        }
        
        /// <summary>
        /// The async abort returns the response object even though the synchronous form drops it.
        /// Awaiting the task is the only way to learn whether the abort faulted.
        /// </summary>
        public System.Threading.Tasks.Task<FdkAbortWorkflowResponse> FdkAbortWorkflowAsync(string selectedWorkflowId, string currentTime, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkAbortWorkflowRequest inValue = new FdkAbortWorkflowRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            // currentTime is copied into the request verbatim here as well, so both abort forms
            // send the same string for the same input.
            inValue.currentTime = currentTime;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkAbortWorkflowAsync(inValue);
        }
        
        /// <summary>
        /// Explicit member for halting a workflow. Like the others, it forwards the request to the
        /// channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkHaltWorkflowResponse FdkwsPort.FdkHaltWorkflow(FdkHaltWorkflowRequest request) {
            return base.Channel.FdkHaltWorkflow(request);
        }
        
        /// <summary>
        /// Halts the selected workflow. The response is discarded, as in the other void workflow
        /// operations.
        /// </summary>
        public void FdkHaltWorkflow(string selectedWorkflowId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Unlike FdkAbortWorkflow, this takes no currentTime. The request carries only the
            // workflow id, docbase, credentials and params.
            FdkHaltWorkflowRequest inValue = new FdkHaltWorkflowRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkHaltWorkflowResponse retVal = ((FdkwsPort)(this)).FdkHaltWorkflow(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkHaltWorkflowResponse> FdkwsPort.FdkHaltWorkflowAsync(FdkHaltWorkflowRequest request) {
            return base.Channel.FdkHaltWorkflowAsync(request);
        }
        
        /// <summary>
        /// Halt and resume take exactly the same arguments, in both their synchronous and async
        /// forms. Which of the two methods is called is the only thing that decides whether a
        /// workflow is halted or resumed.
        /// </summary>
        public System.Threading.Tasks.Task<FdkHaltWorkflowResponse> FdkHaltWorkflowAsync(string selectedWorkflowId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkHaltWorkflowRequest inValue = new FdkHaltWorkflowRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkHaltWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkResumeWorkflowResponse FdkwsPort.FdkResumeWorkflow(FdkResumeWorkflowRequest request) {
            return base.Channel.FdkResumeWorkflow(request);
        }
        
        /// <summary>
        /// Resumes the selected workflow. The response is discarded.
        /// </summary>
        public void FdkResumeWorkflow(string selectedWorkflowId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Fills the same fields as FdkHaltWorkflow. Only the request type differs, and with it
            // the operation the channel invokes.
            FdkResumeWorkflowRequest inValue = new FdkResumeWorkflowRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkResumeWorkflowResponse retVal = ((FdkwsPort)(this)).FdkResumeWorkflow(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkResumeWorkflowResponse> FdkwsPort.FdkResumeWorkflowAsync(FdkResumeWorkflowRequest request) {
            return base.Channel.FdkResumeWorkflowAsync(request);
        }
        
        /// <summary>
        /// Returns the response object for the resume, which is the only place a caller can observe
        /// completion or failure asynchronously.
        /// </summary>
        public System.Threading.Tasks.Task<FdkResumeWorkflowResponse> FdkResumeWorkflowAsync(string selectedWorkflowId, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkResumeWorkflowRequest inValue = new FdkResumeWorkflowRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkResumeWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkSetWorkflowSupervisorResponse FdkwsPort.FdkSetWorkflowSupervisor(FdkSetWorkflowSupervisorRequest request) {
            return base.Channel.FdkSetWorkflowSupervisor(request);
        }
        
        /// <summary>
        /// Assigns supervisorName as the supervisor of the selected workflow. The response is
        /// discarded.
        /// </summary>
        public void FdkSetWorkflowSupervisor(string selectedWorkflowId, string supervisorName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSetWorkflowSupervisorRequest inValue = new FdkSetWorkflowSupervisorRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            // supervisorName is sent as given. This client never checks whether it matches a user
            // returned by FdkGetUsers.
            inValue.supervisorName = supervisorName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkSetWorkflowSupervisorResponse retVal = ((FdkwsPort)(this)).FdkSetWorkflowSupervisor(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkSetWorkflowSupervisorResponse> FdkwsPort.FdkSetWorkflowSupervisorAsync(FdkSetWorkflowSupervisorRequest request) {
            return base.Channel.FdkSetWorkflowSupervisorAsync(request);
        }
        
        /// <summary>
        /// The async form takes the same five arguments in the same order, so switching between the
        /// synchronous and async calls needs no reordering.
        /// </summary>
        public System.Threading.Tasks.Task<FdkSetWorkflowSupervisorResponse> FdkSetWorkflowSupervisorAsync(string selectedWorkflowId, string supervisorName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSetWorkflowSupervisorRequest inValue = new FdkSetWorkflowSupervisorRequest();
            inValue.selectedWorkflowId = selectedWorkflowId;
            inValue.supervisorName = supervisorName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkSetWorkflowSupervisorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetUsersResponse FdkwsPort.FdkGetUsers(FdkGetUsersRequest request) {
            return base.Channel.FdkGetUsers(request);
        }
        
        /// <summary>
        /// Returns only the recipients array from the response. It can be null if the reply carries
        /// none, so callers should check before iterating.
        /// </summary>
        public FdkRecipient[] FdkGetUsers(string usersQuery, string userGroupBrowserClass, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetUsersRequest inValue = new FdkGetUsersRequest();
            inValue.usersQuery = usersQuery;
            // userGroupBrowserClass is a string the client passes through untouched. The same
            // parameter appears in every user and group browsing call in this class, so callers
            // usually supply one value to all of them.
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetUsersResponse retVal = ((FdkwsPort)(this)).FdkGetUsers(inValue);
            return retVal.recipients;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetUsersResponse> FdkwsPort.FdkGetUsersAsync(FdkGetUsersRequest request) {
            return base.Channel.FdkGetUsersAsync(request);
        }
        
        /// <summary>
        /// The async form hands back the whole FdkGetUsersResponse, so callers read its recipients
        /// member after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetUsersResponse> FdkGetUsersAsync(string usersQuery, string userGroupBrowserClass, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetUsersRequest inValue = new FdkGetUsersRequest();
            inValue.usersQuery = usersQuery;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetGroupChildrenResponse FdkwsPort.FdkGetGroupChildren(FdkGetGroupChildrenRequest request) {
            return base.Channel.FdkGetGroupChildren(request);
        }
        
        /// <summary>
        /// Lists the members of the given group. The group object is sent as it is, so it must
        /// carry whatever the service uses to identify it.
        /// </summary>
        public FdkRecipient[] FdkGetGroupChildren(FdkRecipient group, string userGroupBrowserClass, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetGroupChildrenRequest inValue = new FdkGetGroupChildrenRequest();
            // group has the same FdkRecipient type that FdkGetUsers and this method return. A
            // recipient taken from an earlier browse result can therefore be passed back here to
            // go down one level.
            inValue.group = group;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetGroupChildrenResponse retVal = ((FdkwsPort)(this)).FdkGetGroupChildren(inValue);
            return retVal.recipients;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetGroupChildrenResponse> FdkwsPort.FdkGetGroupChildrenAsync(FdkGetGroupChildrenRequest request) {
            return base.Channel.FdkGetGroupChildrenAsync(request);
        }
        
        /// <summary>
        /// Async counterpart of FdkGetGroupChildren. The caller reads recipients from the completed
        /// response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetGroupChildrenResponse> FdkGetGroupChildrenAsync(FdkRecipient group, string userGroupBrowserClass, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetGroupChildrenRequest inValue = new FdkGetGroupChildrenRequest();
            inValue.group = group;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetGroupChildrenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetFilteredUsersResponse FdkwsPort.FdkGetFilteredUsers(FdkGetFilteredUsersRequest request) {
            return base.Channel.FdkGetFilteredUsers(request);
        }
        
        /// <summary>
        /// currentPath is the chain of groups already browsed. It travels with the filter text and
        /// the case flag in one request.
        /// </summary>
        public FdkUserGroupFilteredQueryResults FdkGetFilteredUsers(string usersQuery, string filterText, FdkRecipient[] currentPath, string userGroupBrowserClass, bool isCaseSensitive, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetFilteredUsersRequest inValue = new FdkGetFilteredUsersRequest();
            inValue.usersQuery = usersQuery;
            inValue.filterText = filterText;
            // currentPath is an array of FdkRecipient, the same type the browse calls return, so a
            // path can be assembled from recipients returned earlier. The array is assigned by
            // reference, not copied.
            inValue.currentPath = currentPath;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            // isCaseSensitive is a value type, so unlike the string and array arguments it can
            // never be null.
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetFilteredUsersResponse retVal = ((FdkwsPort)(this)).FdkGetFilteredUsers(inValue);
            // The filtered calls return an FdkUserGroupFilteredQueryResults object instead of a
            // bare recipient array, so matches are read from inside that object.
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetFilteredUsersResponse> FdkwsPort.FdkGetFilteredUsersAsync(FdkGetFilteredUsersRequest request) {
            return base.Channel.FdkGetFilteredUsersAsync(request);
        }
        
        /// <summary>
        /// Async counterpart with the same eight arguments in the same order, returning the whole
        /// response object.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetFilteredUsersResponse> FdkGetFilteredUsersAsync(string usersQuery, string filterText, FdkRecipient[] currentPath, string userGroupBrowserClass, bool isCaseSensitive, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetFilteredUsersRequest inValue = new FdkGetFilteredUsersRequest();
            inValue.usersQuery = usersQuery;
            inValue.filterText = filterText;
            inValue.currentPath = currentPath;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetFilteredUsersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetFilteredGroupChildrenResponse FdkwsPort.FdkGetFilteredGroupChildren(FdkGetFilteredGroupChildrenRequest request) {
            return base.Channel.FdkGetFilteredGroupChildren(request);
        }
        
        /// <summary>
        /// Same filtering as FdkGetFilteredUsers, but scoped to the members of one group instead of
        /// a users query.
        /// </summary>
        public FdkUserGroupFilteredQueryResults FdkGetFilteredGroupChildren(FdkRecipient group, string filterText, string userGroupBrowserClass, bool isCaseSensitive, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetFilteredGroupChildrenRequest inValue = new FdkGetFilteredGroupChildrenRequest();
            // No currentPath is taken here; the group argument alone sets the scope that
            // filterText is applied within.
            inValue.group = group;
            inValue.filterText = filterText;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetFilteredGroupChildrenResponse retVal = ((FdkwsPort)(this)).FdkGetFilteredGroupChildren(inValue);
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetFilteredGroupChildrenResponse> FdkwsPort.FdkGetFilteredGroupChildrenAsync(FdkGetFilteredGroupChildrenRequest request) {
            return base.Channel.FdkGetFilteredGroupChildrenAsync(request);
        }
        
        /// <summary>
        /// Async form of the group-scoped filter. The caller reads results from the response object
        /// once the task completes.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetFilteredGroupChildrenResponse> FdkGetFilteredGroupChildrenAsync(FdkRecipient group, string filterText, string userGroupBrowserClass, bool isCaseSensitive, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetFilteredGroupChildrenRequest inValue = new FdkGetFilteredGroupChildrenRequest();
            inValue.group = group;
            inValue.filterText = filterText;
            inValue.userGroupBrowserClass = userGroupBrowserClass;
            inValue.isCaseSensitive = isCaseSensitive;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetFilteredGroupChildrenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetAuditTrailReportResponse FdkwsPort.FdkGetAuditTrailReport(FdkGetAuditTrailReportRequest request) {
            return base.Channel.FdkGetAuditTrailReport(request);
        }
        
        /// <summary>
        /// Returns the report inline as FdkReportFileResult. The Mtom twin below returns
        /// FdkReportFileResultMtom instead, so the two result types are not interchangeable.
        /// </summary>
        public FdkReportFileResult FdkGetAuditTrailReport(string[] objectIds, string strReportDateFormat, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAuditTrailReportRequest inValue = new FdkGetAuditTrailReportRequest();
            // objectIds is sent as a single array, so one call can name several objects. A null or
            // empty array is not rejected in this client.
            inValue.objectIds = objectIds;
            // strReportDateFormat is a string passed through untouched. The client neither parses
            // nor validates it.
            inValue.strReportDateFormat = strReportDateFormat;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetAuditTrailReportResponse retVal = ((FdkwsPort)(this)).FdkGetAuditTrailReport(inValue);
            // reportReturn is the reply field read by every report call in this class, whatever
            // its declared type.
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetAuditTrailReportResponse> FdkwsPort.FdkGetAuditTrailReportAsync(FdkGetAuditTrailReportRequest request) {
            return base.Channel.FdkGetAuditTrailReportAsync(request);
        }
        
        /// <summary>
        /// Async audit-trail call. Its task yields the response object, whose reportReturn holds
        /// the inline FdkReportFileResult.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetAuditTrailReportResponse> FdkGetAuditTrailReportAsync(string[] objectIds, string strReportDateFormat, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAuditTrailReportRequest inValue = new FdkGetAuditTrailReportRequest();
            inValue.objectIds = objectIds;
            inValue.strReportDateFormat = strReportDateFormat;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetAuditTrailReportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetAuditTrailReportMtomResponse FdkwsPort.FdkGetAuditTrailReportMtom(FdkGetAuditTrailReportMtomRequest request) {
            return base.Channel.FdkGetAuditTrailReportMtom(request);
        }
        
        /// <summary>
        /// MTOM variant of the audit-trail report. Its arguments are identical and only the result
        /// type differs.
        /// </summary>
        public FdkReportFileResultMtom FdkGetAuditTrailReportMtom(string[] objectIds, string strReportDateFormat, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAuditTrailReportMtomRequest inValue = new FdkGetAuditTrailReportMtomRequest();
            inValue.objectIds = objectIds;
            inValue.strReportDateFormat = strReportDateFormat;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Reads reportReturn just as the inline version does, but the value is typed as
            // FdkReportFileResultMtom.
            FdkGetAuditTrailReportMtomResponse retVal = ((FdkwsPort)(this)).FdkGetAuditTrailReportMtom(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetAuditTrailReportMtomResponse> FdkwsPort.FdkGetAuditTrailReportMtomAsync(FdkGetAuditTrailReportMtomRequest request) {
            return base.Channel.FdkGetAuditTrailReportMtomAsync(request);
        }
        
        /// <summary>
        /// The async MTOM audit call takes the same arguments as the inline async call. Only the
        /// types it returns differ.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetAuditTrailReportMtomResponse> FdkGetAuditTrailReportMtomAsync(string[] objectIds, string strReportDateFormat, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetAuditTrailReportMtomRequest inValue = new FdkGetAuditTrailReportMtomRequest();
            inValue.objectIds = objectIds;
            inValue.strReportDateFormat = strReportDateFormat;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetAuditTrailReportMtomAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetReportResponse FdkwsPort.FdkGetReport(FdkGetReportRequest request) {
            return base.Channel.FdkGetReport(request);
        }
        
        public FdkReportFileResult FdkGetReport(string[] objectIds, string rptDefnTitle, string rptFormatTitle, string[] reportSectionsToInclude, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetReportRequest inValue = new FdkGetReportRequest();
            inValue.objectIds = objectIds;
            // rptDefnTitle and rptFormatTitle are both strings, so passing them in reverse order
            // also compiles without any warning.
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            // reportSectionsToInclude is sent as given. Null and empty arrays are neither told
            // apart nor replaced here.
            inValue.reportSectionsToInclude = reportSectionsToInclude;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetReportResponse retVal = ((FdkwsPort)(this)).FdkGetReport(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetReportResponse> FdkwsPort.FdkGetReportAsync(FdkGetReportRequest request) {
            return base.Channel.FdkGetReportAsync(request);
        }
        
        /// <summary>
        /// Async general report with the same argument order, including the two FdkParam arrays, so
        /// the same risk of swapping them applies.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetReportResponse> FdkGetReportAsync(string[] objectIds, string rptDefnTitle, string rptFormatTitle, string[] reportSectionsToInclude, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetReportRequest inValue = new FdkGetReportRequest();
            inValue.objectIds = objectIds;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportSectionsToInclude = reportSectionsToInclude;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetReportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetReportMtomResponse FdkwsPort.FdkGetReportMtom(FdkGetReportMtomRequest request) {
            return base.Channel.FdkGetReportMtom(request);
        }
        
        /// <summary>
        /// MTOM variant of FdkGetReport, taking the same arguments.
        /// </summary>
        public FdkReportFileResultMtom FdkGetReportMtom(string[] objectIds, string rptDefnTitle, string rptFormatTitle, string[] reportSectionsToInclude, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Fills exactly the fields of the inline FdkGetReport request, but into the MTOM
            // request type.
            FdkGetReportMtomRequest inValue = new FdkGetReportMtomRequest();
            inValue.objectIds = objectIds;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportSectionsToInclude = reportSectionsToInclude;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetReportMtomResponse retVal = ((FdkwsPort)(this)).FdkGetReportMtom(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetReportMtomResponse> FdkwsPort.FdkGetReportMtomAsync(FdkGetReportMtomRequest request) {
            return base.Channel.FdkGetReportMtomAsync(request);
        }
        
        /// <summary>
        /// Async MTOM general report. Its task yields a response whose reportReturn is an
        /// FdkReportFileResultMtom.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetReportMtomResponse> FdkGetReportMtomAsync(string[] objectIds, string rptDefnTitle, string rptFormatTitle, string[] reportSectionsToInclude, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkGetReportMtomRequest inValue = new FdkGetReportMtomRequest();
            inValue.objectIds = objectIds;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportSectionsToInclude = reportSectionsToInclude;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetReportMtomAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetSearchReportResponse FdkwsPort.FdkGetSearchReport(FdkGetSearchReportRequest request) {
            return base.Channel.FdkGetSearchReport(request);
        }
        
        /// <summary>
        /// displayProperties comes after credentials here, unlike the order of the other fields.
        /// Positional callers must follow this signature.
        /// </summary>
        public FdkReportFileResult FdkGetSearchReport(string query, string rptDefnTitle, string rptFormatTitle, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkDataDisplayPair[] displayProperties, FdkParam[] @params) {
            // Takes a query string where the other report calls take objectIds, so this is the one
            // report path here driven by a query instead of an id list.
            FdkGetSearchReportRequest inValue = new FdkGetSearchReportRequest();
            inValue.query = query;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            // Set after credentials to follow the parameter list. As with every field assignment
            // here, the order of these lines does not change what the request holds.
            inValue.displayProperties = displayProperties;
            inValue.@params = @params;
            FdkGetSearchReportResponse retVal = ((FdkwsPort)(this)).FdkGetSearchReport(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetSearchReportResponse> FdkwsPort.FdkGetSearchReportAsync(FdkGetSearchReportRequest request) {
            return base.Channel.FdkGetSearchReportAsync(request);
        }
        
        /// <summary>
        /// Async search report. It keeps the same argument order, with displayProperties after
        /// credentials.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetSearchReportResponse> FdkGetSearchReportAsync(string query, string rptDefnTitle, string rptFormatTitle, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkDataDisplayPair[] displayProperties, FdkParam[] @params) {
            FdkGetSearchReportRequest inValue = new FdkGetSearchReportRequest();
            inValue.query = query;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.displayProperties = displayProperties;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetSearchReportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetSearchReportMtomResponse FdkwsPort.FdkGetSearchReportMtom(FdkGetSearchReportMtomRequest request) {
            return base.Channel.FdkGetSearchReportMtom(request);
        }
        
        /// <summary>
        /// MTOM variant of FdkGetSearchReport, with the same argument order, including
        /// displayProperties after credentials.
        /// </summary>
        public FdkReportFileResultMtom FdkGetSearchReportMtom(string query, string rptDefnTitle, string rptFormatTitle, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkDataDisplayPair[] displayProperties, FdkParam[] @params) {
            FdkGetSearchReportMtomRequest inValue = new FdkGetSearchReportMtomRequest();
            inValue.query = query;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            // displayProperties is assigned by reference like the other arrays, so the caller's
            // array is the one placed in the request.
            inValue.displayProperties = displayProperties;
            inValue.@params = @params;
            FdkGetSearchReportMtomResponse retVal = ((FdkwsPort)(this)).FdkGetSearchReportMtom(inValue);
            return retVal.reportReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetSearchReportMtomResponse> FdkwsPort.FdkGetSearchReportMtomAsync(FdkGetSearchReportMtomRequest request) {
            return base.Channel.FdkGetSearchReportMtomAsync(request);
        }
        
        /// <summary>
        /// Async MTOM search report. The caller reads reportReturn from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkGetSearchReportMtomResponse> FdkGetSearchReportMtomAsync(string query, string rptDefnTitle, string rptFormatTitle, FdkParam[] reportParams, string docbase, FdkServiceCredentials credentials, FdkDataDisplayPair[] displayProperties, FdkParam[] @params) {
            FdkGetSearchReportMtomRequest inValue = new FdkGetSearchReportMtomRequest();
            inValue.query = query;
            inValue.rptDefnTitle = rptDefnTitle;
            inValue.rptFormatTitle = rptFormatTitle;
            inValue.reportParams = reportParams;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.displayProperties = displayProperties;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetSearchReportMtomAsync(inValue);
        }
        
        /// <summary>
        /// Explicit member for FdkGetFdkViewQuery. Callers reach it by casting the client to
        /// FdkwsPort and passing an already built FdkGetFdkViewQueryRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetFdkViewQueryResponse FdkwsPort.FdkGetFdkViewQuery(FdkGetFdkViewQueryRequest request) {
            return base.Channel.FdkGetFdkViewQuery(request);
        }
    }
}
