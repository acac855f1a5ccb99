/*
 * Forwards volume, folder, file, object and query requests to a DMS driver service and turns its
 * responses into return values or WCF faults. Every method takes the same path: start a DMS log
 * timer, get a driver proxy from DmsRepositoryFactory, open it if it is a WCF client channel, call
 * the matching driver operation with LoggedOnUser, then return the response result or throw a
 * FaultException<DmsFault> built from the response message. Folders, files and objects handed back
 * are first tagged with this repository's EndPointName and the volume they were requested from.
 * Exceptions are logged and rethrown unchanged, and the proxy goes to CloseProxy in a finally once
 * it exists.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    /// <summary>
    /// Base repository of Dms specific repositories in "VELTATIA.TRS.WCF.DMS.Repository.*"
    /// a concrete extension of this base class must supply all abstract methods
    /// and also must replace T DmsRepositoryFactory with the vendor specific 
    /// repository factory that derives from DmsRepositoryFactory.
    /// OperationContract methods _must_ be reimplemented as explicit interface implementations in a concrete extended repository
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region IDmsRepositoryCore
        /// <summary>
        /// Returns the driver's relation string unchanged; since the result is a plain string,
        /// nothing is tagged with EndPointName or volume as the object lookups below do.
        /// </summary>
        public virtual string VolumeGetRelation(DmsVolume volume)
        {
            // Declared outside the try so the finally can reach it; it stays null if Create
            // throws, and the null check in the finally then skips CloseProxy.
            IDmsDriverService dmsDriverService = null;

            // The try/finally sits inside the using block, so CloseProxy runs before the timer is
            // disposed, and the timer is disposed whether the method returns or throws.
            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetRelation"))
            {
                try
                {
                    // Each call gets its own proxy and closes it in the finally, so no proxy state
                    // is kept between calls on this repository.
                    dmsDriverService = DmsRepositoryFactory.Create();

                    // open the client to avoid lazy data connection
                    (dmsDriverService as IClientChannel)?.Open();

                    // Every driver operation takes LoggedOnUser as its first argument; the volume
                    // is forwarded exactly as the caller passed it.
                    var response = dmsDriverService.VolumeGetRelation(LoggedOnUser, volume);

                    // Only Success decides between returning and faulting; Message is read only on
                    // failure, and a successful Result is returned even if it is null.
                    if (response.Success)
                    {
                        return response.Result;
                    }

                    // The IsErrorEnabled check avoids building the concatenated message string
                    // when error logging is off.
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetRelation failed: " + response.Message);
                    // The driver message goes into both the DmsFault detail and the FaultReason,
                    // so a WCF client can read it as typed fault detail or as plain reason text.
                    // This fault is caught by the catch below and logged a second time before it
                    // leaves.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    // Logging is the catch's only job; no exception is swallowed or wrapped here.
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetRelation threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so callers see either the
                    // FaultException built above or whatever the factory, channel or driver threw.
                    throw;
                }
                finally
                {
                    // Null only when proxy creation did not complete, in which case there is
                    // nothing to close.
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Single-folder lookup that reuses the driver's plural VolumeGetDmsFolders operation and
        /// returns the first entry. For example, if the driver succeeds with three folders, all
        /// three are tagged and the one at index 0 is returned; a null or empty list yields null
        /// rather than a fault.
        /// </summary>
        public virtual DmsFolder VolumeGetDmsFolder(DmsVolume volume, string path)
        {
            IDmsDriverService dmsDriverService = null;

            // Timed under its own name, separate from the plural method, even though both make the
            // same driver call.
            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetDmsFolder"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // Same driver operation and arguments as VolumeGetDmsFolders; the two methods
                    // differ only in how they shape the result.
                    var response = dmsDriverService.VolumeGetDmsFolders(LoggedOnUser, volume, path);

                    if (response.Success)
                    {
                        // Checking both null and Count keeps a successful "nothing found" response
                        // from failing on Result[0]; the caller gets null instead.
                        if (response.Result != null && response.Result.Count > 0)
                        {
                            // Every entry in the list is tagged even though only the first is
                            // returned.
                            foreach (var value in response.Result)
                            {
                                // Tags the folder with the endpoint name of the repository that
                                // served it and with the volume it was read from.
                                value.DmsRepositoryName = this.EndPointName;
                                value.Volume = volume;
                            }
                            // When the driver returns several folders for the path, the others are
                            // dropped, so ordering is whatever the driver supplied.
                            return response.Result[0];
                        }
                        // Success with no folders is treated as a normal empty result, not as an
                        // error.
                        return null;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the driver's folder list after tagging every entry with EndPointName and the
        /// requested volume. An empty list comes back empty, with no fault.
        /// </summary>
        public virtual IList<DmsFolder> VolumeGetDmsFolders(DmsVolume volume, string path)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetDmsFolders"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // Identical driver call to VolumeGetDmsFolder; here the whole list is kept.
                    var response = dmsDriverService.VolumeGetDmsFolders(LoggedOnUser, volume, path);

                    if (response.Success)
                    {
                        // Entries are updated in place, so the caller receives the driver's own
                        // list instance with the tags already set.
                        foreach (var value in response.Result)
                        {
                            value.DmsRepositoryName = this.EndPointName;
                            value.Volume = volume;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a folder on the volume, forwarding the cascade flag to the driver unchanged;
        /// what cascade covers is decided by the driver, and on success nothing is returned.
        /// </summary>
        public virtual void VolumeDeleteWithCascade(DmsVolume volume, DmsFolder dmsFolder, bool cascade)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeDeleteWithCascade"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // The response Result is never read for deletes; only Success and Message
                    // matter.
                    var response = dmsDriverService.VolumeDeleteWithCascade(LoggedOnUser, volume, dmsFolder, cascade);

                    // A successful delete returns normally; the finally still closes the proxy on
                    // this path.
                    if (response.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeDeleteWithCascade failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeDeleteWithCascade threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one file on the volume; unlike VolumeDeleteWithAllVersion, no version flag is
        /// sent to the driver.
        /// </summary>
        public virtual void VolumeDelete(DmsVolume volume, DmsFile dmsFile)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeDelete"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // The file object is forwarded unchanged; which file is removed is determined
                    // entirely by the driver from volume and dmsFile.
                    var response = dmsDriverService.VolumeDelete(LoggedOnUser, volume, dmsFile);

                    if (response.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeDelete failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeDelete threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as VolumeDelete but passes allVersion through, letting the driver choose
        /// between removing versions.
        /// </summary>
        public virtual void VolumeDeleteWithAllVersion(DmsVolume volume, DmsFile dmsFile, bool allVersion)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeDeleteWithAllVersion"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // allVersion is forwarded unchanged; the repository applies no default of its
                    // own.
                    var response = dmsDriverService.VolumeDeleteWithAllVersion(LoggedOnUser, volume, dmsFile, allVersion);

                    if (response.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeDeleteWithAllVersion failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeDeleteWithAllVersion threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one object by ID; a successful response with no object returns null, so callers
        /// must handle null as "not found" rather than expect a fault.
        /// </summary>
        public virtual DmsObject VolumeGetDmsObject(DmsVolume volume, string objectID)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetDmsObject"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    var response = dmsDriverService.VolumeGetDmsObject(LoggedOnUser, volume, objectID);

                    if (response.Success)
                    {
                        // The null guard lets a successful empty result pass through as null
                        // instead of failing while tagging.
                        if (response.Result != null)
                        {
                            // Same tagging as the folder lookups, so any DmsObject from this
                            // repository carries its endpoint name and volume.
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObject failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObject threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as VolumeGetDmsObject but calls the driver's VolumeGetDmsObjectFromID
        /// operation; the two differ only in which driver operation runs and the timer and log
        /// names.
        /// </summary>
        public virtual DmsObject VolumeGetDmsObjectFromID(DmsVolume volume, string objectID)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetDmsObjectFromID"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // objectID is passed as-is; no trimming or format check happens before the
                    // driver call.
                    var response = dmsDriverService.VolumeGetDmsObjectFromID(LoggedOnUser, volume, objectID);

                    if (response.Success)
                    {
                        // As in the other object getters, tagging happens only when an object came
                        // back.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObjectFromID failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObjectFromID threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Looks an object up by initial ID together with a version label; both strings are
        /// forwarded to the driver unchanged.
        /// </summary>
        public virtual DmsObject VolumeGetDmsObjectFromLabel(DmsVolume volume, string initialID, string versionLabel)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetDmsObjectFromLabel"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // Both identifiers are required by the driver signature; this method adds no
                    // fallback when either is null or empty.
                    var response = dmsDriverService.VolumeGetDmsObjectFromLabel(LoggedOnUser, volume, initialID, versionLabel);

                    if (response.Success)
                    {
                        // A successful response without an object returns null, matching the other
                        // object getters.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObjectFromLabel failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsObjectFromLabel threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }

        }

        /// <summary>
        /// Resolves a file from a path and content type on the volume; the file is tagged with
        /// EndPointName and the volume, and null is returned when the driver succeeds without a
        /// file.
        /// </summary>
        public virtual DmsFile VolumeGetDmsFileFromPath(DmsVolume volume, string path, string contentType)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "VolumeGetDmsFileFromPath"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // path and contentType go to the driver unchanged; any matching rules live in
                    // the driver.
                    var response = dmsDriverService.VolumeGetDmsFileFromPath(LoggedOnUser, volume, path, contentType);

                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // Tagging applies to the DmsFile returned here just as it does to
                            // folders and objects.
                            response.Result.DmsRepositoryName = this.EndPointName;
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsFileFromPath failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsFileFromPath threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }
        #endregion

        #region IDmsExecute
        /// <summary>
        /// Runs a query string against a volume and returns the driver's DataTable unchanged; rows
        /// are not tagged with repository or volume.
        /// </summary>
        public virtual DataTable ExecuteQuery(DmsVolume volume, string queryString)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "ExecuteQuery"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // The query text is sent unmodified, so callers are responsible for its
                    // content.
                    var response = dmsDriverService.ExecuteQuery(LoggedOnUser, volume, queryString);

                    if (response.Success)
                    {
                        // The DataTable is returned as received, including null if the driver
                        // succeeds with no table.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("ExecuteQuery failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("ExecuteQuery threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ExecuteQuery, no volume is sent, so the driver receives only the user and the
        /// query text; the result is returned as object and callers must cast it.
        /// </summary>
        public virtual object ExecuteScalar(string queryString)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "ExecuteScalar"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // Same pattern as ExecuteQuery minus the volume argument.
                    var response = dmsDriverService.ExecuteScalar(LoggedOnUser, queryString);

                    if (response.Success)
                    {
                        // The returned object is passed on without any type check or conversion.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("ExecuteScalar failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("ExecuteScalar threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the driver's integer result as-is; its meaning is defined by the driver, and no
        /// volume is sent.
        /// </summary>
        public virtual int ExecuteNonQuery(string queryString)
        {
            IDmsDriverService dmsDriverService = null;

            using (var logAroundMethodTimer = LogTimerFactory.DMSTimer(Log, "ExecuteNonQuery"))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // Only the user and the query text reach the driver, as in ExecuteScalar.
                    var response = dmsDriverService.ExecuteNonQuery(LoggedOnUser, queryString);

                    if (response.Success)
                    {
                        // Returned unchanged; this method applies no range check or interpretation
                        // to the count.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("ExecuteNonQuery failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("ExecuteNonQuery threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }
        #endregion
    }
}
