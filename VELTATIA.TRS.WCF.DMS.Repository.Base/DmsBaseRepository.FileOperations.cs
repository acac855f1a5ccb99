namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;

    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.WCF.DMS.Contract;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using VELTATIA.TRS.WCF.DMS.ServiceObjects;

    /// <summary>
    /// Class for DMS Repositories
    /// </summary>
    /// <typeparam name="T">Type of service DmsRepositoryFactory</typeparam>
    public abstract partial class DmsBaseRepository<T> : IDmsRepository, IDmsRepositoryProperties, IDmsRepositoryGetters, IDmsRepositoryCore, IDmsExecute, IDmsUnityRegistration, IDisposable where T : DmsRepositoryFactory
    {
        #region DMS File Methods

        /// <summary>
        /// Locks a file on DMS, preventing modification by others.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        public virtual void FileCheckOut(DmsFile file)
        {
            IDmsDriverService service = null;

            // The timer is disposed after the finally block has released the service, so the time
            // it records covers channel open, the remote call and channel close.
            using (LogTimerFactory.DMSTimer(Log, "FileCheckOut"))
            {
                try
                {
                    // A new service instance is created for each call and released in finally, so
                    // no channel is shared between calls or threads.
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    // Calls run as LoggedOnUser, the signed-in user, rather than a service
                    // account, so the driver applies that user's rights to the check-out.
                    var results = service.FileCheckOut(LoggedOnUser, file);

                    // A result that fails is not an exception from the driver. It is turned into a
                    // FaultException<DmsFault> below, carrying the driver's message, so WCF
                    // clients get a typed fault.
                    if (results.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileCheckOut failed: " + results.Message);
                    // The driver's message is used both as the fault detail and as the
                    // FaultReason. A null message gives a FaultReason built from null.
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    // This catch also sees the FaultException thrown just above, so a reported
                    // failure is logged twice, once as "failed" and once as "threw exception". The
                    // bare throw keeps the original stack trace.
                    if (Log.IsErrorEnabled) Log.Error("FileCheckOut threw exception: ", ex);
                    throw;
                }
                finally
                {
                    // The service is null when the factory throws before assignment, so nothing is
                    // closed then. The channel is closed before Dispose so an open channel ends
                    // cleanly. A faulted channel, or one whose Close throws, is aborted instead,
                    // so the exception being rethrown is kept.
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a CheckOut status from a file.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        public virtual void FileUndoCheckOut(DmsFile file)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileUndoCheckOut"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    // Sent as LoggedOnUser, so only that user's check-out is undone as far as the
                    // driver enforces it; failures come back as a fault below.
                    var results = service.FileUndoCheckOut(LoggedOnUser, file);

                    if (results.Success)
                    {
                        return;
                    }

                    // Logged before throwing, and logged again by the catch below because it
                    // catches the fault too.
                    if (Log.IsErrorEnabled) Log.Error("FileUndoCheckOut failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileUndoCheckOut threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Copy a file to another folder.
        /// </summary>
        /// <param name="sourceFile">
        /// The file to be copied.
        /// </param>
        /// <param name="targetLocation">
        /// The folder to where the file will be copied to.
        /// </param>
        /// <param name="objectName">
        /// The desired name of the newly-copied file.
        /// </param>
        /// <param name="docType">
        /// The desired content type of the newly-copied file.
        /// </param>
        /// <param name="initialVersion">
        /// The desired initial version of the newly-copied file.
        /// </param>
        /// <returns>
        /// The DMS File.
        /// </returns>
        public virtual DmsFile FileCopyTo(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string docType, string initialVersion)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileCopyTo"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileCopyTo(
                        LoggedOnUser,
                        sourceFile,
                        targetLocation,
                        objectName,
                        docType,
                        initialVersion);

                    if (results.Success)
                    {
                        // A successful copy can still return a null file. Null is passed back to
                        // the caller as is, and only a non-null file is tagged with the repository
                        // name.
                        if (results.Result is not null)
                        {
                            // EndPointName is stored on the new file so callers know which
                            // repository holds the copy.
                            results.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileCopyTo failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileCopyTo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the file to the target location.
        /// </summary>
        /// <param name="sourceFile">
        /// The source file.
        /// </param>
        /// <param name="targetLocation">
        /// The target location.
        /// </param>
        /// <param name="objectName">
        /// The object name.
        /// </param>
        /// <param name="initialVersion">
        /// The initial version.
        /// </param>
        /// <returns>File DMS</returns>
        /// <exception cref="Exception">Exceptions</exception>
        public virtual DmsFile FileMoveTo(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileMoveTo"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileMoveTo(
                        LoggedOnUser,
                        sourceFile,
                        targetLocation,
                        objectName,
                        initialVersion);

                    if (results.Success)
                    {
                        // As with copy, a null result on success is returned untagged instead of
                        // being treated as a failure.
                        if (results.Result is not null)
                        {
                            results.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileMoveTo failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileMoveTo threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Renames a file in the DMS.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <param name="desPath">
        /// The resulting file path, after the file has been renamed.
        /// </param>
        /// <exception cref="FaultException{T}">An exception wrapper which sits in-between the top-level service and the client.  Any exceptions thrown from the service are wrapped in a SOAP message here before they travel down to the client.</exception>
        /// <exception cref="Exception">All other exceptions.</exception>
        public virtual void FileRename(DmsFile file, string desPath)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileRename"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    // desPath is passed to the driver unchanged; this method does not check or
                    // normalise it.
                    var results = service.FileRename(LoggedOnUser, file, desPath);

                    if (results.Success)
                    {
                        return;
                    }

                    // Logged at error level only if enabled, then rethrown as a typed fault
                    // carrying the driver's message.
                    if (Log.IsErrorEnabled) Log.Error("FileRename failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileRename threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves an IList of all DocumentInfo types from a specific folder, based on parameters.
        /// </summary>
        /// <param name="folder">
        /// Folder object to search
        /// </param>
        /// <param name="searchPattern">
        /// Search pattern, DQL or other
        /// </param>
        /// <param name="includeSubFolder">
        /// Whether to search subfolders of the specified folder
        /// </param>
        /// <param name="displayMode">
        /// Which file types to include in the output
        /// </param>
        /// <returns>
        /// An IList of all DocumentInfo types from a specific folder.
        /// </returns>
        public virtual IList<DmsDocumentInfo> FileSearch(DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileSearch"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileSearch(LoggedOnUser, folder, searchPattern, includeSubFolder, displayMode);

                    if (results.Success)
                    {
                        // Search results are returned without setting DmsRepositoryName, unlike
                        // the file-returning methods, because the items are DmsDocumentInfo. A
                        // null result on success is returned as null.
                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileSearch failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileSearch threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves an IList of DocumentInfo with files and all folders from a specific folder, based on parameters.
        /// </summary>
        /// <param name="folder">
        /// Folder object to search
        /// </param>
        /// <param name="searchPattern">
        /// Search pattern, DQL or other
        /// </param>
        /// <param name="includeSubFolder">
        /// Whether to search subfolders of the specified folder
        /// </param>
        /// <param name="displayMode">
        /// Which file types to include in the output
        /// </param>
        /// <returns>
        /// An IList of all DocumentInfo types from a specific folder.
        /// </returns>
        public virtual IList<DmsDocumentInfo> FileAndFolderSearch(DmsFolder folder, string searchPattern, bool includeSubFolder, DisplayMode displayMode)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileAndFolderSearch"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileAndFolderSearch(LoggedOnUser, folder, searchPattern, includeSubFolder, displayMode);

                    if (results.Success)
                    {
                        // Returned untagged, the same as FileSearch; on success the caller gets
                        // whatever list the driver sent, including null.
                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileAndFolderSearch failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileAndFolderSearch threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Upload a new rendition file which has a file ID and new filename.
        /// </summary>
        /// <param name="dmsFilefile">
        /// The DMS file the rendition belongs to.
        /// </param>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <param name="nextVersion">
        /// The level of new version.
        /// </param>
        /// <param name="contentType">
        /// The content type base on the file extension.
        /// </param>
        /// <returns>
        /// The <see cref="DmsRendition"/>.
        /// </returns>
        public virtual DmsRendition FileCreateRendition(DmsFile dmsFilefile, Domain.FileInfo file, NextVersion nextVersion, ContentType contentType)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileCreateRendition"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    // The rendition is sent against dmsFilefile, the owning DMS file, while file
                    // is the new content, so the two arguments must not be swapped.
                    var results = service.FileCreateRendition(LoggedOnUser, dmsFilefile, file, nextVersion, contentType);

                    if (results.Success)
                    {
                        // The rendition gets the endpoint name only when the driver returns one; a
                        // null rendition on success reaches the caller without error.
                        if (results.Result is not null)
                        {
                            results.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileCreateRendition failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileCreateRendition threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// The file create rendition with stream.
        /// </summary>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="nextVersion">
        /// The next version.
        /// </param>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        /// <returns>
        /// The <see cref="DmsRendition"/>.
        /// </returns>
        public virtual DmsRendition FileCreateRenditionWithStream(Domain.DmsFile file, Stream stream, NextVersion nextVersion, ContentType contentType)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileCreateRenditionWithStream"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    // The streamed call takes a single request object instead of separate
                    // arguments, and the credential travels inside it as cachedCredential. The
                    // stream stays owned by the caller; nothing here closes or rewinds it.
                    var request = new FileCreateRenditionWithStreamRequest
                    {
                        File = file,
                        Stream = stream,
                        NextVersion = nextVersion,
                        ContentType = contentType,
                        cachedCredential = LoggedOnUser,
                    };
                    var results = service.FileCreateRenditionWithStream(request);

                    if (results.Success)
                    {
                        if (results.Result is not null)
                        {
                            // Same tagging rule as the non-stream rendition call: set only on a
                            // non-null result.
                            results.Result.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileCreateRenditionWithStream failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileCreateRenditionWithStream threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Set the file to Read Only state(our custom definition, rather than document functionality).
        /// </summary>
        /// <param name="file">
        /// File object
        /// </param>
        /// <param name="isReadOnly">
        /// Read only state.
        /// </param>
        public virtual void FileSetReadOnly(DmsFile file, bool isReadOnly)
        {
            IDmsDriverService service = null;

            using (LogTimerFactory.DMSTimer(Log, "FileSetReadOnly"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    // Unlike the file-returning methods, nothing on the file object is changed
                    // here after success; callers holding the file must refresh it to see the new
                    // state.
                    var results = service.FileSetReadOnly(LoggedOnUser, file, isReadOnly);

                    if (results.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the files from the D2 with a compund assignment, the primary rendition of the current version of the file.
        /// </summary>
        /// <param name="dmsFile">
        /// The DMS file.
        /// </param>
        /// <param name="customColumns">
        /// The list of custom columns.
        /// </param>
        /// <returns>
        /// The list of DMS files.
        /// </returns>
        public virtual IList<DmsFile> FileGetCompoundCurrentVersionPrimaryRendition(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            IDmsDriverService service = null;

            // The timer label is "FileSetReadOnly" here, not this method's name, and so are both
            // log messages, so timings and errors from this call are recorded under that name and
            // can't be told apart from the read-only call.
            using (LogTimerFactory.DMSTimer(Log, "FileSetReadOnly"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileGetCompoundCurrentVersionPrimaryRendition(LoggedOnUser, dmsFile, customColumns);

                    if (results.Success)
                    {
                        // Every returned file is tagged with this repository's endpoint name. A
                        // null file or a null list from a successful result throws here, and the
                        // catch below logs and rethrows it.
                        foreach (DmsFile dmsFilefile in results.Result)
                        {
                            dmsFilefile.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the files from the D2 with a compund assignment of the current version of file with all the renditions.
        /// </summary>
        /// <param name="dmsFile">
        /// The DMS file.
        /// </param>
        /// <param name="customColumns">
        /// The list of custom columns.
        /// </param>
        /// <returns>
        /// The list of DMS files.
        /// </returns>
        public virtual IList<DmsFile> FileGetCompoundAllRenditionsAtCurrentVersion(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            IDmsDriverService service = null;

            // This method also times and logs under "FileSetReadOnly", so its entries mix with
            // those of FileSetReadOnly and the other compound-version methods.
            using (LogTimerFactory.DMSTimer(Log, "FileSetReadOnly"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileGetCompoundAllRenditionsAtCurrentVersion(LoggedOnUser, dmsFile, customColumns);

                    if (results.Success)
                    {
                        // Each returned file gets this repository's endpoint name, so later calls
                        // can route it back here. A null list or a null item throws before
                        // anything is returned.
                        foreach (DmsFile dmsFilefile in results.Result)
                        {
                            dmsFilefile.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the files from the D2 with a compund assignment, The primary rendition of all the versions of the file.
        /// </summary>
        /// <param name="dmsFile">
        /// The DMS file.
        /// </param>
        /// <param name="customColumns">
        /// The list of custom columns.
        /// </param>
        /// <returns>
        /// The list of DMS files.
        /// </returns>
        public virtual IList<DmsFile> FileGetCompoundAllVersionsPrimaryRendition(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            IDmsDriverService service = null;

            // Timed and logged as "FileSetReadOnly" like the other compound-version methods, so
            // log searches by method name will not find this one.
            using (LogTimerFactory.DMSTimer(Log, "FileSetReadOnly"))
            {
                try
                {
                    service = this.DmsRepositoryFactory.Create();

                    (service as IClientChannel)?.Open();

                    var results = service.FileGetCompoundAllVersionsPrimaryRendition(LoggedOnUser, dmsFile, customColumns);

                    if (results.Success)
                    {
                        // Tags every version's file with the endpoint name. The loop does not
                        // check for nulls, so the service must return a non-null list with
                        // non-null items when it reports success.
                        foreach (DmsFile dmsFilefile in results.Result)
                        {
                            dmsFilefile.DmsRepositoryName = this.EndPointName;
                        }

                        return results.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly failed: " + results.Message);
                    throw new FaultException<DmsFault>(
                        new DmsFault { DmsMessage = results.Message },
                        new FaultReason(results.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileSetReadOnly threw exception: ", ex);
                    throw;
                }
                finally
                {
                    if (service is not null)
                    {
                        CloseProxy(service);
                    }
                }
            }
        }

        #endregion
    }
}
