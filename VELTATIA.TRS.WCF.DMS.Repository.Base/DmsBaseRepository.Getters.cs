/*
 * Wraps a set of read-only queries to a remote DMS driver service, each turning the service's
 * response object into a plain value or a fault. Every getter follows the same path: it opens a
 * timing scope, gets a new proxy from DmsRepositoryFactory.Create(), opens it when it is a WCF
 * client channel, calls the matching service operation with LoggedOnUser, and returns Result when
 * Success is set. An unsuccessful response is logged and raised as FaultException<DmsFault>. Any
 * exception is logged and rethrown unchanged. Each call builds its own proxy and closes it through
 * CloseProxy in a finally block, so no channel outlives one call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VELTATIA.TRS.Common.Configuration;
using log4net;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Interface;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region IDmsRepository.Getters 

        /// <summary>
        /// Returns the invalid name characters reported by the driver service as the list held by
        /// the response; nothing here copies or filters it.
        /// </summary>
        public virtual IList<char> GetInvalidNameChars()
        {
            // Declared outside the try so the finally block can see it; it stays null if creating
            // the proxy fails.
            IDmsDriverService proxy = null;

            // The timer scope encloses the whole try/finally, so the measured time covers proxy
            // creation, the remote call and channel cleanup, and the timer is disposed only after
            // the finally block has run.
            using (LogTimerFactory.DMSTimer(Log, "GetInvalidNameChars"))
            {
                try
                {
                    // A new proxy is built for every call. Only a proxy that is also an
                    // IClientChannel is opened explicitly; any other proxy is used as returned.
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // LoggedOnUser goes with the request, so the service answers for the current
                    // user's session.
                    ListCharResponse response = proxy.GetInvalidNameChars(LoggedOnUser);

                    // On success the value is returned at once, and the finally block still closes
                    // the proxy before control reaches the caller.
                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetInvalidNameChars failed: " + response.Message);

                    // The response message is placed both in the DmsFault detail and in the
                    // FaultReason, so callers can read it from either the typed fault or the plain
                    // reason text.
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // The catch also receives the FaultException thrown just above, so a failed
                    // response is logged twice: once as "failed" and once as "threw exception".
                    if (Log.IsErrorEnabled)
                        Log.Error("GetInvalidNameChars threw exception: ", ex);

                    // A bare throw rethrows the same exception object with its original stack
                    // trace, so callers see the fault or transport error itself, not a wrapper.
                    throw;
                }
                finally
                {
                    // Proxy stays null when Create throws, so cleanup must skip it. The channel is
                    // closed, or aborted when faulted, before it is disposed; a proxy that is not an
                    // IClientChannel is only disposed.
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the characters the driver service rejects in file names. It follows the same
        /// create, open, call, check and close sequence as GetInvalidNameChars.
        /// </summary>
        public virtual IList<char> GetInvalidFileNameChars()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetInvalidFileNameChars"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // The list comes straight from the service response. An unsuccessful response
                    // turns into a FaultException carrying the service message.
                    ListCharResponse response = proxy.GetInvalidFileNameChars(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetInvalidFileNameChars failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetInvalidFileNameChars threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the characters the driver service rejects in folder names. It uses the same
        /// per-call proxy lifetime and error handling as the other getters.
        /// </summary>
        public virtual IList<char> GetInvalidFolderNameChars()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetInvalidFolderNameChars"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // Only Success decides the outcome here. When Success is false, Result is not
                    // read.
                    ListCharResponse response = proxy.GetInvalidFolderNameChars(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetInvalidFolderNameChars failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetInvalidFolderNameChars threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Asks the driver service whether document types are supported and returns the flag. A
        /// false Success raises a fault, not a false result.
        /// </summary>
        public virtual bool GetCanSupportDocumentType()
        {

            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetCanSupportDocumentType"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // A BoolResponse with Success set returns its Result as is, so false here
                    // means the service reported no support.
                    BoolResponse response = proxy.GetCanSupportDocumentType(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportDocumentType failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportDocumentType threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the service's attribute-support flag. Callers get either true or false from a
        /// successful response, or an exception.
        /// </summary>
        public virtual bool GetCanSupportAttribute()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetCanSupportAttribute"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    BoolResponse response = proxy.GetCanSupportAttribute(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportAttribute failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportAttribute threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns whether the driver service reports version support. Transport errors and
        /// unsuccessful responses both reach the caller as exceptions after being logged.
        /// </summary>
        public virtual bool GetCanSupportVersion()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetCanSupportVersion"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    BoolResponse response = proxy.GetCanSupportVersion(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportVersion failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportVersion threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Fetches the DMS credentials for the logged-on user and tags each one with this
        /// repository's EndPointName before returning them.
        /// </summary>
        public virtual IList<DmsCredential> GetDmsCredentials()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetDmsCredentials"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    ListDmsCredentialResponse response = proxy.GetDmsCredentials(LoggedOnUser);

                    // Only on success are the credentials changed: each DmsRepositoryName is set
                    // to EndPointName, so callers can tell which endpoint the credentials came
                    // from.
                    if (response.Success)
                    {
                        //Add the driver name to the credential.
                        foreach (DmsCredential dmsCredential in response.Result)
                            dmsCredential.DmsRepositoryName = this.EndPointName;

                        // The returned list is the response's own list, holding the same
                        // credential objects that were just updated in place.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsCredentials failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsCredentials threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the crypto provider data the service supplies for the logged-on user. The object
        /// is passed through as the ICryptoProviderData interface without changes.
        /// </summary>
        public virtual ICryptoProviderData GetCryptoProviderData()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetCryptoProviderData"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // The result type is the response's ICryptoProviderData. No checking or
                    // transformation happens between the service call and the return.
                    CryptoProviderDataResponse response = proxy.GetCryptoProviderData(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetCryptoProviderData failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCryptoProviderData threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the service flag for versioning control. Like the other bool getters, it never
        /// returns a default value when the call fails.
        /// </summary>
        public virtual bool GetVersioningControllable()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetVersioningControllable"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    BoolResponse response = proxy.GetVersioningControllable(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersioningControllable failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersioningControllable threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the file name duplication check setting reported by the service, passed through
        /// from the response unchanged.
        /// </summary>
        public virtual FileNameDuplicationCheck GetFileNameDuplicationChecks()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetFileNameDuplicationChecks"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // The response wraps a FileNameDuplicationCheck; only its Success flag and
                    // Message are inspected here.
                    FileNameDuplicationCheckResponse response = proxy.GetFileNameDuplicationChecks(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetFileNameDuplicationChecks failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetFileNameDuplicationChecks threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the folder name duplication check setting reported by the service, in the same
        /// way as the file name variant.
        /// </summary>
        public virtual FolderNameDuplicationCheck GetFolderNameDuplicationChecks()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetFolderNameDuplicationChecks"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    FolderNameDuplicationCheckResponse response = proxy.GetFolderNameDuplicationChecks(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetFolderNameDuplicationChecks failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetFolderNameDuplicationChecks threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns whether the driver service reports Windows authentication as enabled. A failed
        /// call raises an exception, so a returned false always comes from a successful response.
        /// </summary>
        public virtual bool GetWindowsAuthEnabled()
        {

            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetWindowsAuthEnabled"))
            {

                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    BoolResponse response = proxy.GetWindowsAuthEnabled(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetWindowsAuthEnabled failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetWindowsAuthEnabled threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the service's case-sensitivity flag. Callers that compare names can rely on it
        /// only after a successful call, because failures throw.
        /// </summary>
        public virtual bool GetIsCaseSensitive()
        {

            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetIsCaseSensitive"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    // The flag is read fresh on every call because each call opens a new proxy;
                    // nothing is cached here.
                    BoolResponse response = proxy.GetIsCaseSensitive(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetIsCaseSensitive failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetIsCaseSensitive threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }

                }
            }
        }

        /// <summary>
        /// Returns whether the service reports that a login location is required, using the same
        /// request and fault path as the other bool getters.
        /// </summary>
        public virtual bool GetIsRequiredLoginLocation()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetIsRequiredLoginLocation"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    BoolResponse response = proxy.GetIsRequiredLoginLocation(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetIsRequiredLoginLocation failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetIsRequiredLoginLocation threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }
        /// <summary>
        /// Returns whether the service supports custom columns. The proxy is closed in the finally
        /// block whether the result is returned or an exception leaves.
        /// </summary>
        public virtual bool GetCanSupportCustomColumn()
        {
            IDmsDriverService proxy = null;

            using (LogTimerFactory.DMSTimer(Log, "GetCanSupportCustomColumn"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    (proxy as IClientChannel)?.Open();
                    BoolResponse response = proxy.GetCanSupportCustomColumn(LoggedOnUser);

                    if (response.Success)
                        return response.Result;

                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportCustomColumn failed: " + response.Message);

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetCanSupportCustomColumn threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }

        /// <summary>
        /// Shuts down a proxy used by one getter call. A client channel is closed normally unless
        /// it is faulted, and every proxy, channel or not, is then disposed.
        /// </summary>
        private static void CloseProxy(IDmsDriverService proxy)
        {
            // A proxy that is not an IClientChannel skips the channel steps and is only disposed.
            IClientChannel channel = proxy as IClientChannel;
            if (channel != null)
            {
                try
                {
                    // Close on a faulted channel throws, so a faulted channel is aborted, which
                    // drops it at once without the closing handshake.
                    if (channel.State == CommunicationState.Faulted)
                        channel.Abort();
                    else
                        channel.Close();
                }
                catch (CommunicationException)
                {
                    // If a normal Close fails with a communication error, Abort still releases the
                    // channel, and the exception is not passed on.
                    channel.Abort();
                }
                catch (TimeoutException)
                {
                    // A Close that times out is also aborted. Other exception types are not caught
                    // here, so they leave CloseProxy before Dispose runs.
                    channel.Abort();
                }
            }
            // Dispose runs after the channel has been closed or aborted, and it also covers
            // proxies that were never channels.
            proxy.Dispose();
        }

        #endregion
    }
}
