/*
 * Forwards volume and version queries to a DMS driver service, with one remote call per method.
 * Each method times itself with a DMS log timer, builds a new driver client from
 * DmsRepositoryFactory, opens it when it is a WCF channel, and sends the logged-on user's
 * credential with its arguments. On a successful response, the result objects are marked with this
 * repository's EndPointName, and folders and documents also get the queried volume. A failed
 * response becomes a FaultException carrying a DmsFault with the service message, and every
 * exception is logged and rethrown. The client is passed to CloseProxy in a finally block whenever
 * it was created, so no method keeps a channel open after it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T>: IDmsRepository where T: DmsRepositoryFactory
    {
        #region DmsVolume Methods

        /// <summary>
        /// Creates a rendition on the volume by sending one request object that holds every
        /// argument plus the cached credential, not the separate arguments the other calls use. A
        /// successful response with a non-null result gets EndPointName; a success with a null
        /// result is returned as null without a fault.
        /// </summary>
        public virtual DmsRendition VolumeCreateRendition(DmsVolume volume, string fullPath,
            DocumentType documentType, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream bw, ContentType contentType)
        {
            // Declared outside the try so the finally block can see it; it stays null when Create
            // throws, and then there is nothing to close.
            IDmsDriverService driverService = null;
            // The timer is disposed after the finally block has run, so the measured time covers
            // creating, opening, calling and closing the client, and it is recorded on both
            // success and failure.
            using (LogTimerFactory.DMSTimer(Log, "VolumeCreateRendition"))
            {
                try
                {
                    // A new client is built for every call and is never shared between methods;
                    // Open is called only when the client is a WCF channel, and other client types
                    // are used as they come.
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // The stream is only placed in the request; this method neither rewinds nor
                    // disposes it, so the caller still owns it after the call returns or throws.
                    CreateRenditionWithResponse response = driverService.VolumeCreateRendition(new VolumeCreateRenditionRequest
                    {
                        Volume = volume,
                        FullPath = fullPath,
                        DocumentType = documentType,
                        Attributes = attributes,
                        NextVersion = nextVersion,
                        Stream = bw,
                        ContentType = contentType,
                        cachedCredential = this.LoggedOnUser
                    });
                    // Success is decided only by the response flag; Message is read only on the
                    // failure path below.
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // Records which repository endpoint produced the rendition, so the
                            // object carries that name after it leaves this method.
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    // Checking IsErrorEnabled first skips building the message string when error
                    // logging is off.
                    if (Log.IsErrorEnabled) Log.Error("VolumeCreateRendition failed: " + response.Message);
                    // The service message is used as both the fault detail and the fault reason.
                    // Callers therefore see the same text whether they read the typed DmsFault or
                    // only the reason.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Every exception passes through here, including the FaultException thrown
                    // just above for a failed response, so one failed call writes two error
                    // entries: one with the message, one with the exception.
                    if (Log.IsErrorEnabled) Log.Error("VolumeCreateRendition threw exception: ", ex);
                    // A bare throw keeps the original stack trace, and nothing is swallowed or
                    // wrapped: service faults, channel errors and the fault built above all reach
                    // the caller unchanged.
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        // Dispose runs after Close or Abort, and it also runs when the client is
                        // not an IClientChannel.
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one folder by path. On success a non-null folder gets both EndPointName and the
        /// volume argument; a null folder is returned as null without a fault.
        /// </summary>
        public virtual DmsFolder VolumeSelectSingleFolder(DmsVolume volume, string path)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeSelectSingleFolder"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // The credential is sent as the first argument here, not inside a request
                    // object as in VolumeCreateRendition.
                    DmsFolderResponse response = driverService.VolumeSelectSingleFolder(this.LoggedOnUser, volume, path);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            // Replaces whatever Volume the service returned with the caller's own
                            // volume instance, so the folder refers to the same object the caller
                            // passed in.
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VolumeSelectSingleFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeSelectSingleFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a document on the volume by initialID and, like the folder lookup, marks a
        /// non-null result with EndPointName and the caller's volume; a null result on success is
        /// returned as is.
        /// </summary>
        public virtual DmsDocument VolumeGetDmsDocument(DmsVolume volume, string initialID)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDmsDocument"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // Neither the volume nor initialID is checked here; a null value is sent to
                    // the service, and its response decides the outcome.
                    DmsDocumentResponse response = driverService.VolumeGetDmsDocument(this.LoggedOnUser, volume, initialID);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = volume;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsDocument failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDmsDocument threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// gets attributes for the document type passed in
        /// </summary>
        public virtual IList<AttributeType> VolumeGetAttributes(DmsVolume volume, string nativeDocType)
        {
            // The returned list is the same instance the service sent, changed in place by the
            // loop below rather than copied.
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetAttributes"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    ListAttributeTypeResponse response =
                        driverService.VolumeGetAttributes(this.LoggedOnUser, volume, nativeDocType);
                    // Unlike the single-object methods, the list is not checked for null: a
                    // successful response with a null Result makes the loop throw
                    // NullReferenceException, which the catch logs and rethrows. An empty list is
                    // returned empty.
                    if (response.Success)
                    {
                        //Add the Repository name to be available later
                        foreach (AttributeType item in response.Result)
                        {
                            item.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    // Reached only when Success is false; every method here raises the same
                    // FaultException<DmsFault> shape, so callers can catch one exception type for
                    // all of them.
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetAttributes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetAttributes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the document types of a volume, marking each one with EndPointName before
        /// returning the same list instance; an empty list comes back empty, and a null one throws
        /// inside the loop.
        /// </summary>
        public virtual IList<DocumentType> VolumeGetDocumentTypes(DmsVolume volume)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDocumentTypes"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    ListDocumentTypeResponse response = driverService.VolumeGetDocumentTypes(this.LoggedOnUser, volume);
                    if (response.Success)
                    {
                        //Add the Repository name to be available later
                        foreach (DocumentType item in response.Result)
                        {
                            item.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDocumentTypes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetDocumentTypes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Makes no service call, creates no client and starts no timer; every volume, null
        /// included, yields string.Empty.
        /// </summary>
        public virtual string VolumeGetVolumeBaseName(DmsVolume volume)
        {
            // for old repo, not implemented since it was only used for cuncurrency control
            return string.Empty;
        }

        /// <summary>
        /// Lists the folder names under parentPath, with the same in-place EndPointName marking and
        /// the same null-list behaviour as the other list queries.
        /// </summary>
        public virtual IList<FolderNameInfo> VolumeGetFolderNames(DmsVolume dmsVolume, string parentPath)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetFolderNames"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // parentPath is sent as given; the returned items hold only what the service
                    // filled in, plus the EndPointName set below.
                    VolumeGetFolderNamesResponse response = driverService.VolumeGetFolderNames(this.LoggedOnUser, dmsVolume, parentPath);
                    if (response.Success)
                    {
                        //Add the Repository name to be available later
                        foreach (FolderNameInfo item in response.Result)
                        {
                            item.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetFolderNames failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeGetFolderNames threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// download the folder and all its contents (children folders and docs) to a zip file
        /// </summary>
        /// <returns>the remote path to the zip file</returns>
        public virtual string VolumeDownloadFolder(DmsVolume dmsVolume, string folderPath)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeDownloadFolder"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // No EndPointName is attached because the result is a plain string; a null
                    // string on success is returned as null.
                    StringResponse response = driverService.VolumeDownloadFolder(this.LoggedOnUser, dmsVolume, folderPath);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VolumeDownloadFolder failed: " + response.Message);
                    // A failed download uses the same DmsFault as the queries, and no partial path
                    // is returned.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeDownloadFolder threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// download the selected children folders and selected docs to a zip file that is created in the folder
        /// </summary>
        /// <returns>the remote path to the zip file</returns>
        public virtual string VolumeDownloadFolderSelectedChildren(DmsVolume dmsVolume, string folderPath, string[] folderList, string[] fileList)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeDownloadFolderSelectedChildren"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // Both name arrays are sent unchanged; this method checks neither of them for
                    // null, emptiness or duplicates.
                    StringResponse response = driverService.VolumeDownloadFolderSelectedChildren(this.LoggedOnUser, dmsVolume, folderPath, folderList, fileList);
                    if (response.Success)
                    {
                        // As in VolumeDownloadFolder, the string is returned exactly as the
                        // service sent it.
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VolumeDownloadFolderSelectedChildren failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VolumeDownloadFolderSelectedChildren threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }


        #endregion

        #region DmsVersion Methods

        /// <summary>
        /// Returns the primary rendition of a version and marks a non-null result with
        /// EndPointName; unlike the folder and document lookups, no volume is set on it.
        /// </summary>
        public virtual DmsRendition VersionGetPrimaryRendition(DmsVersion version)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VersionGetPrimaryRendition"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // Only the credential and the version are sent; the version alone identifies
                    // which rendition the service returns.
                    DmsRenditionResponse response =
                        driverService.VersionGetPrimaryRendition(this.LoggedOnUser, version);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VersionGetPrimaryRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionGetPrimaryRendition threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the document type of a version, with the same null-guarded marking as the other
        /// single-object version calls.
        /// </summary>
        public virtual DocumentType VersionGetDocumentType(DmsVersion version)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VersionGetDocumentType"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    DocumentTypeResponse response =
                        driverService.VersionGetDocumentType(this.LoggedOnUser, version);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VersionGetDocumentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionGetDocumentType threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the implicit label of a version; a successful response with a null label returns
        /// null rather than raising a fault.
        /// </summary>
        public virtual ImplicitLabel VersionGetImplicitLabel(DmsVersion version)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VersionGetImplicitLabel"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    ImplicitLabelResponse response =
                        driverService.VersionGetImplicitLabel(this.LoggedOnUser, version);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VersionGetImplicitLabel failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionGetImplicitLabel threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the content types of a version; the list is marked in place, and as in the other
        /// list calls, a null list on success ends in a logged NullReferenceException.
        /// </summary>
        public virtual IList<ContentType> VersionGetContentTypes(DmsVersion version)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VersionGetContentTypes"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    ListContentTypeResponse response =
                        driverService.VersionGetContentTypes(this.LoggedOnUser, version);
                    if (response.Success)
                    {
                        //Add the Repository name to be available later
                        foreach (ContentType item in response.Result)
                        {
                            item.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VersionGetContentTypes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionGetContentTypes threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        CloseProxy(driverService);
                    }
                }
            }
        }

        /// <summary>
        /// Lists every rendition of a version, whereas VersionGetPrimaryRendition returns one; each
        /// item gets EndPointName before the list is returned.
        /// </summary>
        public virtual IList<DmsRendition> VersionRenditions(DmsVersion version)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VersionRenditions"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    ListDmsRenditionResponse response =
                        driverService.VersionRenditions(this.LoggedOnUser, version);
                    if (response.Success)
                    {
                        //Add the Repository name to be available later
                        foreach (DmsRendition item in response.Result)
                        {
                            item.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("VersionRenditions failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionRenditions threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        // This is the last call in the method, and it runs after the return value
                        // is fixed or the exception is chosen; the timer's using block then ends.
                        CloseProxy(driverService);
                    }
                }
            }
        }

        #endregion
    }
}
