/*
 * Runs volume operations against a document management driver, which is created anew for each call
 * through DmsRepositoryFactory.Create and always receives LoggedOnUser as its first argument. Each
 * method opens the driver when it is a WCF client channel, calls the matching driver operation and
 * reads the response's Success, Result and Message. On success, returned objects are mostly tagged
 * with this repository's EndPointName, and often with the caller's volume, before they are
 * returned. On failure the message is logged and a FaultException<DmsFault> is thrown, except in
 * VolumeLogin, which only marks the volume as logged off. Any exception is logged and rethrown,
 * and the driver is always handed to CloseProxy in finally; every method except VolumeLogout runs
 * inside a DMS log timer named after the method.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Contract;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;


namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region Volume Methods
        /// <summary>
        /// Asks the driver for the versions that match initialID and labels on the volume. Each
        /// returned version is changed in place, so the caller receives the driver's own list with
        /// the repository name and volume set.
        /// </summary>
        public virtual IList<DmsVersion> VolumeGetDmsVersions(DmsVolume volume, string initialID, IList<Label> labels)
        {
            // Declared outside the try so that finally can see it. It stays null when Create
            // throws, and the null check in finally then skips CloseProxy.
            IDmsDriverService dmsService = null;
            // The timer is disposed only after the try, catch and finally have run, so the
            // measured time includes closing the proxy and also covers calls that end in an
            // exception.
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDmsVersions"))
            {
                try
                {
                    // A new driver is created on every call and released in finally. No driver is
                    // kept between calls, so each method owns the one it creates.
                    dmsService = DmsRepositoryFactory.Create();

                    // Only a client channel is opened explicitly here. A driver of any other kind
                    // is used as it comes from the factory.
                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    // The response wraps the outcome rather than throwing. Success decides the
                    // path, and Message is used only when the call fails.
                    var response = dmsService.VolumeGetDmsVersions(LoggedOnUser, volume, initialID, labels);
                    if (response.Success)
                    {
                        // The list is walked only on success. Each item is updated in place rather
                        // than copied.
                        foreach (var item in response.Result)
                        {
                            // Sets the endpoint name of this repository, so the caller can tell
                            // which repository served the version.
                            item.DmsRepositoryName = this.EndPointName;
                            // Replaces whatever volume the driver attached with the exact instance
                            // the caller passed in.
                            item.Volume = volume;
                        }

                        return response.Result;
                    }

                    // The IsErrorEnabled check avoids building the message string when error
                    // logging is switched off.
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetDmsVersions failed: " + response.Message);
                    // Both the DmsFault detail and the FaultReason carry response.Message. Because
                    // the throw happens inside the try, the catch below also logs this exception,
                    // so a failed response is logged twice.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    // Catches every exception, including the FaultException thrown above for a
                    // failed response.
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetDmsVersions threw exception: ", ex);
                    // A bare throw keeps the original exception object and its stack trace, so
                    // callers receive FaultException<DmsFault> or the driver's own exception
                    // unchanged.
                    throw;
                }
                finally
                {
                    // The driver is null here only if Create itself threw.
                    if (dmsService != null)
                    {
                        // Close is attempted only for a WCF client channel. A driver that is not a
                        // channel is only disposed. A faulted channel is aborted instead of
                        // closed, so any exception already propagating is kept.
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Single-version form of VolumeGetDmsVersions. A successful call may return null, and that
        /// null is passed straight back to the caller.
        /// </summary>
        public virtual DmsVersion VolumeGetDmsVersion(DmsVolume volume, string initialID, IList<Label> labels)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDmsVersion"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeGetDmsVersion(LoggedOnUser, volume, initialID, labels);
                    if (response.Success)
                    {
                        // The null check lets a successful lookup that found nothing return null
                        // instead of failing while the fields are stamped.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }

                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetDmsVersion failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetDmsVersion threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver for the content type of filename on the volume. Only the repository name
        /// is stamped, because no volume is set on the returned content type.
        /// </summary>
        public virtual ContentType VolumeGetContentType(DmsVolume volume, string filename)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetContentType"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeGetContentType(LoggedOnUser, volume, filename);
                    if (response.Success)
                    {
                        // A successful call with no content type returns null without stamping
                        // anything.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetContentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetContentType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the native document type names of the volume as a new list that the caller owns.
        /// </summary>
        public virtual List<string> VolumeGetNativeDocTypes(DmsVolume volume)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetNativeDocTypes"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeGetNativeDocTypes(LoggedOnUser, volume);
                    if (response.Success)
                    {
                        // On success the caller always gets a non-null list. A null Result gives
                        // an empty list, and a result such as three names gives a new list holding
                        // those three names in the same order.
                        var result = new List<string>();
                        // Copying means later changes to the returned list do not touch the
                        // driver's collection.
                        if (response.Result != null) result = new List<string>(response.Result);

                        return result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetNativeDocTypes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetNativeDocTypes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the volume's root folder and tags it with this repository and the caller's
        /// volume when one is returned.
        /// </summary>
        public virtual DmsFolder VolumeGetRootFolder(DmsVolume volume)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetRootFolder"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeGetRootFolder(LoggedOnUser, volume);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }
                        // May return null on success when the driver sends no folder.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetRootFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetRootFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// The driver picks, from volumeList, the volume that matches volumeName. This method does
        /// not search the list itself.
        /// </summary>
        public virtual DmsVolume VolumeListGetVolume(IList<DmsVolume> volumeList, string volumeName)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeListGetVolume"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeListGetVolume(LoggedOnUser, volumeList, volumeName);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // Only the repository name is set, because the result is itself a
                            // volume and carries no Volume to assign.
                            response.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeListGetVolume failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeListGetVolume threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// The driver resolves which volume in volumeList an object ID belongs to. A successful
        /// call with no match returns null.
        /// </summary>
        public virtual DmsVolume VolumeListFindVolumeFromID(IList<DmsVolume> volumeList, string objectID)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeListFindVolumeFromID"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeListFindVolumeFromID(LoggedOnUser, volumeList, objectID);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // The repository name is stamped on the returned volume, as in
                            // VolumeListGetVolume.
                            response.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeListFindVolumeFromID failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeListFindVolumeFromID threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Passes both lists to the driver and returns nothing. This method neither reads nor
        /// changes either list itself, and only the response's Success is examined.
        /// </summary>
        public virtual void VolumeListAddRangeOfVolumes(IList<DmsVolume> volumeList, IList<DmsVolume> list)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeListAddRangeOfVolumes"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeListAddRangeOfVolumes(LoggedOnUser, volumeList, list);

                    // Success carries no result, so the method simply returns. The finally block
                    // still closes the driver.
                    if (response.Success)
                        return;

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeListAddRangeOfVolumes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeListAddRangeOfVolumes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the volume on through the driver and records the outcome on the caller's volume
        /// object instead of returning a value.
        /// </summary>
        public virtual void VolumeLogin(DmsVolume volume, string username, string password)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeLogin"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    // The username and password are passed to the driver as given, and the
                    // trailing true is passed on every login.
                    var response = dmsService.VolumeLogin(LoggedOnUser, volume, username, password, true);
                    if (response.Success)
                    {
                        // The login state is written onto the caller's volume instance, so every
                        // holder of that object sees it as logged on under this username.
                        volume.IsLoggedOn = true;
                        volume.LogOnName = username;
                        return;
                    }

                    // A failed login does not throw. The volume is marked logged off and the
                    // message is logged, so callers must read volume.IsLoggedOn to learn the
                    // outcome, and LogOnName keeps its earlier value.
                    volume.IsLoggedOn = false;
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeLogin failed: " + response.Message);

                }
                catch (Exception ex)
                {
                    // Exceptions from Create, Open or the driver call still propagate. Only an
                    // unsuccessful response is absorbed in this method.
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeLogin threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other volume methods, logout runs without a log timer, so its duration is not
        /// recorded.
        /// </summary>
        public virtual void VolumeLogout(DmsVolume volume)
        {
            IDmsDriverService dmsService = null;
            try
            {
                dmsService = DmsRepositoryFactory.Create();

                if (dmsService is IClientChannel)
                {
                    (dmsService as IClientChannel)?.Open();
                }

                // The same per-call driver pattern is used, with the same opening of a client
                // channel.
                var response = dmsService.VolumeLogout(LoggedOnUser, volume);
                if (response.Success)
                {
                    // IsLoggedOn is cleared only when the driver reports success, and LogOnName is
                    // not cleared. On failure the volume keeps its state and a fault is thrown.
                    volume.IsLoggedOn = false;
                    return;
                }

                if (Log.IsErrorEnabled)
                    Log.Error("VolumeLogout failed: " + response.Message);
                throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("VolumeLogout threw exception: ", ex);
                throw;
            }
            finally
            {
                if (dmsService != null)
                {
                    // The driver is released even when the logout fails or throws.
                    CloseProxy(dmsService);
                }
            }
        }

        /// <summary>
        /// Creates a folder named fullName with the given native type on the volume, and returns
        /// the new folder tagged with this repository and the caller's volume.
        /// </summary>
        public virtual DmsFolder VolumeCreateFolder(
          DmsVolume volume,
          string fullName,
          string nativeType)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeCreateFolder"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    // fullName and nativeType are passed through unchanged, so any checking of
                    // names or types is left to the driver.
                    var response = dmsService.VolumeCreateFolder(LoggedOnUser, volume, fullName, nativeType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // The stamping matches VolumeGetRootFolder, so folders from both calls
                            // carry the same repository name and volume.
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }

                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeCreateFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeCreateFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Cascading form of folder creation. The cascade flag and fullPath go to the driver as
        /// they are, and this method does no path handling of its own.
        /// </summary>
        public virtual DmsFolder VolumeCreateFolderCascade(
          DmsVolume volume,
          string fullPath,
          bool cascade,
          string nativeType)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeCreateFolderCascade"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeCreateFolderCascade(LoggedOnUser, volume, fullPath, cascade, nativeType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // A returned folder gets the repository name and the caller's volume,
                            // and a null result is passed back as null.
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeCreateFolderCascade failed: " + response.Message);
                    // A failed creation surfaces as FaultException<DmsFault> carrying the driver's
                    // message, in the same way as the other calls.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeCreateFolderCascade threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        CloseProxy(dmsService);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the login ticket string exactly as the driver sends it, with nothing stamped on
        /// it. A successful call with a null ticket returns null.
        /// </summary>
        public virtual string VolumeGetLoginTicket(DmsVolume volume)
        {
            IDmsDriverService dmsService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetLoginTicket"))
            {
                try
                {
                    dmsService = DmsRepositoryFactory.Create();

                    if (dmsService is IClientChannel)
                    {
                        (dmsService as IClientChannel)?.Open();
                    }

                    var response = dmsService.VolumeGetLoginTicket(LoggedOnUser, volume);
                    if (response.Success)
                    {
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetLoginTicket failed: " + response.Message);
                    // The ticket is never logged, and only the response message appears in the
                    // error log.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("VolumeGetLoginTicket threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsService != null)
                    {
                        // The driver is closed on every path, including the one where the ticket
                        // is returned from inside the try.
                        CloseProxy(dmsService);
                    }
                }
            }
        }
        #endregion
    }
}
