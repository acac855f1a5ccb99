/*
 * Forwards a set of remote operations over a WCF channel inherited from ClientBase, and exposes
 * each operation in four forms. For each operation, an explicit FdkwsPort member takes a
 * ready-made request message and passes it straight to base.Channel, either synchronously or as a
 * Task. A public overload takes plain arguments, copies them into a new request message, and calls
 * that explicit member through a cast to FdkwsPort. Synchronous overloads return one member of the
 * response, or drop it when they return void, while the async overloads hand back the whole
 * response message. The only shared state is the inherited channel, so all calls on one instance
 * share its lifetime, and no order between operations is enforced here.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxRefreshInboxTaskResponse FdkwsPort.FdkInboxRefreshInboxTask(FdkInboxRefreshInboxTaskRequest request) {
            // base.Channel comes from ClientBase and opens the channel lazily on first use. If an
            // earlier call left the channel faulted, this call throws instead of retrying, and the
            // client has to be aborted and recreated.
            return base.Channel.FdkInboxRefreshInboxTask(request);
        }
        
        /// <remarks/>
        public FdkInboxTask FdkInboxRefreshInboxTask(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The wrapper copies the arguments into the request message unchanged. Null task,
            // credentials or @params are sent as they are, because no argument is checked before
            // the call.
            FdkInboxRefreshInboxTaskRequest inValue = new FdkInboxRefreshInboxTaskRequest();
            // Every request member is assigned from an argument. A member that was never set would
            // keep its default, which for a reference type is null, and would be sent that way.
            inValue.task = task;
            // Credentials are a member of each request, not something stored on the client, so
            // every call carries whatever credentials the caller passes at that moment. Two calls
            // on one client instance can therefore use different credentials.
            inValue.credentials = credentials;
            // @params is a verbatim identifier because params is a C# keyword. The name stays the
            // same on the request message, so it has to match the message contract.
            inValue.@params = @params;
            // The cast to FdkwsPort is required because the message-level overload is an explicit
            // interface implementation, so it cannot be called by name on this class. Routing
            // through it keeps every call on one path to base.Channel.
            FdkInboxRefreshInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxRefreshInboxTask(inValue);
            // Only @return reaches the caller. Any other members the response type may carry are
            // dropped, so a caller that needs them has to call the message-level member through an
            // FdkwsPort reference.
            return retVal.@return;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxRefreshInboxTaskResponse> FdkwsPort.FdkInboxRefreshInboxTaskAsync(FdkInboxRefreshInboxTaskRequest request) {
            // This is the message-level async entry point. It is hidden from IntelliSense through
            // EditorBrowsable Advanced, but the public parameter overload below still depends on
            // it.
            return base.Channel.FdkInboxRefreshInboxTaskAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxRefreshInboxTaskResponse> FdkInboxRefreshInboxTaskAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This builds the same request, member for member, as the synchronous overload above.
            // If a member is ever added to the request type, both overloads need the new
            // assignment, because each builds its own copy.
            FdkInboxRefreshInboxTaskRequest inValue = new FdkInboxRefreshInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The async wrapper returns the whole response message, not the unwrapped task as the
            // synchronous overload does. Callers must read the @return member of the awaited
            // result themselves.
            return ((FdkwsPort)(this)).FdkInboxRefreshInboxTaskAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxUpdateAttachmentProgressStatusResponse FdkwsPort.FdkInboxUpdateAttachmentProgressStatus(FdkInboxUpdateAttachmentProgressStatusRequest request) {
            // Like every message-level member here, this is a pure pass-through. Nothing catches
            // exceptions, so communication errors and service faults from the channel reach the
            // public overload and then its caller unchanged.
            return base.Channel.FdkInboxUpdateAttachmentProgressStatus(request);
        }
        
        /// <remarks/>
        public FdkInboxTaskAttachment FdkInboxUpdateAttachmentProgressStatus(string taskId, FdkInboxTaskAttachment attachment, string newStatus, FdkServiceCredentials credentials, FdkParam[] @params) {
            // taskId and attachment travel as separate members. Nothing here checks that the
            // attachment belongs to that task, so the caller must supply a matching pair.
            FdkInboxUpdateAttachmentProgressStatusRequest inValue = new FdkInboxUpdateAttachmentProgressStatusRequest();
            inValue.taskId = taskId;
            inValue.attachment = attachment;
            // newStatus is a free-form string copied as it is. No list of allowed values is
            // checked on this side, so a misspelled status is only caught, if at all, by the
            // service.
            inValue.newStatus = newStatus;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // This call goes through the explicit interface member, so the request reaches
            // base.Channel along the same path as a caller holding an FdkwsPort reference.
            FdkInboxUpdateAttachmentProgressStatusResponse retVal = ((FdkwsPort)(this)).FdkInboxUpdateAttachmentProgressStatus(inValue);
            // Returns the attachment as the service sends it back. Use this returned object, not
            // the one passed in, as it is a separate deserialized instance.
            return retVal.@return;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxUpdateAttachmentProgressStatusResponse> FdkwsPort.FdkInboxUpdateAttachmentProgressStatusAsync(FdkInboxUpdateAttachmentProgressStatusRequest request) {
            // The channel's Task is returned directly, without being awaited here. Its completion
            // and any fault are therefore observed only when the caller awaits it, not when this
            // method returns.
            return base.Channel.FdkInboxUpdateAttachmentProgressStatusAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxUpdateAttachmentProgressStatusResponse> FdkInboxUpdateAttachmentProgressStatusAsync(string taskId, FdkInboxTaskAttachment attachment, string newStatus, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This mirrors the synchronous overload above. The request is built before the Task
            // exists, so argument values are read at call time and later changes to the caller's
            // variables are not picked up.
            FdkInboxUpdateAttachmentProgressStatusRequest inValue = new FdkInboxUpdateAttachmentProgressStatusRequest();
            inValue.taskId = taskId;
            inValue.attachment = attachment;
            inValue.newStatus = newStatus;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The caller receives the full response and has to read @return itself, unlike the
            // synchronous overload, which unwraps it.
            return ((FdkwsPort)(this)).FdkInboxUpdateAttachmentProgressStatusAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxFinishInboxTaskResponse FdkwsPort.FdkInboxFinishInboxTask(FdkInboxFinishInboxTaskRequest request) {
            // The message-level member returns a response object even though the public wrapper
            // below returns void. Code that needs that response must call through an FdkwsPort
            // reference.
            return base.Channel.FdkInboxFinishInboxTask(request);
        }
        
        /// <remarks/>
        public void FdkInboxFinishInboxTask(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Finish, delegate, repeat and force completion all take the same three arguments
            // (task, credentials, @params). Only the request type and the interface member differ,
            // so calling the wrong wrapper compiles with the same arguments.
            FdkInboxFinishInboxTaskRequest inValue = new FdkInboxFinishInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is discarded because the operation returns no value. The call still
            // blocks until the reply or a fault arrives, so a service fault surfaces here as an
            // exception rather than passing silently.
            FdkInboxFinishInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxFinishInboxTask(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxFinishInboxTaskResponse> FdkwsPort.FdkInboxFinishInboxTaskAsync(FdkInboxFinishInboxTaskRequest request) {
            // As with every async message-level member here, the Task comes straight from the
            // channel, so cancellation and timeout behaviour are those of the channel, not of this
            // class.
            return base.Channel.FdkInboxFinishInboxTaskAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxFinishInboxTaskResponse> FdkInboxFinishInboxTaskAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Unlike the void synchronous overload, this returns the response message wrapped in a
            // Task. A caller that only awaits completion can ignore the result.
            FdkInboxFinishInboxTaskRequest inValue = new FdkInboxFinishInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInboxFinishInboxTaskAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxGetUserQueriesForDelegateInboxTaskResponse FdkwsPort.FdkInboxGetUserQueriesForDelegateInboxTask(FdkInboxGetUserQueriesForDelegateInboxTaskRequest request) {
            // This forwards the message with no change. The response type exposes the result under
            // queries, which the public overload reads.
            return base.Channel.FdkInboxGetUserQueriesForDelegateInboxTask(request);
        }
        
        /// <remarks/>
        public FdkUserQueries FdkInboxGetUserQueriesForDelegateInboxTask(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The request has the same shape as the delegate request below. Nothing here links a
            // queries call to a later delegate call, so any ordering between the two is the
            // caller's responsibility.
            FdkInboxGetUserQueriesForDelegateInboxTaskRequest inValue = new FdkInboxGetUserQueriesForDelegateInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The call blocks until the reply or a fault arrives. Only after that does the queries
            // member get read from retVal.
            FdkInboxGetUserQueriesForDelegateInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxGetUserQueriesForDelegateInboxTask(inValue);
            // The value comes from the queries member of the response, not @return as in the
            // refresh call. Each operation unwraps its own member name, so copying this wrapper to
            // a new operation means checking which member that response exposes.
            return retVal.queries;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxGetUserQueriesForDelegateInboxTaskResponse> FdkwsPort.FdkInboxGetUserQueriesForDelegateInboxTaskAsync(FdkInboxGetUserQueriesForDelegateInboxTaskRequest request) {
            // The Task completes with the whole response. Async callers read queries from it
            // themselves.
            return base.Channel.FdkInboxGetUserQueriesForDelegateInboxTaskAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxGetUserQueriesForDelegateInboxTaskResponse> FdkInboxGetUserQueriesForDelegateInboxTaskAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The request is filled exactly as in the synchronous overload. The difference is only
            // that the response is returned unread inside a Task.
            FdkInboxGetUserQueriesForDelegateInboxTaskRequest inValue = new FdkInboxGetUserQueriesForDelegateInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInboxGetUserQueriesForDelegateInboxTaskAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxDelegateInboxTaskResponse FdkwsPort.FdkInboxDelegateInboxTask(FdkInboxDelegateInboxTaskRequest request) {
            // This is a void operation at the public level, but the message-level form still
            // returns the response object from the channel.
            return base.Channel.FdkInboxDelegateInboxTask(request);
        }
        
        /// <remarks/>
        public void FdkInboxDelegateInboxTask(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The task object is copied into the request by reference. Nothing here changes it,
            // and no updated task comes back from the void wrapper.
            FdkInboxDelegateInboxTaskRequest inValue = new FdkInboxDelegateInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // retVal is assigned but never read. The call is kept so that the request is sent and
            // any fault becomes an exception here.
            FdkInboxDelegateInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxDelegateInboxTask(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxDelegateInboxTaskResponse> FdkwsPort.FdkInboxDelegateInboxTaskAsync(FdkInboxDelegateInboxTaskRequest request) {
            // This is a direct hand-off to the channel. Exceptions thrown while starting the call
            // and faults reported through the Task both reach the caller.
            return base.Channel.FdkInboxDelegateInboxTaskAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxDelegateInboxTaskResponse> FdkInboxDelegateInboxTaskAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This builds the same request as the synchronous delegate overload. The Task result
            // is the response message, which the synchronous form throws away.
            FdkInboxDelegateInboxTaskRequest inValue = new FdkInboxDelegateInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInboxDelegateInboxTaskAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxGetUserQueriesForRepeatInboxTaskResponse FdkwsPort.FdkInboxGetUserQueriesForRepeatInboxTask(FdkInboxGetUserQueriesForRepeatInboxTaskRequest request) {
            // This mirrors the delegate queries member above. Only the request and response types
            // differ.
            return base.Channel.FdkInboxGetUserQueriesForRepeatInboxTask(request);
        }
        
        /// <remarks/>
        public FdkUserQueries FdkInboxGetUserQueriesForRepeatInboxTask(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This has the same argument shape as the delegate queries call. Swapping the two
            // compiles, but sends a different operation.
            FdkInboxGetUserQueriesForRepeatInboxTaskRequest inValue = new FdkInboxGetUserQueriesForRepeatInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkInboxGetUserQueriesForRepeatInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxGetUserQueriesForRepeatInboxTask(inValue);
            // Like the delegate variant, this unwraps queries rather than @return. Both return
            // FdkUserQueries.
            return retVal.queries;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxGetUserQueriesForRepeatInboxTaskResponse> FdkwsPort.FdkInboxGetUserQueriesForRepeatInboxTaskAsync(FdkInboxGetUserQueriesForRepeatInboxTaskRequest request) {
            // The Task holds the whole response. Callers read queries after awaiting it.
            return base.Channel.FdkInboxGetUserQueriesForRepeatInboxTaskAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxGetUserQueriesForRepeatInboxTaskResponse> FdkInboxGetUserQueriesForRepeatInboxTaskAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkInboxGetUserQueriesForRepeatInboxTaskRequest inValue = new FdkInboxGetUserQueriesForRepeatInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInboxGetUserQueriesForRepeatInboxTaskAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxRepeatInboxTaskResponse FdkwsPort.FdkInboxRepeatInboxTask(FdkInboxRepeatInboxTaskRequest request) {
            // This is a pure pass-through to the channel for the repeat operation.
            return base.Channel.FdkInboxRepeatInboxTask(request);
        }
        
        /// <remarks/>
        public void FdkInboxRepeatInboxTask(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Null or empty @params are sent unchanged. Nothing here replaces them with defaults.
            FdkInboxRepeatInboxTaskRequest inValue = new FdkInboxRepeatInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is discarded, as in the other void wrappers. A service fault still
            // surfaces as an exception from this call.
            FdkInboxRepeatInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxRepeatInboxTask(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxRepeatInboxTaskResponse> FdkwsPort.FdkInboxRepeatInboxTaskAsync(FdkInboxRepeatInboxTaskRequest request) {
            // Returned without awaiting, so any fault is seen by the awaiting caller.
            return base.Channel.FdkInboxRepeatInboxTaskAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkInboxRepeatInboxTaskResponse> FdkInboxRepeatInboxTaskAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkInboxRepeatInboxTaskRequest inValue = new FdkInboxRepeatInboxTaskRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInboxRepeatInboxTaskAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkForceWorkflowTaskCompletionResponse FdkwsPort.FdkForceWorkflowTaskCompletion(FdkForceWorkflowTaskCompletionRequest request) {
            // This forwards the force-completion message to the channel unchanged.
            return base.Channel.FdkForceWorkflowTaskCompletion(request);
        }
        
        /// <remarks/>
        public void FdkForceWorkflowTaskCompletion(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This has the same argument list as FdkInboxFinishInboxTask. Nothing here
            // distinguishes the two beyond the request type built.
            FdkForceWorkflowTaskCompletionRequest inValue = new FdkForceWorkflowTaskCompletionRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // retVal is not read. The call exists to send the request and let faults propagate.
            FdkForceWorkflowTaskCompletionResponse retVal = ((FdkwsPort)(this)).FdkForceWorkflowTaskCompletion(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkForceWorkflowTaskCompletionResponse> FdkwsPort.FdkForceWorkflowTaskCompletionAsync(FdkForceWorkflowTaskCompletionRequest request) {
            // The Task completes with the response message, or faults with the channel's error.
            return base.Channel.FdkForceWorkflowTaskCompletionAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkForceWorkflowTaskCompletionResponse> FdkForceWorkflowTaskCompletionAsync(FdkInboxTask task, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkForceWorkflowTaskCompletionRequest inValue = new FdkForceWorkflowTaskCompletionRequest();
            inValue.task = task;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkForceWorkflowTaskCompletionAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkGetAssociatedWorkflowsResponse FdkwsPort.FdkGetAssociatedWorkflows(FdkGetAssociatedWorkflowsRequest request) {
            // This is a direct pass-through. The response exposes its value under result.
            return base.Channel.FdkGetAssociatedWorkflows(request);
        }
        
        /// <remarks/>
        public FdkServiceQueryResults FdkGetAssociatedWorkflows(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // objectId is a plain string. An empty or null id is sent as it is, not rejected on
            // this side.
            FdkGetAssociatedWorkflowsRequest inValue = new FdkGetAssociatedWorkflowsRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkGetAssociatedWorkflowsResponse retVal = ((FdkwsPort)(this)).FdkGetAssociatedWorkflows(inValue);
            // This unwraps result, while FdkViewRelations below unwraps results. Both return
            // FdkServiceQueryResults, but the member names differ and must not be swapped.
            return retVal.result;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkGetAssociatedWorkflowsResponse> FdkwsPort.FdkGetAssociatedWorkflowsAsync(FdkGetAssociatedWorkflowsRequest request) {
            // The async form gives back the whole response, so callers read result, not results,
            // from it.
            return base.Channel.FdkGetAssociatedWorkflowsAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkGetAssociatedWorkflowsResponse> FdkGetAssociatedWorkflowsAsync(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This builds the same request as the synchronous overload. Only the return handling
            // differs.
            FdkGetAssociatedWorkflowsRequest inValue = new FdkGetAssociatedWorkflowsRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkGetAssociatedWorkflowsAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkViewRelationsResponse FdkwsPort.FdkViewRelations(FdkViewRelationsRequest request) {
            // This is a direct pass-through. The response exposes its value under results.
            return base.Channel.FdkViewRelations(request);
        }
        
        /// <remarks/>
        public FdkServiceQueryResults FdkViewRelations(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This takes the same objectId argument as FdkGetAssociatedWorkflows, and the same
            // return type at the public level.
            FdkViewRelationsRequest inValue = new FdkViewRelationsRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkViewRelationsResponse retVal = ((FdkwsPort)(this)).FdkViewRelations(inValue);
            // This member is named results, plural, unlike FdkGetAssociatedWorkflows above, which
            // uses result.
            return retVal.results;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkViewRelationsResponse> FdkwsPort.FdkViewRelationsAsync(FdkViewRelationsRequest request) {
            // Async callers read results from the awaited response themselves.
            return base.Channel.FdkViewRelationsAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkViewRelationsResponse> FdkViewRelationsAsync(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This builds the request exactly as the synchronous FdkViewRelations overload does.
            FdkViewRelationsRequest inValue = new FdkViewRelationsRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkViewRelationsAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkCreateRelationResponse FdkwsPort.FdkCreateRelation(FdkCreateRelationRequest request) {
            // This forwards the create-relation message unchanged.
            return base.Channel.FdkCreateRelation(request);
        }
        
        /// <remarks/>
        public void FdkCreateRelation(string parentobjectId, string relationname, string childobjectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // parentobjectId and childobjectId are both strings, so swapping them compiles. The
            // positional order parent, relation name, child must be kept by callers.
            FdkCreateRelationRequest inValue = new FdkCreateRelationRequest();
            inValue.parentobjectId = parentobjectId;
            // relationname is copied as given, with no check against known relation names.
            inValue.relationname = relationname;
            inValue.childobjectId = childobjectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is dropped and nothing is returned. FdkDeleteRelationById takes a
            // relationId, which this wrapper does not hand back.
            FdkCreateRelationResponse retVal = ((FdkwsPort)(this)).FdkCreateRelation(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkCreateRelationResponse> FdkwsPort.FdkCreateRelationAsync(FdkCreateRelationRequest request) {
            // The Task result is the response message, which the synchronous form discards.
            return base.Channel.FdkCreateRelationAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkCreateRelationResponse> FdkCreateRelationAsync(string parentobjectId, string relationname, string childobjectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // The arguments are in the same order as the synchronous overload: parent, relation
            // name, child.
            FdkCreateRelationRequest inValue = new FdkCreateRelationRequest();
            inValue.parentobjectId = parentobjectId;
            inValue.relationname = relationname;
            inValue.childobjectId = childobjectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkCreateRelationAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkDeleteRelationByIdResponse FdkwsPort.FdkDeleteRelationById(FdkDeleteRelationByIdRequest request) {
            // This forwards the delete message unchanged.
            return base.Channel.FdkDeleteRelationById(request);
        }
        
        /// <remarks/>
        public void FdkDeleteRelationById(string relationId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Deletion is keyed by a single relation id, not by the parent, name and child triple
            // that FdkCreateRelation takes.
            FdkDeleteRelationByIdRequest inValue = new FdkDeleteRelationByIdRequest();
            inValue.relationId = relationId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // retVal is unread. Faults from the service still surface here as exceptions.
            FdkDeleteRelationByIdResponse retVal = ((FdkwsPort)(this)).FdkDeleteRelationById(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkDeleteRelationByIdResponse> FdkwsPort.FdkDeleteRelationByIdAsync(FdkDeleteRelationByIdRequest request) {
            // This is a direct hand-off to the channel's async call.
            return base.Channel.FdkDeleteRelationByIdAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkDeleteRelationByIdResponse> FdkDeleteRelationByIdAsync(string relationId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkDeleteRelationByIdRequest inValue = new FdkDeleteRelationByIdRequest();
            inValue.relationId = relationId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkDeleteRelationByIdAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkRegisterInterestResponse FdkwsPort.FdkRegisterInterest(FdkRegisterInterestRequest request) {
            // This forwards the register-interest message unchanged.
            return base.Channel.FdkRegisterInterest(request);
        }
        
        /// <remarks/>
        public void FdkRegisterInterest(string objectId, string[] stateName, FdkServiceCredentials credentials, FdkParam[] @params) {
            // stateName is an array copied by reference. Null, empty and multi-element arrays all
            // pass through unchanged.
            FdkRegisterInterestRequest inValue = new FdkRegisterInterestRequest();
            inValue.objectId = objectId;
            inValue.stateName = stateName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is not read. The call is made for its effect and for any fault.
            FdkRegisterInterestResponse retVal = ((FdkwsPort)(this)).FdkRegisterInterest(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkRegisterInterestResponse> FdkwsPort.FdkRegisterInterestAsync(FdkRegisterInterestRequest request) {
            // The Task result is the full response message.
            return base.Channel.FdkRegisterInterestAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkRegisterInterestResponse> FdkRegisterInterestAsync(string objectId, string[] stateName, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkRegisterInterestRequest inValue = new FdkRegisterInterestRequest();
            inValue.objectId = objectId;
            inValue.stateName = stateName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkRegisterInterestAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPublicSavedSearchExecuteResponse FdkwsPort.FdkPublicSavedSearchExecute(FdkPublicSavedSearchExecuteRequest request) {
            // This forwards the saved-search message unchanged.
            return base.Channel.FdkPublicSavedSearchExecute(request);
        }
        
        /// <remarks/>
        public void FdkPublicSavedSearchExecute(string objectId, string docbase, string appName, string[] selectedUsers, string objectName, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This takes seven arguments, four of them plain strings (objectId, docbase, appName,
            // objectName). A positional mix-up among them compiles silently.
            FdkPublicSavedSearchExecuteRequest inValue = new FdkPublicSavedSearchExecuteRequest();
            inValue.objectId = objectId;
            inValue.docbase = docbase;
            inValue.appName = appName;
            // selectedUsers is a string array copied by reference, with no check for null or
            // duplicates.
            inValue.selectedUsers = selectedUsers;
            inValue.objectName = objectName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Despite the operation name, the synchronous wrapper returns void and discards the
            // response, so no results reach the caller this way.
            FdkPublicSavedSearchExecuteResponse retVal = ((FdkwsPort)(this)).FdkPublicSavedSearchExecute(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPublicSavedSearchExecuteResponse> FdkwsPort.FdkPublicSavedSearchExecuteAsync(FdkPublicSavedSearchExecuteRequest request) {
            // The Task completes with the response message, the only route here to whatever that
            // response contains.
            return base.Channel.FdkPublicSavedSearchExecuteAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkPublicSavedSearchExecuteResponse> FdkPublicSavedSearchExecuteAsync(string objectId, string docbase, string appName, string[] selectedUsers, string objectName, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPublicSavedSearchExecuteRequest inValue = new FdkPublicSavedSearchExecuteRequest();
            inValue.objectId = objectId;
            inValue.docbase = docbase;
            inValue.appName = appName;
            inValue.selectedUsers = selectedUsers;
            inValue.objectName = objectName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPublicSavedSearchExecuteAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkSubscribeResponse FdkwsPort.FdkSubscribe(FdkSubscribeRequest request) {
            // This forwards the subscribe message unchanged.
            return base.Channel.FdkSubscribe(request);
        }
        
        /// <remarks/>
        public void FdkSubscribe(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // Nothing here tracks subscription state. Calling FdkSubscribe twice sends two
            // requests, and the service decides what a duplicate means.
            FdkSubscribeRequest inValue = new FdkSubscribeRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is discarded. A fault is the only sign the caller gets of failure.
            FdkSubscribeResponse retVal = ((FdkwsPort)(this)).FdkSubscribe(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkSubscribeResponse> FdkwsPort.FdkSubscribeAsync(FdkSubscribeRequest request) {
            // This is a direct hand-off to the channel's async call.
            return base.Channel.FdkSubscribeAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkSubscribeResponse> FdkSubscribeAsync(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkSubscribeRequest inValue = new FdkSubscribeRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkSubscribeAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkUnsubscribeResponse FdkwsPort.FdkUnsubscribe(FdkUnsubscribeRequest request) {
            // This forwards the unsubscribe message unchanged.
            return base.Channel.FdkUnsubscribe(request);
        }
        
        /// <remarks/>
        public void FdkUnsubscribe(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This is the counterpart to FdkSubscribe with the same arguments. No local state
            // pairs the two calls.
            FdkUnsubscribeRequest inValue = new FdkUnsubscribeRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkUnsubscribeResponse retVal = ((FdkwsPort)(this)).FdkUnsubscribe(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkUnsubscribeResponse> FdkwsPort.FdkUnsubscribeAsync(FdkUnsubscribeRequest request) {
            // The Task result is the response message.
            return base.Channel.FdkUnsubscribeAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkUnsubscribeResponse> FdkUnsubscribeAsync(string objectId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkUnsubscribeRequest inValue = new FdkUnsubscribeRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkUnsubscribeAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkQueueForRenditionResponse FdkwsPort.FdkQueueForRendition(FdkQueueForRenditionRequest request) {
            // This forwards the rendition request unchanged.
            return base.Channel.FdkQueueForRendition(request);
        }
        
        /// <remarks/>
        public string[] FdkQueueForRendition(string[] id, FdkServiceCredentials credentials, FdkParam[] @params) {
            // id is an array, so several ids go in one request and one round trip. An empty array
            // is sent as it is.
            FdkQueueForRenditionRequest inValue = new FdkQueueForRenditionRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkQueueForRenditionResponse retVal = ((FdkwsPort)(this)).FdkQueueForRendition(inValue);
            // The queue ids come from the queueId member of the response. No relation between
            // their count or order and the ids passed in is enforced on this side.
            return retVal.queueId;
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkQueueForRenditionResponse> FdkwsPort.FdkQueueForRenditionAsync(FdkQueueForRenditionRequest request) {
            return base.Channel.FdkQueueForRenditionAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkQueueForRenditionResponse> FdkQueueForRenditionAsync(string[] id, FdkServiceCredentials credentials, FdkParam[] @params) {
            // This builds the same request as the synchronous overload. Callers read queueId from
            // the awaited response.
            FdkQueueForRenditionRequest inValue = new FdkQueueForRenditionRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkQueueForRenditionAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintResponse FdkwsPort.FdkPrint(FdkPrintRequest request) {
            // This forwards the print message unchanged.
            return base.Channel.FdkPrint(request);
        }
        
        /// <remarks/>
        public void FdkPrint(FdkPrintModel printModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            // FdkPrintGetPrintModel below returns an FdkPrintModel and this takes one, so a caller
            // can fetch a model there and pass it here. Nothing on this side enforces that order.
            FdkPrintRequest inValue = new FdkPrintRequest();
            inValue.printModel = printModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The response is discarded. The call blocks until the service replies or faults.
            FdkPrintResponse retVal = ((FdkwsPort)(this)).FdkPrint(inValue);
        }

        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkPrintResponse> FdkwsPort.FdkPrintAsync(FdkPrintRequest request) {
            // The Task result is the response message.
            return base.Channel.FdkPrintAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<FdkPrintResponse> FdkPrintAsync(FdkPrintModel printModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkPrintRequest inValue = new FdkPrintRequest();
            inValue.printModel = printModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkPrintAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkPrintGetPrintModelResponse FdkwsPort.FdkPrintGetPrintModel(FdkPrintGetPrintModelRequest request) {
            // This forwards the print-model message unchanged.
            return base.Channel.FdkPrintGetPrintModel(request);
        }
        
        /// <remarks/>
        public FdkPrintModel FdkPrintGetPrintModel(string[] objectIds, FdkPrinter[] localPrinters, FdkServiceCredentials credentials, FdkParam[] @params) {
            // objectIds and localPrinters are both arrays copied by reference. Null or empty
            // arrays are sent unchanged.
            FdkPrintGetPrintModelRequest inValue = new FdkPrintGetPrintModelRequest();
            inValue.objectIds = objectIds;
            inValue.localPrinters = localPrinters;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkPrintGetPrintModelResponse retVal = ((FdkwsPort)(this)).FdkPrintGetPrintModel(inValue);
            // Returns the result member of the response. A null here is passed on to the caller
            // unchanged.
            return retVal.result;
        }
    }

}
