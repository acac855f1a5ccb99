/*
 * Forwards change-state, workflow, work-reassignment and inbox-task operations of the FdkwsPort
 * contract to a remote endpoint through the channel inherited from System.ServiceModel.ClientBase.
 * Each operation has up to four members: explicit interface implementations that hand a finished
 * request message to base.Channel, and public overloads that copy loose arguments into a new
 * request object and call back through the interface. Most synchronous overloads return one field
 * of the response message, and the reassign-work one returns nothing; the Task-returning overloads
 * hand back the whole response for the caller to unwrap. Every call here goes through the one
 * channel owned by the client instance. No member checks arguments or catches exceptions, so
 * argument values and service faults pass through unchanged.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// Packs the five arguments into a new request, sends it synchronously and returns the
        /// change-state model from the reply. vdocProcessingMode is copied as given with no range
        /// check, so 0, 1 or -5 all reach the service unchanged; how the number is read is decided
        /// remotely, not in this client.
        /// </summary>
        public FdkChangeStateModel FdkChangeStateAddVirtualChildrenToModel(FdkChangeStateModel changeStateModel, string commonNextState, int vdocProcessingMode, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateAddVirtualChildrenToModelRequest inValue = new FdkChangeStateAddVirtualChildrenToModelRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.commonNextState = commonNextState;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The cast to FdkwsPort is needed because the request-taking member is an explicit
            // interface implementation, reachable only through the interface type; without the
            // cast, this.FdkChangeStateAddVirtualChildrenToModel(inValue) would find only this
            // five-argument overload and fail to compile.
            FdkChangeStateAddVirtualChildrenToModelResponse retVal = ((FdkwsPort)(this)).FdkChangeStateAddVirtualChildrenToModel(inValue);
            // Only the model field leaves this method, so callers of this overload never see the
            // response wrapper itself.
            return retVal.model;
        }
        
        /// <summary>
        /// EditorBrowsableState.Advanced lets editors hide this member from completion lists, which
        /// steers callers toward the public overload that takes loose arguments instead of a
        /// request object.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateAddVirtualChildrenToModelResponse> FdkwsPort.FdkChangeStateAddVirtualChildrenToModelAsync(FdkChangeStateAddVirtualChildrenToModelRequest request) {
            // The channel's Task is returned without being awaited, so completion and any fault
            // show up only where the caller awaits it.
            return base.Channel.FdkChangeStateAddVirtualChildrenToModelAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous overload, this returns a Task of the full response message; the
        /// caller must read its model field after awaiting to get the same value the synchronous
        /// form returns directly.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateAddVirtualChildrenToModelResponse> FdkChangeStateAddVirtualChildrenToModelAsync(FdkChangeStateModel changeStateModel, string commonNextState, int vdocProcessingMode, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateAddVirtualChildrenToModelRequest inValue = new FdkChangeStateAddVirtualChildrenToModelRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.commonNextState = commonNextState;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The same interface cast as in the synchronous path routes the request to the
            // explicit implementation, which passes the Task on from base.Channel.
            return ((FdkwsPort)(this)).FdkChangeStateAddVirtualChildrenToModelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateRemoveDocumentsFromModelResponse FdkwsPort.FdkChangeStateRemoveDocumentsFromModel(FdkChangeStateRemoveDocumentsFromModelRequest request) {
            // Blocks the calling thread until the service replies or the channel throws; nothing
            // is caught here.
            return base.Channel.FdkChangeStateRemoveDocumentsFromModel(request);
        }
        
        /// <summary>
        /// Builds a remove request from the model, the ids to drop and the removeChildren flag,
        /// then returns the updated model. For example, ids {"id1","id2"} with removeChildren false
        /// go into the request exactly as passed; which documents actually leave the model is
        /// decided by the service's reply.
        /// </summary>
        public FdkChangeStateModel FdkChangeStateRemoveDocumentsFromModel(FdkChangeStateModel changeStateModel, string[] ids, bool removeChildren, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateRemoveDocumentsFromModelRequest inValue = new FdkChangeStateRemoveDocumentsFromModelRequest();
            inValue.changeStateModel = changeStateModel;
            // The request holds a reference to the caller's array rather than a new array, as
            // plain C# array assignment does.
            inValue.ids = ids;
            inValue.removeChildren = removeChildren;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Sent synchronously through the interface member, so the model returned below is the
            // one from the reply, not the changeStateModel argument.
            FdkChangeStateRemoveDocumentsFromModelResponse retVal = ((FdkwsPort)(this)).FdkChangeStateRemoveDocumentsFromModel(inValue);
            // Callers that keep working on a model should continue with this returned instance,
            // since the code here does not alter the passed-in one.
            return retVal.model;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateRemoveDocumentsFromModelResponse> FdkwsPort.FdkChangeStateRemoveDocumentsFromModelAsync(FdkChangeStateRemoveDocumentsFromModelRequest request) {
            // Returns the channel's pending Task unchanged.
            return base.Channel.FdkChangeStateRemoveDocumentsFromModelAsync(request);
        }
        
        /// <summary>
        /// Same packing as the synchronous remove overload; the caller reads model from the awaited
        /// response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateRemoveDocumentsFromModelResponse> FdkChangeStateRemoveDocumentsFromModelAsync(FdkChangeStateModel changeStateModel, string[] ids, bool removeChildren, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateRemoveDocumentsFromModelRequest inValue = new FdkChangeStateRemoveDocumentsFromModelRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.ids = ids;
            inValue.removeChildren = removeChildren;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateRemoveDocumentsFromModelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateGetWorkflowsResponse FdkwsPort.FdkChangeStateGetWorkflows(FdkChangeStateGetWorkflowsRequest request) {
            // Direct hand-off of an already built request to the channel.
            return base.Channel.FdkChangeStateGetWorkflows(request);
        }
        
        /// <summary>
        /// Asks for the workflows that apply to the given model and target state, returning the
        /// workflows field of the reply. The array is passed back as received, so whether "nothing
        /// found" arrives as an empty array or as null depends on the service and the serializer,
        /// not on this code.
        /// </summary>
        public FdkWorkflowInfo[] FdkChangeStateGetWorkflows(FdkChangeStateModel changeStateModel, string nextState, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateGetWorkflowsRequest inValue = new FdkChangeStateGetWorkflowsRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.nextState = nextState;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateGetWorkflowsResponse retVal = ((FdkwsPort)(this)).FdkChangeStateGetWorkflows(inValue);
            return retVal.workflows;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateGetWorkflowsResponse> FdkwsPort.FdkChangeStateGetWorkflowsAsync(FdkChangeStateGetWorkflowsRequest request) {
            // Returns the pending Task from the channel without waiting on it.
            return base.Channel.FdkChangeStateGetWorkflowsAsync(request);
        }
        
        /// <summary>
        /// Task-returning form; after awaiting, read workflows from the response to get what the
        /// synchronous overload returns.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateGetWorkflowsResponse> FdkChangeStateGetWorkflowsAsync(FdkChangeStateModel changeStateModel, string nextState, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateGetWorkflowsRequest inValue = new FdkChangeStateGetWorkflowsRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.nextState = nextState;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateGetWorkflowsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateGetWorkflowInfoResponse FdkwsPort.FdkChangeStateGetWorkflowInfo(FdkChangeStateGetWorkflowInfoRequest request) {
            // Forwards the prepared request to the channel and blocks for the reply.
            return base.Channel.FdkChangeStateGetWorkflowInfo(request);
        }
        
        /// <summary>
        /// Takes only a workflow configuration id, with no change-state model, and returns the
        /// reply's workflowDetail. That FdkWorkflowDetail is the type that ValidateForTraining and
        /// Execute accept, so a caller can pass it straight on; nothing here enforces that order of
        /// calls.
        /// </summary>
        public FdkWorkflowDetail FdkChangeStateGetWorkflowInfo(string workflowConfigId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateGetWorkflowInfoRequest inValue = new FdkChangeStateGetWorkflowInfoRequest();
            inValue.workflowConfigId = workflowConfigId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateGetWorkflowInfoResponse retVal = ((FdkwsPort)(this)).FdkChangeStateGetWorkflowInfo(inValue);
            return retVal.workflowDetail;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateGetWorkflowInfoResponse> FdkwsPort.FdkChangeStateGetWorkflowInfoAsync(FdkChangeStateGetWorkflowInfoRequest request) {
            // Channel Task passed through as is.
            return base.Channel.FdkChangeStateGetWorkflowInfoAsync(request);
        }
        
        /// <summary>
        /// Asynchronous counterpart; workflowDetail must be read from the awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateGetWorkflowInfoResponse> FdkChangeStateGetWorkflowInfoAsync(string workflowConfigId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateGetWorkflowInfoRequest inValue = new FdkChangeStateGetWorkflowInfoRequest();
            inValue.workflowConfigId = workflowConfigId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateGetWorkflowInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateValidateForWorkflowResponse FdkwsPort.FdkChangeStateValidateForWorkflow(FdkChangeStateValidateForWorkflowRequest request) {
            // Synchronous channel call for an already built request.
            return base.Channel.FdkChangeStateValidateForWorkflow(request);
        }
        
        /// <summary>
        /// Validates the model against one workflow configuration and target state and returns the
        /// errors array from the reply. This client does not inspect the array: an empty or null
        /// result and a list of messages are all handed back alike, and it is up to the caller to
        /// treat any entries as a failed check.
        /// </summary>
        public string[] FdkChangeStateValidateForWorkflow(FdkChangeStateModel changeStateModel, string workflowConfigId, string nextState, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateValidateForWorkflowRequest inValue = new FdkChangeStateValidateForWorkflowRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowConfigId = workflowConfigId;
            inValue.nextState = nextState;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateValidateForWorkflowResponse retVal = ((FdkwsPort)(this)).FdkChangeStateValidateForWorkflow(inValue);
            return retVal.errors;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateValidateForWorkflowResponse> FdkwsPort.FdkChangeStateValidateForWorkflowAsync(FdkChangeStateValidateForWorkflowRequest request) {
            // Returns the pending Task from the channel.
            return base.Channel.FdkChangeStateValidateForWorkflowAsync(request);
        }
        
        /// <summary>
        /// Same fields as the synchronous validate-for-workflow call; errors is read from the
        /// awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateValidateForWorkflowResponse> FdkChangeStateValidateForWorkflowAsync(FdkChangeStateModel changeStateModel, string workflowConfigId, string nextState, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateValidateForWorkflowRequest inValue = new FdkChangeStateValidateForWorkflowRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowConfigId = workflowConfigId;
            inValue.nextState = nextState;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateValidateForWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateValidateForTrainingResponse FdkwsPort.FdkChangeStateValidateForTraining(FdkChangeStateValidateForTrainingRequest request) {
            // Blocks on the channel until the reply or an exception arrives.
            return base.Channel.FdkChangeStateValidateForTraining(request);
        }
        
        /// <summary>
        /// Sends the model together with a full workflow detail instead of a configuration id, and
        /// returns the errors array unchanged from the reply.
        /// </summary>
        public string[] FdkChangeStateValidateForTraining(FdkChangeStateModel changeStateModel, FdkWorkflowDetail workflowDetail, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateValidateForTrainingRequest inValue = new FdkChangeStateValidateForTrainingRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowDetail = workflowDetail;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateValidateForTrainingResponse retVal = ((FdkwsPort)(this)).FdkChangeStateValidateForTraining(inValue);
            return retVal.errors;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateValidateForTrainingResponse> FdkwsPort.FdkChangeStateValidateForTrainingAsync(FdkChangeStateValidateForTrainingRequest request) {
            // Passes the channel's Task through unawaited.
            return base.Channel.FdkChangeStateValidateForTrainingAsync(request);
        }
        
        /// <summary>
        /// Task form of the training validation; the caller extracts errors after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateValidateForTrainingResponse> FdkChangeStateValidateForTrainingAsync(FdkChangeStateModel changeStateModel, FdkWorkflowDetail workflowDetail, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateValidateForTrainingRequest inValue = new FdkChangeStateValidateForTrainingRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowDetail = workflowDetail;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateValidateForTrainingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateExecuteResponse FdkwsPort.FdkChangeStateExecute(FdkChangeStateExecuteRequest request) {
            // Direct synchronous hand-off of the execute request to the channel.
            return base.Channel.FdkChangeStateExecute(request);
        }
        
        /// <summary>
        /// Copies all eight arguments into one execute request and returns the result field of the
        /// reply. launchAsync is only a value inside the message: this overload still blocks until
        /// the service answers, whatever the flag holds. The three flags and vdocProcessingMode are
        /// passed exactly as given, for example true, 2, false, true, with no checks on how they
        /// combine.
        /// </summary>
        public FdkChangeStateResult FdkChangeStateExecute(FdkChangeStateModel changeStateModel, FdkWorkflowDetail workflowDetail, bool oneOutcomeForAll, int vdocProcessingMode, bool allDocumentsMustSucceed, bool launchAsync, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateExecuteRequest inValue = new FdkChangeStateExecuteRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowDetail = workflowDetail;
            inValue.oneOutcomeForAll = oneOutcomeForAll;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.allDocumentsMustSucceed = allDocumentsMustSucceed;
            inValue.launchAsync = launchAsync;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateExecuteResponse retVal = ((FdkwsPort)(this)).FdkChangeStateExecute(inValue);
            // Only the result field is returned; the response wrapper is not kept.
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateExecuteResponse> FdkwsPort.FdkChangeStateExecuteAsync(FdkChangeStateExecuteRequest request) {
            // Returns the channel's pending Task without waiting.
            return base.Channel.FdkChangeStateExecuteAsync(request);
        }
        
        /// <summary>
        /// Choosing this Task-returning overload and setting launchAsync are independent: the first
        /// controls how the client waits for the reply, the second is just a field sent inside the
        /// request.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateExecuteResponse> FdkChangeStateExecuteAsync(FdkChangeStateModel changeStateModel, FdkWorkflowDetail workflowDetail, bool oneOutcomeForAll, int vdocProcessingMode, bool allDocumentsMustSucceed, bool launchAsync, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateExecuteRequest inValue = new FdkChangeStateExecuteRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowDetail = workflowDetail;
            inValue.oneOutcomeForAll = oneOutcomeForAll;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.allDocumentsMustSucceed = allDocumentsMustSucceed;
            inValue.launchAsync = launchAsync;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateExecuteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateIsSingleDocumentInWorkflowResponse FdkwsPort.FdkChangeStateIsSingleDocumentInWorkflow(FdkChangeStateIsSingleDocumentInWorkflowRequest request) {
            // Synchronous forward to the channel.
            return base.Channel.FdkChangeStateIsSingleDocumentInWorkflow(request);
        }
        
        /// <summary>
        /// Returns the boolean result field of the reply for the given model, workflow
        /// configuration and vdocProcessingMode; the client adds no logic of its own, so the answer
        /// comes entirely from the service.
        /// </summary>
        public bool FdkChangeStateIsSingleDocumentInWorkflow(FdkChangeStateModel changeStateModel, string workflowConfigId, int vdocProcessingMode, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateIsSingleDocumentInWorkflowRequest inValue = new FdkChangeStateIsSingleDocumentInWorkflowRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowConfigId = workflowConfigId;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateIsSingleDocumentInWorkflowResponse retVal = ((FdkwsPort)(this)).FdkChangeStateIsSingleDocumentInWorkflow(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateIsSingleDocumentInWorkflowResponse> FdkwsPort.FdkChangeStateIsSingleDocumentInWorkflowAsync(FdkChangeStateIsSingleDocumentInWorkflowRequest request) {
            // Channel Task returned as is.
            return base.Channel.FdkChangeStateIsSingleDocumentInWorkflowAsync(request);
        }
        
        /// <summary>
        /// Async form; read result from the awaited response to get the boolean.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateIsSingleDocumentInWorkflowResponse> FdkChangeStateIsSingleDocumentInWorkflowAsync(FdkChangeStateModel changeStateModel, string workflowConfigId, int vdocProcessingMode, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateIsSingleDocumentInWorkflowRequest inValue = new FdkChangeStateIsSingleDocumentInWorkflowRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.workflowConfigId = workflowConfigId;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateIsSingleDocumentInWorkflowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateValidateResponse FdkwsPort.FdkChangeStateValidate(FdkChangeStateValidateRequest request) {
            // Blocks on the channel for the reply.
            return base.Channel.FdkChangeStateValidate(request);
        }
        
        /// <summary>
        /// Carries only the model, credentials and params, with no target state or workflow, and
        /// returns the reply's errors array unchanged.
        /// </summary>
        public string[] FdkChangeStateValidate(FdkChangeStateModel changeStateModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateValidateRequest inValue = new FdkChangeStateValidateRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateValidateResponse retVal = ((FdkwsPort)(this)).FdkChangeStateValidate(inValue);
            return retVal.errors;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateValidateResponse> FdkwsPort.FdkChangeStateValidateAsync(FdkChangeStateValidateRequest request) {
            // Passes the pending Task through.
            return base.Channel.FdkChangeStateValidateAsync(request);
        }
        
        /// <summary>
        /// Task-returning validate; errors is read by the caller after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateValidateResponse> FdkChangeStateValidateAsync(FdkChangeStateModel changeStateModel, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateValidateRequest inValue = new FdkChangeStateValidateRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateValidateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateRunPreconditionsResponse FdkwsPort.FdkChangeStateRunPreconditions(FdkChangeStateRunPreconditionsRequest request) {
            // Synchronous hand-off to the channel.
            return base.Channel.FdkChangeStateRunPreconditions(request);
        }
        
        /// <summary>
        /// Sends the model and target state and returns the errors array from the reply, with no
        /// filtering or interpretation here.
        /// </summary>
        public string[] FdkChangeStateRunPreconditions(FdkChangeStateModel changeStateModel, string nextState, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateRunPreconditionsRequest inValue = new FdkChangeStateRunPreconditionsRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.nextState = nextState;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateRunPreconditionsResponse retVal = ((FdkwsPort)(this)).FdkChangeStateRunPreconditions(inValue);
            return retVal.errors;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateRunPreconditionsResponse> FdkwsPort.FdkChangeStateRunPreconditionsAsync(FdkChangeStateRunPreconditionsRequest request) {
            // Channel Task returned unawaited.
            return base.Channel.FdkChangeStateRunPreconditionsAsync(request);
        }
        
        /// <summary>
        /// Async form of the precondition run; the caller reads errors from the response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateRunPreconditionsResponse> FdkChangeStateRunPreconditionsAsync(FdkChangeStateModel changeStateModel, string nextState, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateRunPreconditionsRequest inValue = new FdkChangeStateRunPreconditionsRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.nextState = nextState;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateRunPreconditionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkChangeStateGetRecipientQueriesResponse FdkwsPort.FdkChangeStateGetRecipientQueries(FdkChangeStateGetRecipientQueriesRequest request) {
            // Blocks on the channel for the reply.
            return base.Channel.FdkChangeStateGetRecipientQueries(request);
        }
        
        /// <summary>
        /// Takes document ids, a workflow configuration id and activityNum instead of a
        /// change-state model, and returns the reply's query field. activityNum is copied
        /// unchecked, so 0 or a negative number still reaches the service.
        /// </summary>
        public FdkUserQueries FdkChangeStateGetRecipientQueries(string[] ids, string workflowConfigId, int activityNum, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateGetRecipientQueriesRequest inValue = new FdkChangeStateGetRecipientQueriesRequest();
            inValue.ids = ids;
            inValue.workflowConfigId = workflowConfigId;
            inValue.activityNum = activityNum;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkChangeStateGetRecipientQueriesResponse retVal = ((FdkwsPort)(this)).FdkChangeStateGetRecipientQueries(inValue);
            return retVal.query;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkChangeStateGetRecipientQueriesResponse> FdkwsPort.FdkChangeStateGetRecipientQueriesAsync(FdkChangeStateGetRecipientQueriesRequest request) {
            // Returns the channel's pending Task.
            return base.Channel.FdkChangeStateGetRecipientQueriesAsync(request);
        }
        
        /// <summary>
        /// Async counterpart; the FdkUserQueries value sits in the response's query field.
        /// </summary>
        public System.Threading.Tasks.Task<FdkChangeStateGetRecipientQueriesResponse> FdkChangeStateGetRecipientQueriesAsync(string[] ids, string workflowConfigId, int activityNum, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkChangeStateGetRecipientQueriesRequest inValue = new FdkChangeStateGetRecipientQueriesRequest();
            inValue.ids = ids;
            inValue.workflowConfigId = workflowConfigId;
            inValue.activityNum = activityNum;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkChangeStateGetRecipientQueriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkReassignWorkGetFromUserQueriesResponse FdkwsPort.FdkReassignWorkGetFromUserQueries(FdkReassignWorkGetFromUserQueriesRequest request) {
            // Synchronous forward to the channel.
            return base.Channel.FdkReassignWorkGetFromUserQueries(request);
        }
        
        /// <summary>
        /// Needs only a docbase name plus credentials and params, and returns the queries field of
        /// the reply.
        /// </summary>
        public FdkUserQueries FdkReassignWorkGetFromUserQueries(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkGetFromUserQueriesRequest inValue = new FdkReassignWorkGetFromUserQueriesRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkReassignWorkGetFromUserQueriesResponse retVal = ((FdkwsPort)(this)).FdkReassignWorkGetFromUserQueries(inValue);
            return retVal.queries;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkReassignWorkGetFromUserQueriesResponse> FdkwsPort.FdkReassignWorkGetFromUserQueriesAsync(FdkReassignWorkGetFromUserQueriesRequest request) {
            // Channel Task passed through.
            return base.Channel.FdkReassignWorkGetFromUserQueriesAsync(request);
        }
        
        /// <summary>
        /// Async form; read queries from the awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<FdkReassignWorkGetFromUserQueriesResponse> FdkReassignWorkGetFromUserQueriesAsync(string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkGetFromUserQueriesRequest inValue = new FdkReassignWorkGetFromUserQueriesRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkReassignWorkGetFromUserQueriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkReassignWorkGetToUserQueriesResponse FdkwsPort.FdkReassignWorkGetToUserQueries(FdkReassignWorkGetToUserQueriesRequest request) {
            // Blocks on the channel for the reply.
            return base.Channel.FdkReassignWorkGetToUserQueries(request);
        }
        
        /// <summary>
        /// Keyed by a single work item id rather than a docbase, and returns the reply's queries
        /// field.
        /// </summary>
        public FdkUserQueries FdkReassignWorkGetToUserQueries(string workItemId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkGetToUserQueriesRequest inValue = new FdkReassignWorkGetToUserQueriesRequest();
            inValue.workItemId = workItemId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkReassignWorkGetToUserQueriesResponse retVal = ((FdkwsPort)(this)).FdkReassignWorkGetToUserQueries(inValue);
            return retVal.queries;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkReassignWorkGetToUserQueriesResponse> FdkwsPort.FdkReassignWorkGetToUserQueriesAsync(FdkReassignWorkGetToUserQueriesRequest request) {
            // Passes the pending Task through unchanged.
            return base.Channel.FdkReassignWorkGetToUserQueriesAsync(request);
        }
        
        /// <summary>
        /// Async form returning the whole response; the caller unwraps queries.
        /// </summary>
        public System.Threading.Tasks.Task<FdkReassignWorkGetToUserQueriesResponse> FdkReassignWorkGetToUserQueriesAsync(string workItemId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkGetToUserQueriesRequest inValue = new FdkReassignWorkGetToUserQueriesRequest();
            inValue.workItemId = workItemId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkReassignWorkGetToUserQueriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkReassignWorkGetTasksForUserResponse FdkwsPort.FdkReassignWorkGetTasksForUser(FdkReassignWorkGetTasksForUserRequest request) {
            // Synchronous hand-off to the channel.
            return base.Channel.FdkReassignWorkGetTasksForUser(request);
        }
        
        /// <summary>
        /// Sends a user name and a docbase name and returns the results array of display pairs from
        /// the reply as received.
        /// </summary>
        public FdkDataDisplayPair[] FdkReassignWorkGetTasksForUser(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkGetTasksForUserRequest inValue = new FdkReassignWorkGetTasksForUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkReassignWorkGetTasksForUserResponse retVal = ((FdkwsPort)(this)).FdkReassignWorkGetTasksForUser(inValue);
            return retVal.results;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkReassignWorkGetTasksForUserResponse> FdkwsPort.FdkReassignWorkGetTasksForUserAsync(FdkReassignWorkGetTasksForUserRequest request) {
            // Returns the channel's Task without waiting.
            return base.Channel.FdkReassignWorkGetTasksForUserAsync(request);
        }
        
        /// <summary>
        /// Async counterpart; the caller reads results after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<FdkReassignWorkGetTasksForUserResponse> FdkReassignWorkGetTasksForUserAsync(string userName, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkGetTasksForUserRequest inValue = new FdkReassignWorkGetTasksForUserRequest();
            inValue.userName = userName;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkReassignWorkGetTasksForUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkReassignWorkResponse FdkwsPort.FdkReassignWork(FdkReassignWorkRequest request) {
            // Blocks on the channel until the reassignment reply arrives.
            return base.Channel.FdkReassignWork(request);
        }
        
        /// <summary>
        /// Sends the object properties and docbase and returns nothing to the caller. Success is
        /// shown only by returning normally; a service fault or a communication failure reaches the
        /// caller as an exception from the channel.
        /// </summary>
        public void FdkReassignWork(FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkRequest inValue = new FdkReassignWorkRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkReassignWorkResponse retVal = ((FdkwsPort)(this)).FdkReassignWork(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkReassignWorkResponse> FdkwsPort.FdkReassignWorkAsync(FdkReassignWorkRequest request) {
            // Channel Task returned as is.
            return base.Channel.FdkReassignWorkAsync(request);
        }
        
        /// <summary>
        /// Unlike the void synchronous overload, this hands back a Task of the response, so
        /// awaiting it is how the caller observes completion or failure.
        /// </summary>
        public System.Threading.Tasks.Task<FdkReassignWorkResponse> FdkReassignWorkAsync(FdkServiceValueObject objectProperties, string docbase, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkReassignWorkRequest inValue = new FdkReassignWorkRequest();
            inValue.objectProperties = objectProperties;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkReassignWorkAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FdkInboxGetInboxTaskResponse FdkwsPort.FdkInboxGetInboxTask(FdkInboxGetInboxTaskRequest request) {
            // Synchronous forward to the channel.
            return base.Channel.FdkInboxGetInboxTask(request);
        }
        
        /// <summary>
        /// Looks up one inbox task by id and returns the reply's return field.
        /// </summary>
        public FdkInboxTask FdkInboxGetInboxTask(string taskId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkInboxGetInboxTaskRequest inValue = new FdkInboxGetInboxTaskRequest();
            inValue.taskId = taskId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            FdkInboxGetInboxTaskResponse retVal = ((FdkwsPort)(this)).FdkInboxGetInboxTask(inValue);
            // The @ prefix lets the C# keyword return be used as a field name on the response
            // type.
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FdkInboxGetInboxTaskResponse> FdkwsPort.FdkInboxGetInboxTaskAsync(FdkInboxGetInboxTaskRequest request) {
            // Returns the pending channel Task.
            return base.Channel.FdkInboxGetInboxTaskAsync(request);
        }
        
        public System.Threading.Tasks.Task<FdkInboxGetInboxTaskResponse> FdkInboxGetInboxTaskAsync(string taskId, FdkServiceCredentials credentials, FdkParam[] @params) {
            FdkInboxGetInboxTaskRequest inValue = new FdkInboxGetInboxTaskRequest();
            inValue.taskId = taskId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            return ((FdkwsPort)(this)).FdkInboxGetInboxTaskAsync(inValue);
        }
    }
}
