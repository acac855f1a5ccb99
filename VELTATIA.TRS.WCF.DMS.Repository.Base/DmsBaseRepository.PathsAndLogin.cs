/*
 * Queries a remote DMS driver service for path rules and capability flags, converts names between
 * full and split forms, reads volumes, folders and object info, and tries volume logins. Every
 * method follows one pattern: it opens a timer scope, creates a fresh client from
 * DmsRepositoryFactory, opens it when it is a WCF channel, calls the matching IDmsDriver operation
 * and closes the proxy in finally. A response whose Success flag is false is logged and turned
 * into a FaultException<DmsFault> that carries the service message. Most calls pass LoggedOnUser
 * as the identity. Results that describe objects are stamped with EndPointName before they are
 * returned.
 */
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        /// <summary>
        /// Returns the driver's page-count support flag as reported by the service. Each call
        /// builds and tears down its own client, so no channel outlives the method, and every
        /// method below repeats this shape.
        /// </summary>
        public virtual bool GetCanSupportPageCount()
        {
            // Declared outside the try so that finally can see it. It stays null if Create throws,
            // and finally then skips CloseProxy.
            IDmsDriverService client = null;
            // The timer scope encloses the whole try/finally, so the recorded time includes
            // channel creation, the remote call and the close.
            using (LogTimerFactory.DMSTimer(Log, nameof(GetCanSupportPageCount)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    // The cast to IDmsDriver is unchecked. A client that does not implement it
                    // raises InvalidCastException, which the catch below logs and rethrows like
                    // any other error.
                    var response = ((IDmsDriver)client).GetCanSupportPageCount(LoggedOnUser);
                    // Success carries the service's own verdict. A WCF transport failure shows up
                    // as an exception from the call, not as Success being false.
                    if (response.Success)
                    {
                        // The return happens inside the using block and the try, so finally closes
                        // the proxy and the timer scope ends before the caller receives the value.
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportPageCount failed: " + response.Message);
                    // This throw is inside the try, so the catch below also sees it. A failed
                    // response is therefore logged twice: once as "failed" with the message and
                    // once as "threw exception" with the fault.
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportPageCount threw exception: ", ex);
                    // A bare throw keeps the original exception object and its stack trace, so
                    // callers receive the FaultException or communication error unchanged.
                    throw;
                }
                finally
                {
                    // Close runs before Dispose so that the channel gets a graceful shutdown
                    // first. A faulted channel is aborted instead, and a failing Close is
                    // followed by Abort, so cleanup does not replace the original exception.
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same pattern to return whether the driver rejects a slash inside a single
        /// folder name. The value comes straight from the service, and no local default applies if
        /// the call fails.
        /// </summary>
        public virtual bool GetSlashNotAllowedInSingleFolderName()
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetSlashNotAllowedInSingleFolderName)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).GetSlashNotAllowedInSingleFolderName(LoggedOnUser);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetSlashNotAllowedInSingleFolderName failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetSlashNotAllowedInSingleFolderName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // This runs on success, on a failed response and on an exception, including
                    // after the return in the success branch.
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the driver's maximum path length exactly as reported. Nothing here validates the
        /// number, so zero or a negative value reaches callers unchanged.
        /// </summary>
        public virtual int GetMaxPathLength()
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetMaxPathLength)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).GetMaxPathLength(LoggedOnUser);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetMaxPathLength failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMaxPathLength threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the driver's maximum file-name length. Like GetMaxPathLength, the integer is
        /// passed through without any range check.
        /// </summary>
        public virtual int GetMaxFileNameLength()
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetMaxFileNameLength)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).GetMaxFileNameLength(LoggedOnUser);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetMaxFileNameLength failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetMaxFileNameLength threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the service's flag for execute support, using the shared create, open, call and
        /// close sequence.
        /// </summary>
        public virtual bool GetCanSupportExecute()
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetCanSupportExecute)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).GetCanSupportExecute(LoggedOnUser);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportExecute failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCanSupportExecute threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the service's flag for VDM support. A failed response raises a fault rather than
        /// returning false, so callers cannot read false as "call failed".
        /// </summary>
        public virtual bool GetIsVDMSupported()
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetIsVDMSupported)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).GetIsVDMSupported(LoggedOnUser);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetIsVDMSupported failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetIsVDMSupported threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to split a full name into driver, volume and path parts, and returns
        /// the service's Result flag. The out parameters are assigned only in the success branch;
        /// every other path leaves through an exception, which is why the method compiles.
        /// </summary>
        public virtual bool SplitFullName(string fullName, out string driver, out string volume, out string path)
        {
            IDmsDriverService client = null;
            // Unlike the other timer labels, this one also includes EndPointName, so split timings
            // can be told apart by repository.
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(SplitFullName)} - '{EndPointName}'"))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).SplitFullName(LoggedOnUser, fullName);
                    if (response.Success)
                    {
                        // The three parts are copied whenever Success is true, whatever the Result
                        // flag returned alongside them says.
                        driver = response.Driver;
                        volume = response.Volume;
                        path = response.Path;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("SplitFullName failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("SplitFullName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Works as the inverse of SplitFullName. It sends the three parts and returns the
        /// service's combined name through fullName, which is likewise assigned only when Success
        /// is true.
        /// </summary>
        public virtual bool CombineFullName(string driver, string volume, string path, out string fullName)
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(CombineFullName)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).CombineFullName(LoggedOnUser, driver, volume, path);
                    if (response.Success)
                    {
                        // fullName is taken from the response even when Result is false, as long
                        // as Success is true.
                        fullName = response.FullName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("CombineFullName failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("CombineFullName threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to mark a folder tree as read-only for the given volume and folder
        /// path. The method is void, so success is shown only by returning normally, and a failed
        /// response becomes a FaultException as elsewhere.
        /// </summary>
        public virtual void SetNTFSReadOnlyRecursive(string volume, string endPoint, string folderPath)
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(SetNTFSReadOnlyRecursive)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).SetNTFSReadOnlyRecursive(LoggedOnUser, volume, folderPath);
                    if (response.Success)
                    {
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("SetNTFSReadOnlyRecursive failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("SetNTFSReadOnlyRecursive threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Sends all the given data objects to the service in one call and returns the info list
        /// the service sends back, after stamping each entry.
        /// </summary>
        public virtual IList<DmsObjectInfo> ReadDataObjectInfos(IList<DmsDataObject> dataObjects)
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(ReadDataObjectInfos)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).ReadDataObjectInfos(LoggedOnUser, dataObjects);
                    if (response.Success)
                    {
                        // Stamping changes the returned objects in place. The list handed back is
                        // the same instance the response carried, with DmsRepositoryName set to
                        // this repository's EndPointName on every entry.
                        foreach (var info in response.Result)
                            info.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("ReadDataObjectInfos failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("ReadDataObjectInfos threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to refresh for the logged-on user. Nothing is returned and no local
        /// state changes here.
        /// </summary>
        public virtual void Refresh()
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(Refresh)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).Refresh(LoggedOnUser);
                    if (response.Success)
                    {
                        // Returning here still runs finally and disposes the timer, so the proxy
                        // is closed before Refresh completes.
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("Refresh failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Refresh threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a volume by name. A successful response may carry no volume; in that case null
        /// is returned rather than a fault, so callers must handle a null result.
        /// </summary>
        public virtual DmsVolume GetVolume(string name)
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(GetVolume)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).GetVolume(LoggedOnUser, name);
                    if (response.Success)
                    {
                        // The null check protects only the stamping. For example, a Success
                        // response with a null Result returns null without raising
                        // NullReferenceException.
                        if (response.Result != null)
                            response.Result.DmsRepositoryName = EndPointName;

                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("GetVolume failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetVolume threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one folder by full name, always sending LoggedOnUser as the identity. As in
        /// GetVolume, a successful call can yield null, which is returned as is, while a non-null
        /// folder is stamped with EndPointName.
        /// </summary>
        public virtual DmsFolder SelectSingleFolder(string fullName, string loginUserName)
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(SelectSingleFolder)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    var response = ((IDmsDriver)client).SelectSingleFolder(LoggedOnUser, fullName);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("SelectSingleFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("SelectSingleFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }

        /// <summary>
        /// Tries a login on a volume with an explicit credential and returns the service's integer
        /// result. A negative result is not treated as a failure here; only Success being false
        /// raises a fault.
        /// </summary>
        public virtual int VolumeTryLogin(DmsCredential credential, DmsVolume volume, string objectId)
        {
            IDmsDriverService client = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VolumeTryLogin)))
            {
                try
                {
                    client = DmsRepositoryFactory.Create();
                    (client as IClientChannel)?.Open();
                    // The credential is sent in place of LoggedOnUser, so the identity under test
                    // is the one the caller supplied.
                    var response = ((IDmsDriver)client).VolumeTryLogin(credential, volume, objectId);
                    if (response.Success)
                    {
                        // Results of zero or more count as a successful login. A result of 0 or 3
                        // marks the passed volume as logged on under credential.UserName, while -1
                        // is returned and leaves the volume as it was. The flags are set on the
                        // caller's volume object after the remote call returns.
                        if (response.Result >= 0)
                        {
                            volume.IsLoggedOn = true;
                            volume.LogOnName = credential.UserName;
                        }
                        return response.Result;
                    }
                    // A response with Success false throws here instead, so the volume is never
                    // marked as logged on in that case.
                    if (Log.IsErrorEnabled) Log.Error("VolumeTryLogin failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeTryLogin threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (client != null)
                    {
                        CloseProxy(client);
                    }
                }
            }
        }
    }
}
