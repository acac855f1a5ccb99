/*
 * Forwards version and version-list queries for the logged-on user to a DMS driver service and
 * returns the driver's results tagged with this repository. Every method follows the same
 * sequence: create a channel from the repository factory, open it when it is a WCF client channel,
 * make one driver call with LoggedOnUser, then on success stamp EndPointName onto the returned
 * items. For results derived from a version list, each item also takes the Volume of the first
 * input version. An unsuccessful response becomes a FaultException<DmsFault> carrying the driver's
 * message, every exception is logged and rethrown, and the channel is passed to CloseProxy in a
 * finally block inside a per-method timer scope.
 */
using System;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository
        where T : DmsRepositoryFactory
    {
        /// <summary>
        /// Picks one version out of versionList by an implicit label. On success a non-null result
        /// gets this repository's EndPointName and the Volume of versionList[0]. A null result is
        /// returned as is, and a response with Success false ends in a
        /// FaultException&lt;DmsFault&gt;.
        /// </summary>
        public virtual DmsVersion VersionListSelectSingleVersion(IList<DmsVersion> versionList,
          ImplicitLabel label)
        {
            // Declared outside the try so the finally block can reach it. It stays null if Create
            // throws, and then there is nothing to close.
            IDmsDriverService channel = null;
            // The timer scope encloses try, catch and finally, so it is disposed only after the
            // channel has gone to CloseProxy, on both the return path and the throw path.
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListSelectSingleVersion)))
            {
                try
                {
                    // A fresh channel is created for each call and never stored on the instance.
                    // Because of the 'as' cast with ?., a driver that is not an IClientChannel is
                    // called without being opened.
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    // The user identity is sent with every request. The response carries Success,
                    // Result and Message, which are read below.
                    var response = channel.VersionListSelectSingleVersion(this.LoggedOnUser, versionList, label);

                    if (response.Success)
                    {
                        // Only a non-null result is stamped, so a successful call that finds
                        // nothing returns null and never reads versionList[0].
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            // The volume comes from the first input version, not from the driver,
                            // so a non-null result needs a non-empty versionList. With an empty
                            // list the indexer throws here, and the catch below logs and rethrows
                            // that exception.
                            response.Result.Volume = versionList[0].Volume;
                        }
                        // The driver's own object is returned after being stamped in place; no
                        // copy is made here.
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectSingleVersion)} failed: { response.Message}"); }
                    // The driver's Message fills both the fault detail and the fault reason. This
                    // throw sits inside the try, so the catch below sees it too, and a failed
                    // response is logged twice: once as "failed" and once as "threw exception".
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // The IsErrorEnabled check only skips building the log entry; the rethrow
                    // below happens at every log level.
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectSingleVersion)} threw exception: ", ex); }
                    // A bare throw keeps the original stack trace and exception type, so callers
                    // receive the FaultException<DmsFault> itself and not a wrapper.
                    throw;
                }
                finally
                {
                    // Runs after the return as well as after a throw. The null check covers the
                    // case where Create failed before a channel existed.
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as VersionListSelectSingleVersion, except that selection uses an explicit list
        /// of labels instead of an implicit label. A null result is returned untouched, and
        /// otherwise it takes EndPointName and the Volume of versionList[0].
        /// </summary>
        public virtual DmsVersion VersionListSelectSingleVersionWithLabels(IList<DmsVersion> versionList,
          IList<Label> labels)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListSelectSingleVersionWithLabels)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    // The labels are passed to the driver exactly as given; this layer neither
                    // validates nor filters them.
                    var response = channel.VersionListSelectSingleVersionWithLabels(
                      this.LoggedOnUser, versionList, labels);

                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            // As in the implicit-label variant, an empty versionList makes this
                            // indexer throw whenever the driver returns a version.
                            response.Result.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectSingleVersionWithLabels)} failed: { response.Message}"); }
                    // The fault carries only the driver's message; versionList and labels are not
                    // included in the fault or the log entry.
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectSingleVersionWithLabels)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        // CloseProxy is reached once per call, whichever of the return and throw
                        // paths was taken.
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every version in versionList that matches an implicit label, not just one. Each
        /// returned version is stamped with EndPointName and versionList[0].Volume before the list
        /// is handed back.
        /// </summary>
        public virtual IList<DmsVersion> VersionListSelectVersions(IList<DmsVersion> versionList,
          ImplicitLabel label)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListSelectVersions)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListSelectVersions(this.LoggedOnUser, versionList, label);

                    if (response.Success)
                    {
                        // The Volume of versionList[0] is re-read for each item. If the driver
                        // returns an empty list, the loop body never runs and versionList[0] is
                        // never evaluated; with three results it is read three times.
                        foreach (var version in response.Result)
                        {
                            version.DmsRepositoryName = this.EndPointName;
                            version.Volume = versionList[0].Volume;
                        }
                        // The list returned is the driver's list, with its items modified in
                        // place.
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectVersions)} failed: { response.Message}"); }
                    // Raised only when Success is false. Any Result on a failed response is
                    // ignored.
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectVersions)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// The plural counterpart of VersionListSelectSingleVersionWithLabels. The labels decide
        /// which versions are kept, and every kept version is stamped like the results of
        /// VersionListSelectVersions.
        /// </summary>
        public virtual IList<DmsVersion> VersionListSelectVersionsWithLabels(IList<DmsVersion> versionList,
          IList<Label> labels)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListSelectVersionsWithLabels)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListSelectVersionsWithLabels(
                      this.LoggedOnUser, versionList, labels);

                    if (response.Success)
                    {
                        foreach (var version in response.Result)
                        {
                            version.DmsRepositoryName = this.EndPointName;
                            // Every result gets the same Volume, the one on the first input
                            // version, whichever input version it matches.
                            version.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectVersionsWithLabels)} failed: { response.Message}"); }
                    // The same fault shape is used throughout, so callers can catch
                    // FaultException<DmsFault> for any method here.
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListSelectVersionsWithLabels)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a list of versions to their documents through the driver. The returned documents
        /// are stamped with EndPointName and the Volume of the first input version.
        /// </summary>
        public virtual IList<DmsDocument> VersionListGetDocuments(IList<DmsVersion> versionList)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetDocuments)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListGetDocuments(this.LoggedOnUser, versionList);

                    if (response.Success)
                    {
                        foreach (var document in response.Result)
                        {
                            document.DmsRepositoryName = this.EndPointName;
                            // An empty document list skips this line, so versionList[0] is only
                            // needed when at least one document comes back.
                            document.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetDocuments)} failed: { response.Message}"); }
                    // The driver's message reaches the caller through the fault reason as well as
                    // the DmsFault detail.
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetDocuments)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the document for a single version. Unlike the list-based methods, only
        /// EndPointName is set on the result. Its Volume stays as the driver returned it, since
        /// there is no input list to copy one from.
        /// </summary>
        public virtual DmsDocument VersionGetDocument(DmsVersion version)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionGetDocument)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionGetDocument(this.LoggedOnUser,
                      version);

                    if (response.Success)
                    {
                        // A null result from a successful call is returned to the caller as null,
                        // not turned into a fault.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionGetDocument)} failed: { response.Message}"); }
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionGetDocument)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the file for a single version, with the same error handling and channel lifetime
        /// as VersionGetDocument. Again only EndPointName is stamped; Volume is left as the driver
        /// set it.
        /// </summary>
        public virtual DmsFile VersionGetFile(DmsVersion version)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionGetFile)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    // The version object is passed to the driver unchanged; nothing on it is read
                    // or modified in this method.
                    var response = channel.VersionGetFile(this.LoggedOnUser,
                      version);

                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionGetFile)} failed: { response.Message}"); }
                    // A failed file request ends here, after the "failed" log entry and before the
                    // catch logs it a second time.
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionGetFile)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns document infos for the primary renditions of the given versions. Each info is
        /// stamped with EndPointName and versionList[0].Volume.
        /// </summary>
        public virtual IList<DmsDocumentInfo> VersionListGetPrimaryRenditionInfos(
          IList<DmsVersion> versionList)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetPrimaryRenditionInfos)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListGetPrimaryRenditionInfos(this.LoggedOnUser, versionList);

                    if (response.Success)
                    {
                        // Nothing in this layer ties the number of infos to the number of input
                        // versions; however many the driver returns are stamped.
                        foreach (var documentInfo in response.Result)
                        {
                            documentInfo.DmsRepositoryName = this.EndPointName;
                            documentInfo.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetPrimaryRenditionInfos)} failed: { response.Message}"); }
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetPrimaryRenditionInfos)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Like VersionListGetPrimaryRenditionInfos, but with a fields argument passed straight
        /// through to the driver. Whatever fields are requested, this layer sets only
        /// DmsRepositoryName and Volume on each returned info.
        /// </summary>
        public virtual IList<DmsDocumentInfo> VersionListGetPrimaryRenditionInfosWithFields(IList<DmsVersion> versionList,
          DmsDocumentInfoFields fields)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetPrimaryRenditionInfosWithFields)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListGetPrimaryRenditionInfosWithFields(
                      this.LoggedOnUser, versionList, fields);

                    if (response.Success)
                    {
                        foreach (var documentInfo in response.Result)
                        {
                            documentInfo.DmsRepositoryName = this.EndPointName;
                            // The Volume is assigned regardless of the fields requested, so a
                            // stamped Volume is not evidence that the driver filled that field.
                            documentInfo.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetPrimaryRenditionInfosWithFields)} failed: { response.Message}"); }
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetPrimaryRenditionInfosWithFields)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns document infos for all renditions of the given versions, not only the primary
        /// ones. Stamping, fault handling and channel closing are the same as for the
        /// primary-rendition methods.
        /// </summary>
        public virtual IList<DmsDocumentInfo> VersionListGetAllRenditionInfos(
          IList<DmsVersion> versionList)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetAllRenditionInfos)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListGetAllRenditionInfos(this.LoggedOnUser, versionList);

                    if (response.Success)
                    {
                        foreach (var documentInfo in response.Result)
                        {
                            documentInfo.DmsRepositoryName = this.EndPointName;
                            // A version with several renditions produces several infos, and each
                            // one gets the Volume of versionList[0].
                            documentInfo.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetAllRenditionInfos)} failed: { response.Message}"); }
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetAllRenditionInfos)} threw exception: ", ex); }
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// All-renditions variant with a fields argument, forwarded unchanged to the driver. On
        /// success each info takes EndPointName and versionList[0].Volume; otherwise the driver's
        /// message becomes a FaultException&lt;DmsFault&gt;.
        /// </summary>
        public virtual IList<DmsDocumentInfo> VersionListGetAllRenditionInfosWithFields(IList<DmsVersion> versionList,
          DmsDocumentInfoFields fields)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetAllRenditionInfosWithFields)))
            {
                try
                {
                    channel = this.DmsRepositoryFactory.Create();
                    (channel as IClientChannel)?.Open();

                    var response = channel.VersionListGetAllRenditionInfosWithFields(
                      this.LoggedOnUser, versionList, fields);

                    if (response.Success)
                    {
                        foreach (var documentInfo in response.Result)
                        {
                            documentInfo.DmsRepositoryName = this.EndPointName;
                            // The Volume assignment applies to every returned info, so an empty
                            // versionList throws here as soon as one info comes back.
                            documentInfo.Volume = versionList[0].Volume;
                        }
                        return response.Result;
                    }

                    // Throw excep
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetAllRenditionInfosWithFields)} failed: { response.Message}"); }
                    throw new FaultException<DmsFault>
                      (new DmsFault
                      {
                          DmsMessage = response.Message
                      },
                      new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) { Log.Error($"{ nameof(VersionListGetAllRenditionInfosWithFields)} threw exception: ", ex); }
                    // The rethrow leaves the exception as it was, and the finally below still
                    // closes the channel before the timer scope ends.
                    throw;
                }
                finally
                {
                    if (channel != null)
                    {
                        CloseProxy(channel);
                    }
                }
            }
        }
    }
}
