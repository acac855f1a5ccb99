/*
 * Gives callers synchronous and asynchronous access to the check-in, checkout, content, rendition,
 * ticket, status and state-change operations of the FdkwsPort service, through one client class
 * derived from ClientBase<FdkwsPort>. Each operation follows the same path: a flat overload copies
 * its arguments into a freshly built request object, calls the explicit interface member, and that
 * member forwards the request to base.Channel. The synchronous overloads then pick one member out
 * of the reply, while the asynchronous ones hand back the channel's task. The only state the calls
 * share is the channel held by the base class; credentials and @params are never stored and must
 * be supplied on every call.
 */
namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    public partial class FdkwsPortClient : System.ServiceModel.ClientBase<FdkwsPort>, FdkwsPort {
        
        /// <summary>
        /// Synchronous checkout that returns the content as a binary attachment rather than inline.
        /// It copies the four arguments into one request message and hands back only the
        /// checkoutReturnMtom member of the reply. Whatever the service leaves out of that member
        /// comes back as null, because no check is made here.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutReturnMtom FdkCheckoutMtom(string objectId, bool getContent, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // A new request object is created on every call, so two calls on the same client never
            // share message state; only the underlying channel is common to them.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomRequest();
            // objectId is copied without any check, so a null or empty id reaches the service
            // unchanged and any rejection comes back from the service rather than as an argument
            // exception here.
            inValue.objectId = objectId;
            // getContent is a plain bool and therefore always has a value, so false is sent
            // explicitly rather than being left out of the message.
            inValue.getContent = getContent;
            // Credentials travel inside each request message instead of being kept on the client,
            // so a caller that switches users simply passes different credentials on the next
            // call.
            inValue.credentials = credentials;
            // The @ prefix lets the C# keyword params serve as an ordinary identifier; this is a
            // normal array argument, not a variable-length parameter list, so callers pass an
            // array or null.
            inValue.@params = @params;
            // The cast to FdkwsPort is required. The overload that takes the request message is
            // implemented explicitly, so it cannot be called through the class type. Without the
            // cast, the call resolves to this four-argument overload and fails to compile. The
            // same pattern is used by every wrapper below.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCheckoutMtom(inValue);
            // Only this one member leaves the method; anything else the reply carries is discarded
            // here, so a caller that needs more must use the request-message overload instead.
            return retVal.checkoutReturnMtom;
        }
        
        /// <summary>
        /// Each explicit interface member is a straight pass-through to base.Channel. The attribute
        /// hides it from IntelliSense, so callers normally use the flattened overload next to it.
        /// The first use of Channel opens the underlying channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCheckoutMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomRequest request) {
            // The request object goes to the channel exactly as the caller built it; nothing is
            // copied, defaulted or validated on the way.
            return base.Channel.FdkCheckoutMtomAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous form, the async wrappers return a Task of the whole response
        /// message and not the unwrapped member. Callers must read checkoutReturnMtom from the
        /// result themselves. Exceptions from the call surface when the task is awaited, not when
        /// this method returns.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomResponse> FdkCheckoutMtomAsync(string objectId, bool getContent, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Fills the request exactly as the synchronous overload does; when a field is added to
            // or removed from the message, both assignment blocks must change together.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckoutMtomRequest();
            inValue.objectId = objectId;
            inValue.getContent = getContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // The channel's task is returned without being awaited, so no continuation runs in
            // this class, and the caller alone decides when the exchange is observed.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCheckoutMtomAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the check-in options query; it only forwards to the channel,
        /// which is why callers normally reach it through the flat overload below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetCheckinOperationOptions(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsRequest request) {
            // The response handed back here still wraps checkinOperationOptions, which the flat
            // overload extracts.
            return base.Channel.FdkGetCheckinOperationOptions(request);
        }
        
        /// <summary>
        /// Fetches the check-in options for one object before a check-in. Only the
        /// checkinOperationOptions member of the reply is returned.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinOperationOptions FdkGetCheckinOperationOptions(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Only the object id, credentials and parameters are sent; this query takes no
            // version, log entry or content.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetCheckinOperationOptions(inValue);
            // The options come back as received. FdkCheckin takes no options argument, so callers
            // who act on them must do so themselves before calling it.
            return retVal.checkinOperationOptions;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the options query; the task completes with the whole
        /// response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetCheckinOperationOptionsAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsRequest request) {
            // Forwarded unchanged; faults surface when the task is awaited.
            return base.Channel.FdkGetCheckinOperationOptionsAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form of the options query. The caller reads checkinOperationOptions
        /// from the completed response, whereas the synchronous overload does that step itself.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsResponse> FdkGetCheckinOperationOptionsAsync(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetCheckinOperationOptionsRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited, in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetCheckinOperationOptionsAsync(inValue);
        }
        
        /// <summary>
        /// Pass-through for the inline check-in. Faults raised by the service come out of this call
        /// as exceptions. After a communication failure the client is left faulted and must be
        /// aborted and replaced rather than reused.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCheckin(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinRequest request) {
            // The request goes through untouched; the newId that the flat overload returns is
            // still inside the response returned here.
            return base.Channel.FdkCheckin(request);
        }
        
        /// <summary>
        /// Checks in with the content carried inside contentData. The returned string is the newId
        /// member of the reply, which can differ from objectId, so callers should keep using the
        /// returned value. retainLock is passed through unchanged; what it does is decided by the
        /// service.
        /// </summary>
        public string FdkCheckin(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinVersion version, string logEntry, bool retainLock, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceValueObject properties, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Each assignment below sets a separate field of the new request, so their order has
            // no effect on what is sent.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinRequest();
            // objectId names the object being checked in. It is never compared with the id that
            // comes back.
            inValue.objectId = objectId;
            // version is the caller's FdkCheckinVersion value; no default is chosen here, so the
            // caller must always decide it.
            inValue.version = version;
            // logEntry is forwarded as it is, including null or an empty string.
            inValue.logEntry = logEntry;
            inValue.retainLock = retainLock;
            // properties is a single FdkServiceValueObject; nothing here merges, filters or
            // validates its values before sending.
            inValue.properties = properties;
            // Here the content travels inside contentData, whereas FdkCheckinMtom additionally
            // takes a separate byte array for the attachment.
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives. If the service faults, the exception leaves from
            // this line and newId is never read.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCheckin(inValue);
            // Example: a caller that passes id A and receives B should store B over A. The
            // comparison and the replacement are left entirely to the caller.
            return retVal.newId;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the inline check-in; the task yields the full
        /// FdkCheckinResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCheckinAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkCheckinAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form of the inline check-in. Unlike the synchronous overload, it
        /// leaves reading newId to the caller once the task completes.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinResponse> FdkCheckinAsync(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinVersion version, string logEntry, bool retainLock, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceValueObject properties, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinRequest();
            inValue.objectId = objectId;
            inValue.version = version;
            inValue.logEntry = logEntry;
            inValue.retainLock = retainLock;
            inValue.properties = properties;
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Because the task is returned unawaited, a caller that never awaits it has no way of
            // learning that a check-in failed.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCheckinAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the attachment check-in; it forwards the request to the
        /// channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCheckinMtom(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomRequest request) {
            // The response returned here holds the newId that the flat overload extracts.
            return base.Channel.FdkCheckinMtom(request);
        }
        
        /// <summary>
        /// Check-in variant whose bytes travel as an MTOM attachment in content, next to the
        /// contentData description. Both fields are set independently. A null content array is sent
        /// as it is; no substitution happens here.
        /// </summary>
        public string FdkCheckinMtom(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinVersion version, string logEntry, bool retainLock, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceValueObject properties, byte[] content, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Carries the same fields as the inline check-in plus content; keep the two request
            // builders consistent when the message contract changes.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomRequest();
            inValue.objectId = objectId;
            inValue.version = version;
            inValue.logEntry = logEntry;
            inValue.retainLock = retainLock;
            inValue.properties = properties;
            // The byte array is assigned by reference. Changing it before the message is
            // serialized changes what is sent.
            inValue.content = content;
            // contentData still accompanies the attachment. Neither field is derived from the
            // other here, so the caller must supply both.
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the service replies; faults raised by the service surface from this
            // line as exceptions.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCheckinMtom(inValue);
            // Follows the same return rule as the inline check-in: the reply's newId is returned,
            // not objectId.
            return retVal.newId;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the attachment check-in.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCheckinMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomRequest request) {
            // Forwarded unchanged; the channel's task is returned directly.
            return base.Channel.FdkCheckinMtomAsync(request);
        }
        
        /// <summary>
        /// Async form of the attachment check-in. The task yields the full response, and newId must
        /// be taken from it.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomResponse> FdkCheckinMtomAsync(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinVersion version, string logEntry, bool retainLock, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceValueObject properties, byte[] content, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Builds the same nine-field request as the synchronous attachment check-in.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCheckinMtomRequest();
            inValue.objectId = objectId;
            inValue.version = version;
            inValue.logEntry = logEntry;
            inValue.retainLock = retainLock;
            inValue.properties = properties;
            // As in the synchronous form, the array is shared with the caller, so its bytes should
            // stay unchanged until the task has completed.
            inValue.content = content;
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited; newId is read from the response once the caller awaits the task.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCheckinMtomAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of cancel-checkout; it forwards the request to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCancelCheckout(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutRequest request) {
            // Forwarded without inspection; the response still wraps resultId.
            return base.Channel.FdkCancelCheckout(request);
        }
        
        /// <summary>
        /// Releases a checkout without storing new content. The reply's resultId is returned as a
        /// plain string and is not interpreted here.
        /// </summary>
        public string FdkCancelCheckout(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Only the id, credentials and parameters are sent; a cancel carries no content,
            // version or log entry.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; a fault from the service is thrown here, before
            // resultId is read.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCancelCheckout(inValue);
            // resultId is returned whether or not it equals objectId; it is never compared with
            // the id that was sent.
            return retVal.resultId;
        }
        
        /// <summary>
        /// Asynchronous pass-through for cancel-checkout.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkCancelCheckoutAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkCancelCheckoutAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat cancel. The task yields the whole response, so resultId must be read
        /// from it.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutResponse> FdkCancelCheckoutAsync(string objectId, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkCancelCheckoutRequest();
            inValue.objectId = objectId;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited, so a failed cancel is only seen by awaiting the task.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkCancelCheckoutAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the annotation post-data query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetAnnotationServerPostData(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataRequest request) {
            // Forwarded unchanged; the response wraps the single results object.
            return base.Channel.FdkGetAnnotationServerPostData(request);
        }
        
        /// <summary>
        /// Parameter is a single id. The reply member is called results but holds one
        /// FdkAnnotationServerPostData, not an array.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkAnnotationServerPostData FdkGetAnnotationServerPostData(string id, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // This request names its key id rather than objectId, unlike the checkout and check-in
            // requests above; keep that field name when editing.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetAnnotationServerPostData(inValue);
            // The single object is returned directly; nothing wraps it in or unpacks it from an
            // array.
            return retVal.results;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the annotation post-data query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetAnnotationServerPostDataAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkGetAnnotationServerPostDataAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form. The caller reads results from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataResponse> FdkGetAnnotationServerPostDataAsync(string id, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetAnnotationServerPostDataRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetAnnotationServerPostDataAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the batch content-info query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetContentInfo(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoRequest request) {
            // Forwarded unchanged; the response wraps the results array.
            return base.Channel.FdkGetContentInfo(request);
        }
        
        /// <summary>
        /// Takes an array of ids and returns the results array from the reply as received. The
        /// client neither checks nor reorders it, so any matching of entries to ids rests on the
        /// service's ordering. An empty or null id array is sent unchanged.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentInfo[] FdkGetContentInfo(string[] id, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // The id array is placed in the request by reference, not copied, so the request and
            // the caller hold the same array.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // All ids travel in one round trip. A fault for the batch surfaces here as a single
            // exception, and no partial result is returned.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetContentInfo(inValue);
            // Example: sending three ids returns whatever array the service sends back. Its length
            // is never compared with three here.
            return retVal.results;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the content-info query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetContentInfoAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkGetContentInfoAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form of the batch query; results is read from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoResponse> FdkGetContentInfoAsync(string[] id, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentInfoRequest();
            inValue.id = id;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetContentInfoAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the inline content fetch.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetContent(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentRequest request) {
            // Forwarded unchanged; the response wraps the results array.
            return base.Channel.FdkGetContent(request);
        }
        
        /// <summary>
        /// Inline content fetch for several items at once. The contentData array describes what to
        /// fetch and is sent as given. The returned array is the service's results and is not the
        /// same array instance that was passed in.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] FdkGetContent(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // FdkContentData serves as both input and output type here: the array sent describes
            // what to fetch, and the array received carries the content.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentRequest();
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // One call covers every descriptor in the array. Nothing here retries an individual
            // item.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetContent(inValue);
            // The service's results array is returned as received, with no count check against the
            // descriptors sent.
            return retVal.results;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the inline fetch.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetContentAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkGetContentAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form of the inline fetch; results is read from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentResponse> FdkGetContentAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentRequest();
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetContentAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the attachment fetch.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetContentMtom(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomRequest request) {
            // Forwarded unchanged; the response wraps an array of FdkGetContentReturnMtom.
            return base.Channel.FdkGetContentMtom(request);
        }
        
        /// <summary>
        /// Attachment-based fetch. It takes the same FdkContentData descriptors as the inline
        /// fetch, but each result is an FdkGetContentReturnMtom carrying its own binary part.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentReturnMtom[] FdkGetContentMtom(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // The request holds the same three values as the inline fetch; only the request and
            // response types differ.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomRequest();
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; a fault for the whole batch surfaces here.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetContentMtom(inValue);
            // Returned as received, with no reordering or length check.
            return retVal.results;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the attachment fetch.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetContentMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkGetContentMtomAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form of the attachment fetch; results is read from the completed
        /// response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomResponse> FdkGetContentMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetContentMtomRequest();
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetContentMtomAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the inline store.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkSetContent(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentRequest request) {
            // Forwarded unchanged; the response returned here is what the flat overload later
            // drops.
            return base.Channel.FdkSetContent(request);
        }
        
        /// <summary>
        /// Returns nothing. The response object is received and then discarded, so success is
        /// signalled only by the absence of an exception. Keep the call even though retVal is
        /// unused, because it is what sends the request.
        /// </summary>
        public void FdkSetContent(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // The item type is the same FdkContentData used by FdkGetContent, but here each item
            // carries the content to be stored rather than a description of what to fetch.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentRequest();
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // retVal is deliberately unused. The synchronous call still blocks until the reply
            // arrives, so faults from the service are raised here.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkSetContent(inValue);
        }
        
        /// <summary>
        /// Asynchronous pass-through for the inline store.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkSetContentAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkSetContentAsync(request);
        }
        
        /// <summary>
        /// Async store. The task completes with an FdkSetContentResponse that carries no value the
        /// synchronous form exposes. Awaiting it is still needed for faults to be observed.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentResponse> FdkSetContentAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkContentData[] contentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Builds the same request as the synchronous store.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentRequest();
            inValue.contentData = contentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited; nothing here observes the outcome, so that is left to whoever
            // awaits the task.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkSetContentAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the attachment store.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkSetContentMtom(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomRequest request) {
            // Forwarded unchanged; the response is returned whole.
            return base.Channel.FdkSetContentMtom(request);
        }
        
        /// <summary>
        /// Attachment store. It takes FdkSetContentDataMtom items, not FdkContentData, and the
        /// request field is named setContentData instead of contentData. Like the inline store, it
        /// discards the response.
        /// </summary>
        public void FdkSetContentMtom(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentDataMtom[] setContentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // setContentData holds the FdkSetContentDataMtom items; the other two fields match
            // every other request in this class.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomRequest();
            inValue.setContentData = setContentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the service replies, so faults surface here even though the response is
            // then dropped.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkSetContentMtom(inValue);
        }
        
        /// <summary>
        /// Asynchronous pass-through for the attachment store.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkSetContentMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkSetContentMtomAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat attachment store; the task must be awaited before a failure can be
        /// observed.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomResponse> FdkSetContentMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentDataMtom[] setContentData, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkSetContentMtomRequest();
            inValue.setContentData = setContentData;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkSetContentMtomAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the inline rendition request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkViewContent(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentRequest request) {
            // Forwarded unchanged; the response wraps a single FdkViewContentData.
            return base.Channel.FdkViewContent(request);
        }
        
        /// <summary>
        /// Requests a rendition of one object in requestedFormat, with requestedPageModifier passed
        /// through as it is. When returnContent is false the service decides what the data holds.
        /// The client forwards the flag and does not check the result.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentData FdkViewContent(string objectId, string requestedFormat, string requestedPageModifier, bool returnContent, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // requestedFormat and requestedPageModifier are plain strings that are forwarded
            // without any parsing, so an empty or unknown value is handled only by the service.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentRequest();
            inValue.objectId = objectId;
            inValue.requestedFormat = requestedFormat;
            inValue.requestedPageModifier = requestedPageModifier;
            // returnContent is always sent with a value, whether true or false.
            inValue.returnContent = returnContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; faults from the service surface here.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkViewContent(inValue);
            // The single results object is returned; no other member of the reply is exposed.
            return retVal.results;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the inline rendition request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkViewContentAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkViewContentAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form; results is read from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentResponse> FdkViewContentAsync(string objectId, string requestedFormat, string requestedPageModifier, bool returnContent, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentRequest();
            inValue.objectId = objectId;
            inValue.requestedFormat = requestedFormat;
            inValue.requestedPageModifier = requestedPageModifier;
            inValue.returnContent = returnContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkViewContentAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the attachment rendition request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkViewContentMtom(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomRequest request) {
            // Forwarded unchanged; the response wraps a single FdkViewContentDataMtom.
            return base.Channel.FdkViewContentMtom(request);
        }
        
        /// <summary>
        /// Same inputs as FdkViewContent, but the reply is an FdkViewContentDataMtom with the
        /// content as an attachment. The two forms are not interchangeable at the type level.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentDataMtom FdkViewContentMtom(string objectId, string requestedFormat, string requestedPageModifier, bool returnContent, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Fills the same six fields as FdkViewContent, but into the Mtom request type.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomRequest();
            inValue.objectId = objectId;
            inValue.requestedFormat = requestedFormat;
            inValue.requestedPageModifier = requestedPageModifier;
            inValue.returnContent = returnContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkViewContentMtom(inValue);
            // Returned as received; nothing converts it to the inline FdkViewContentData type.
            return retVal.results;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the attachment rendition request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkViewContentMtomAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkViewContentMtomAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form; results is read from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomResponse> FdkViewContentMtomAsync(string objectId, string requestedFormat, string requestedPageModifier, bool returnContent, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkViewContentMtomRequest();
            inValue.objectId = objectId;
            inValue.requestedFormat = requestedFormat;
            inValue.requestedPageModifier = requestedPageModifier;
            inValue.returnContent = returnContent;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkViewContentMtomAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the ticket request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetMultiUseTicket(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketRequest request) {
            // Forwarded unchanged; the response wraps multiUseTicket.
            return base.Channel.FdkGetMultiUseTicket(request);
        }
        
        /// <summary>
        /// Asks for a ticket on the named docbase and returns the multiUseTicket string exactly as
        /// received. Ticket values are credentials in practice, so avoid logging them.
        /// </summary>
        public string FdkGetMultiUseTicket(string docbase, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // docbase is forwarded as given, without any check, so a null or unknown value is
            // handled only by the service.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; a fault is thrown before any ticket is read.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetMultiUseTicket(inValue);
            // The string is neither cached nor attached to the client, so later calls still need
            // their own credentials argument.
            return retVal.multiUseTicket;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the ticket request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkGetMultiUseTicketAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkGetMultiUseTicketAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form; the caller reads multiUseTicket from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketResponse> FdkGetMultiUseTicketAsync(string docbase, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkGetMultiUseTicketRequest();
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkGetMultiUseTicketAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of the status change.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStatus(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusRequest request) {
            // Forwarded unchanged; the response wraps newId.
            return base.Channel.FdkChangeStatus(request);
        }
        
        /// <summary>
        /// Changes the status of a single id. It returns newId from the reply, which callers should
        /// use in place of the id they passed, in the same way as check-in.
        /// </summary>
        public string FdkChangeStatus(string id, string newStatus, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // newStatus is a free string rather than an enum, so a misspelled status is not caught
            // here and is left to the service.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusRequest();
            inValue.id = id;
            inValue.newStatus = newStatus;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; faults from the service surface here.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStatus(inValue);
            // Example: changing the status of id A may return B, and later calls should then use
            // B.
            return retVal.newId;
        }
        
        /// <summary>
        /// Asynchronous pass-through for the status change.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStatusAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkChangeStatusAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form; newId is read from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusResponse> FdkChangeStatusAsync(string id, string newStatus, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStatusRequest();
            inValue.id = id;
            inValue.newStatus = newStatus;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStatusAsync(inValue);
        }
        
        /// <summary>
        /// The method name FdkChangeStateInitModel maps to request and response types named
        /// GetChangeStateModel. Any rename must change the interface member, not the message types.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateInitModel(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelRequest request) {
            // Forwarded unchanged; the response wraps the initial changeStateModel.
            return base.Channel.FdkChangeStateInitModel(request);
        }
        
        /// <summary>
        /// Starts a state-change model for a set of ids. workflowMode and docbase are sent
        /// unchanged, and the int is not range-checked here. The returned model is what the later
        /// AddDocuments and AddRelatedDocuments calls expect as their changeStateModel argument.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel FdkChangeStateInitModel(string[] ids, int workflowMode, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // The request type is the GetChangeStateModel message even though the method is named
            // InitModel.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelRequest();
            // The ids array is placed in the request by reference, not copied.
            inValue.ids = ids;
            // workflowMode is sent exactly as the int given, including zero or negative values.
            inValue.workflowMode = workflowMode;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; a fault means no model is returned.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStateInitModel(inValue);
            // This model is the starting value for the later add-to-model calls, and each of those
            // returns a replacement.
            return retVal.changeStateModel;
        }
        
        /// <summary>
        /// Asynchronous pass-through for model initialisation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateInitModelAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkChangeStateInitModelAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form; changeStateModel is read from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelResponse> FdkChangeStateInitModelAsync(string[] ids, int workflowMode, string docbase, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateGetChangeStateModelRequest();
            inValue.ids = ids;
            inValue.workflowMode = workflowMode;
            inValue.docbase = docbase;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStateInitModelAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of adding documents to a state-change model.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateAddDocumentsToModel(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelRequest request) {
            // Forwarded unchanged; the response carries the updated model.
            return base.Channel.FdkChangeStateAddDocumentsToModel(request);
        }
        
        /// <summary>
        /// Takes an existing model and returns the reply's model member. Callers must carry that
        /// returned instance forward, because this method does not update the one passed in.
        /// vdocProcessingMode is an unchecked int.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel FdkChangeStateAddDocumentsToModel(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel changeStateModel, string[] ids, int vdocProcessingMode, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Each call sends the whole model together with the new ids, so the model travels in
            // both directions on every step.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelRequest();
            // The model argument is placed into the request as given; the result comes back in the
            // reply.
            inValue.changeStateModel = changeStateModel;
            inValue.ids = ids;
            // vdocProcessingMode is forwarded as a plain int.
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; after a fault the caller's previous model is the
            // last one it holds.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStateAddDocumentsToModel(inValue);
            // The reply member here is named model, not changeStateModel as in the init call.
            return retVal.model;
        }
        
        /// <summary>
        /// Asynchronous pass-through for adding documents.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateAddDocumentsToModelAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkChangeStateAddDocumentsToModelAsync(request);
        }
        
        /// <summary>
        /// Asynchronous flat form; the updated model is read from the model member of the completed
        /// response.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelResponse> FdkChangeStateAddDocumentsToModelAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel changeStateModel, string[] ids, int vdocProcessingMode, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddDocumentsToModelRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.ids = ids;
            inValue.vdocProcessingMode = vdocProcessingMode;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStateAddDocumentsToModelAsync(inValue);
        }
        
        /// <summary>
        /// Explicit implementation of adding related documents to a state-change model.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateAddRelatedDocumentsToModel(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelRequest request) {
            // Forwarded unchanged; the response carries the updated model.
            return base.Channel.FdkChangeStateAddRelatedDocumentsToModel(request);
        }
        
        /// <summary>
        /// Adds the documents related to one id through relationName. Like the other model steps,
        /// it returns a new model from the reply, which must replace the caller's copy.
        /// </summary>
        public VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel FdkChangeStateAddRelatedDocumentsToModel(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel changeStateModel, string id, string relationName, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // It takes a single id rather than an array, together with the name of the relation to
            // follow.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.id = id;
            // relationName is forwarded as a string without any check.
            inValue.relationName = relationName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Blocks until the reply arrives; faults from the service surface here.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelResponse retVal = ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStateAddRelatedDocumentsToModel(inValue);
            // Uses the member name model, the same name as the add-documents reply.
            return retVal.model;
        }
        
        /// <summary>
        /// Asynchronous pass-through for adding related documents.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelResponse> VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateAddRelatedDocumentsToModelAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelRequest request) {
            // Forwarded unchanged to the channel.
            return base.Channel.FdkChangeStateAddRelatedDocumentsToModelAsync(request);
        }
        
        /// <summary>
        /// Async form. The task yields the whole response, and the updated model must be read from
        /// its model member.
        /// </summary>
        public System.Threading.Tasks.Task<VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelResponse> FdkChangeStateAddRelatedDocumentsToModelAsync(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateModel changeStateModel, string id, string relationName, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkServiceCredentials credentials, VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkParam[] @params) {
            // Builds the same request as the synchronous overload.
            global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelRequest inValue = new global::VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddRelatedDocumentsToModelRequest();
            inValue.changeStateModel = changeStateModel;
            inValue.id = id;
            inValue.relationName = relationName;
            inValue.credentials = credentials;
            inValue.@params = @params;
            // Returned unawaited in the same way as the other asynchronous wrappers.
            return ((VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort)(this)).FdkChangeStateAddRelatedDocumentsToModelAsync(inValue);
        }
        
        /// <summary>
        /// Pass-through for adding virtual children to a state-change model. The same faulting
        /// rules apply as for the other channel calls.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddVirtualChildrenToModelResponse VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkwsPort.FdkChangeStateAddVirtualChildrenToModel(VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService.FdkChangeStateAddVirtualChildrenToModelRequest request) {
            // The response is returned whole, and the caller reads the updated model from it.
            return base.Channel.FdkChangeStateAddVirtualChildrenToModel(request);
        }
    }
}
