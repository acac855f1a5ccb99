/*
 * Each public method forwards one document or credential-list operation to a remote driver
 * service. It builds a fresh proxy from the repository factory, opens it when it is a WCF client
 * channel, and passes the logged-on user's credential along with the caller's arguments. On a
 * successful response it returns the result, stamping this repository's endpoint name on any
 * returned label or rendition. On failure it logs the service message and throws a
 * FaultException<DmsFault> carrying that message. Any exception is logged when error logging is
 * enabled and then rethrown, and the finally block hands any proxy that was created to CloseProxy,
 * so each call opens and closes its own proxy.
 */
using System.IO;
using System.Collections.Generic;
using System;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DMS.Cache.Interface;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        /// <summary>
        /// Asks the driver service to undo a check-out of the given document. Success returns
        /// nothing; a failed response becomes a FaultException&lt;DmsFault&gt; whose reason and
        /// DmsMessage are both the service's message.
        /// </summary>
        public virtual void DocumentUndoCheckOut(DmsDocument document)
        {
            // Declared before the try so the finally block can reach it. If Create throws, the
            // variable stays null and the close step is skipped.
            IDmsDriverService clientProxy = null;
            // The timer scope encloses the whole try/catch/finally, so the measured span covers
            // proxy creation, the remote call and CloseProxy, and it ends even when an exception
            // escapes.
            using (LogTimerFactory.DMSTimer(Log, "DocumentUndoCheckOut"))
            {
                try
                {
                    // A new proxy is created for every call and never stored in a field.
                    // Concurrent calls on the same repository therefore do not share a channel.
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // LoggedOnUser is sent as the caller identity on every service call in this
                    // class. The document is passed unchanged.
                    var response = clientProxy.DocumentUndoCheckOut(LoggedOnUser, document);
                    if (response.Success)
                    {
                        // The void operations have no result to inspect, so the Success flag alone
                        // decides between returning and faulting.
                        return;
                    }

                    // The failure message is logged here, before the fault is built. The catch
                    // block below logs the same failure again as an exception, so a failed
                    // response produces two error entries.
                    if (Log.IsErrorEnabled) Log.Error("DocumentUndoCheckOut failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    // Thrown inside the try, so it passes through the catch block, is logged there
                    // and is rethrown unchanged to the caller.
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentUndoCheckOut threw exception: ", ex);
                    // A bare throw keeps the original stack trace and exception type, so callers
                    // still receive the FaultException<DmsFault> or the transport exception as
                    // raised.
                    throw;
                }
                finally
                {
                    // Only a proxy that was actually created is closed. When the factory itself
                    // threw, there is nothing to release.
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver service to refresh the given document, with the same create, call, fault
        /// and close sequence as the undo check-out. No refreshed data is returned to the caller
        /// here.
        /// </summary>
        public virtual void DocumentRefresh(DmsDocument document)
        {
            IDmsDriverService clientProxy = null;
            // Timed under its own name, so log entries for this method can be told apart from the
            // other operations sharing the pattern.
            using (LogTimerFactory.DMSTimer(Log, "DocumentRefresh"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // The document object is handed to the service as is. Any refreshed state
                    // comes back only through whatever the service does to that argument.
                    var response = clientProxy.DocumentRefresh(LoggedOnUser, document);
                    if (response.Success)
                    {
                        // Success ends the call immediately. The finally block still runs and
                        // closes the proxy.
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("DocumentRefresh failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    // Failure is always reported as a typed fault rather than a false return or
                    // null, so callers must catch the exception to see the service message.
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentRefresh threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a document plus a string value into an ImplicitLabel through the driver
        /// service. On success it returns the service's label with DmsRepositoryName set to this
        /// repository's endpoint.
        /// </summary>
        public virtual ImplicitLabel DocumentToImplicitLabel(DmsDocument document, string value)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "DocumentToImplicitLabel"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // Both the document and value go to the service unchanged. Any checking of an
                    // empty or null value happens on the service side, not here.
                    var response = clientProxy.DocumentToImplicitLabel(LoggedOnUser, document, value);
                    if (response.Success)
                    {
                        // A successful response may carry a null Result. In that case no endpoint
                        // stamping is attempted and the caller receives null rather than an
                        // exception.
                        if (response.Result != null)
                        {
                            // Stamping EndPointName records which repository endpoint produced the
                            // label, so later calls can be routed back to the same one. For
                            // example, a repository whose EndPointName is "Main" returns a label
                            // with DmsRepositoryName "Main".
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("DocumentToImplicitLabel failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    // Reached only when Success is false. The returned label, if any, is discarded
                    // in favour of the fault.
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentToImplicitLabel threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a rendition of a document from file information, with the next-version choice
        /// and content type. The resulting DmsRendition is stamped with this repository's endpoint
        /// name.
        /// </summary>
        public virtual DmsRendition DocumentCreateRendition(DmsDocument document, DMS.Domain.FileInfo file, NextVersion nextVersion, DMS.Domain.ContentType contentType)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "DocumentCreateRendition"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // The file description, version choice and content type are forwarded
                    // unchanged as separate arguments. The request-object form is used only by the
                    // two stream-based variants below.
                    var response = clientProxy.DocumentCreateRendition(LoggedOnUser, document, file, nextVersion, contentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // The endpoint name is overwritten on the returned object, replacing
                            // any value the service set.
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        // A null Result on success is returned as null. Callers must check for it
                        // themselves.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("DocumentCreateRendition failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentCreateRendition threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a rendition from a stream together with a list of attributes. Unlike the earlier
        /// methods, all inputs travel in a single request object.
        /// </summary>
        public virtual DmsRendition DocumentCreateRenditionWithAttributes(DmsDocument document, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream bw, DMS.Domain.ContentType contentType)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "DocumentCreateRenditionWithAttributes"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // The credential goes into the request's cachedCredential field instead of a
                    // separate argument. The stream parameter bw is only placed in the request;
                    // this method neither reads, rewinds nor disposes it, so the caller keeps
                    // ownership.
                    var request = new DocumentCreateRenditionWithAttributesRequest() { Document = document, Attributes = attributes, NextVersion = nextVersion, Stream = bw, ContentType = contentType, cachedCredential = LoggedOnUser };
                    // The whole request object is the only argument, including the logged-on
                    // credential.
                    var response = clientProxy.DocumentCreateRenditionWithAttributes(request);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // The same endpoint stamping as the other rendition methods, so a
                            // rendition records its source repository whichever creation path
                            // produced it.
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("DocumentCreateRenditionWithAttributes failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    // A failure here leaves the caller's stream in whatever position the service
                    // left it. This method does not reset or close it.
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentCreateRenditionWithAttributes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Stream-based rendition creation without attributes. It uses the same request-object form
        /// and the same ownership rule for the stream.
        /// </summary>
        public virtual DmsRendition DocumentCreateRenditionWithStream(DmsDocument document, Stream stream, NextVersion nextVersion, DMS.Domain.ContentType contentType)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "DocumentCreateRenditionWithStream"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // Null attributes are not substituted: this request type simply has no
                    // Attributes field. The stream is forwarded as given, with LoggedOnUser placed
                    // in cachedCredential.
                    var request = new DocumentCreateRenditionWithStreamRequest() { Document = document, Stream = stream, NextVersion = nextVersion, ContentType = contentType, cachedCredential = LoggedOnUser };
                    var response = clientProxy.DocumentCreateRenditionWithStream(request);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        // Returns the stamped rendition, or null when the service reported success
                        // without a result.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("DocumentCreateRenditionWithStream failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentCreateRenditionWithStream threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Obtains a Stream from the driver service for a document and local path. The stream is
        /// returned exactly as the response supplies it.
        /// </summary>
        public virtual Stream DocumentGetDmsBinaryWriter(DmsDocument document, string localPath)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "DocumentGetDmsBinaryWriter"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // The local path is passed through untouched, with no existence or format
                    // check in this method.
                    var response = clientProxy.DocumentGetDmsBinaryWriter(LoggedOnUser, document, localPath);
                    if (response.Success)
                    {
                        // No endpoint name is stamped here: the result is a Stream, which has no
                        // DmsRepositoryName property. The finally block closes the proxy before
                        // the caller receives the stream.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("DocumentGetDmsBinaryWriter failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentGetDmsBinaryWriter threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Sends two credential lists to the driver service for an add-range operation. Nothing is
        /// returned, and any change to credentialList is up to the service.
        /// </summary>
        public virtual void CredentialListAddRange(IList<DmsCredential> credentialList, IList<DmsCredential> credentials)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CredentialListAddRange"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // Both lists are passed as given. Empty or null lists are not checked or
                    // short-circuited before the remote call.
                    var response = clientProxy.CredentialListAddRange(LoggedOnUser, credentialList, credentials);
                    if (response.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("CredentialListAddRange failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    // A failed add is reported only through the fault. The caller gets no
                    // partial-result indication.
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListAddRange threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Validates a credential against a credential list. It returns the service's verdict and
        /// passes the service's log entries back through the out parameter.
        /// </summary>
        public virtual bool CredentialListValidate(IList<DmsCredential> credentialList, ISecureCredential credential, out IList<ILogEntry> logs)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CredentialListValidate"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // The supplied credential is validated separately from LoggedOnUser, which
                    // only identifies the caller to the service.
                    var response = clientProxy.CredentialListValidate(LoggedOnUser, credentialList, credential);
                    if (response.Success)
                    {
                        // logs is assigned only on the success path. Every other path leaves by
                        // throwing, which satisfies C# definite assignment, so callers never see
                        // logs from a failed call.
                        logs = response.Logs;
                        // A false result here is a valid answer from the service, meaning the
                        // validation did not pass. It is distinct from a failed response, which
                        // throws.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("CredentialListValidate failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListValidate threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Asks whether the credential list grants the given right on a path. A successful response
        /// returns the service's true or false unchanged.
        /// </summary>
        public virtual bool CredentialListIsAllowed(IList<DmsCredential> credentialList, string path, DmsRights right)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CredentialListIsAllowed"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    var response = clientProxy.CredentialListIsAllowed(LoggedOnUser, credentialList, path, right);
                    if (response.Success)
                    {
                        // The permission answer is passed through with no local caching, so each
                        // check costs one proxy creation and one remote call.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowed failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowed threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the given right by volume and object ID instead of by path. The behaviour is
        /// otherwise identical to the path-based check.
        /// </summary>
        public virtual bool CredentialListIsAllowedWithObjectId(IList<DmsCredential> credentialList, string volume, string objectID, DmsRights right)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CredentialListIsAllowedWithObjectId"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    var response = clientProxy.CredentialListIsAllowedWithObjectId(LoggedOnUser, credentialList, volume, objectID, right);
                    if (response.Success)
                    {
                        // A false return means denied. A transport or service failure never
                        // appears as false, because it surfaces as an exception.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowedWithObjectId failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowedWithObjectId threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Path-based permission check that also sends an explicit credential alongside
        /// LoggedOnUser, so the service can judge a credential other than the caller's.
        /// </summary>
        public virtual bool CredentialListIsAllowedWithPath(IList<DmsCredential> credentialList, ISecureCredential credential, string path, DmsRights right)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CredentialListIsAllowedWithPath"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    var response = clientProxy.CredentialListIsAllowedWithPath(LoggedOnUser, credentialList, credential, path, right);
                    if (response.Success)
                    {
                        // The service's answer is returned unmodified. Failures throw, as in the
                        // other permission checks.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowedWithPath failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowedWithPath threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Object-ID permission check with an explicit credential. It combines the volume and
        /// object-ID addressing with the extra credential argument.
        /// </summary>
        public virtual bool CredentialListIsAllowedWithCredential(IList<DmsCredential> credentialList, ISecureCredential credential, string volume, string objectID, DmsRights right)
        {
            IDmsDriverService clientProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CredentialListIsAllowedWithCredential"))
            {
                try
                {
                    clientProxy = this.DmsRepositoryFactory.Create();
                    (clientProxy as IClientChannel)?.Open();

                    // Argument order follows the service signature: caller credential, list,
                    // explicit credential, volume, object ID, then right. Swapping volume and
                    // objectID compiles, since both are strings, but addresses a different object.
                    var response = clientProxy.CredentialListIsAllowedWithCredential(LoggedOnUser, credentialList, credential, volume, objectID, right);
                    if (response.Success)
                    {
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowedWithCredential failed: " + response.Message);
                    var reason = new FaultReason(response.Message);
                    var fault = new DmsFault() { DmsMessage = response.Message };
                    throw new FaultException<DmsFault>(fault, reason);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CredentialListIsAllowedWithCredential threw exception: ", ex);
                    // Rethrown unchanged after logging, like every method here. This method adds
                    // no retry or fallback.
                    throw;
                }
                finally
                {
                    if (clientProxy != null)
                    {
                        CloseProxy(clientProxy);
                    }
                }
            }
        }
    }
}
