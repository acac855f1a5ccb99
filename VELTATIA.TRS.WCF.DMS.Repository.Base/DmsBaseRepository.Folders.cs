using System;
using System.ServiceModel;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    /// <summary>
    /// Abstract Base class from which Repository classes shall inherit
    /// 
    /// Contains properties shared between Repository classes
    /// </summary>
    public abstract partial class DmsBaseRepository<T> : IDmsRepository
        where T : DmsRepositoryFactory
    {
        #region Instance methods
        #region IDmsRepository Implementations

        #region Folder Implementation
        /// <summary>
        /// Retrieve information about the folder from the underlying repository
        /// </summary>
        /// <param name="folderList">Requested folder</param>
        /// <returns>The folder information</returns>
        public virtual IList<DmsFolderInfo> FolderListGetFolderInfos(IList<DmsFolder> folderList)
        {
            // Declared outside the try block so that the finally block can close and dispose it
            // even when the call fails.
            IDmsDriverService channel = null;
            // The timer wraps the whole call, including opening and closing the channel, so the
            // logged time covers the round trip and the cleanup.
            using (LogTimerFactory.DMSTimer(Log, "FolderListGetFolderInfos"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    // The factory may return something that is not a WCF client channel; only a
                    // real channel is opened before the call.
                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of folder information objects <FolderInfo>
                    var response = ((IDmsDriver)channel).FolderListGetFolderInfos(LoggedOnUser, folderList);

                    // On success, the results are tagged and returned. Every other path ends in a
                    // FaultException, so this method never returns null because the store reported
                    // a failure.
                    if (response.Success)
                    {
                        // Set the repository name that was set to this repository class instance
                        // in the service layer so it can be used for cross repository joins
                        foreach (var folder in response.Result)
                        {
                            folder.DmsRepositoryName = EndPointName;
                            // Every returned folder takes the volume of the first requested
                            // folder, so a request that mixes folders from different volumes tags
                            // them all with that one volume. An empty folderList makes this index
                            // throw, but only when the response holds at least one item.
                            folder.Volume = folderList[0].Volume;
                        }

                        // Return the result pertaining to folder information
                        return response.Result as IList<DmsFolderInfo>;
                    }
                    
                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderListGetFolderInfos failed: {response.Message}");
                    // A response that reports failure becomes a typed fault, so a WCF client
                    // receives the store's message both as the fault reason and in
                    // DmsFault.DmsMessage.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderListGetFolderInfos threw exception: ", ex);
                    // Both service faults raised above and transport errors pass through here, so
                    // a failed response is logged twice: once as a failure and once as an
                    // exception.
                    throw;
                }
                finally
                {
                    // The channel stays null when DmsRepositoryFactory.Create throws, so nothing
                    // is closed or disposed in that case.
                    if (channel != null)
                    {
                        // Only WCF client channels are closed explicitly; any other
                        // IDmsDriverService the factory returns is only disposed.
                        // Close or Abort runs before Dispose. A faulted channel is aborted, so
                        // Dispose still runs and the exception from the try block propagates.
                        CloseProxy(channel);
                    }
                }
            }
        }

        /// <summary>
        /// Get the requested folder informations and some of areas, documents, folders depending on given depth
        /// </summary>
        /// <param name="folderList">Requested folders</param>
        /// <param name="depth">Number of level containing for each parent folders (onle useful for folders level)</param>
        /// <returns>The folder informations</returns>
        public virtual IList<DmsFolderInfo> FolderListGetFolderInfosWithDepth(IList<DmsFolder> folderList, int depth)
        {
            // Declared outside the try block so that the finally block can release it on every
            // path.
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderListGetFolderInfosWithDepth"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of folder information objects <FolderInfo>
                    var response = ((IDmsDriver)channel).FolderListGetFolderInfosWithDepth(LoggedOnUser, folderList, depth);

                    // The depth only shapes what the store returns; tagging and error handling are
                    // the same as for FolderListGetFolderInfos.
                    if (response.Success)
                    {
                        // Set the repository name that was set to this repository class instance
                        // in the service layer so it can be used for cross repository joins
                        foreach (var folder in response.Result)
                        {
                            folder.DmsRepositoryName = EndPointName;
                            // Every returned folder takes the volume of the first requested
                            // folder, so all requested folders are expected to share one volume.
                            // An empty folderList fails here only if the store returned results.
                            folder.Volume = folderList[0].Volume;
                        }

                        // Return the result pertaining to folder information
                        return response.Result as IList<DmsFolderInfo>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderListGetFolderInfosWithDepth failed: {response.Message}");
                    // A failed response becomes a DmsFault carrying the store's message, which is
                    // then logged a second time by the catch below.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderListGetFolderInfosWithDepth threw exception: ", ex);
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
        /// Get the informations of requested folderes
        /// </summary>
        /// <param name="folderList">Requested folders</param>
        /// <param name="fields">Format needed for each folder field of the folder informations</param>
        /// <returns>The folder informations</returns>
        public virtual IList<DmsFolderInfo> FolderListGetFolderInfosWithFields(IList<DmsFolder> folderList, DmsFolderInfoFields fields)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderListGetFolderInfosWithFields"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of folder information objects <FolderInfo>
                    var response = ((IDmsDriver)channel).FolderListGetFolderInfosWithFields(LoggedOnUser, folderList, fields);

                    // On success, each returned folder info is tagged with this repository's
                    // endpoint name so that results from several repositories can be joined.
                    if (response.Success)
                    {
                        // Set the repository name that was set to this repository class instance
                        // in the service layer so it can be used for cross repository joins
                        foreach (var folder in response.Result)
                        {
                            folder.DmsRepositoryName = EndPointName;
                            // As in the other folder-info lookups, the volume comes from
                            // folderList[0], so mixed-volume requests are all tagged with the
                            // first folder's volume.
                            folder.Volume = folderList[0].Volume;
                        }

                        // Return the result pertaining to folder information
                        return response.Result as IList<DmsFolderInfo>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderListGetFolderInfosWithFields failed: {response.Message}");
                    // The failure message is passed on unchanged as both the fault reason and the
                    // fault detail.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderListGetFolderInfosWithFields threw exception: ", ex);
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
        /// Get the folder informations and some of areas, documents, folders depending on given depth
        /// </summary>
        /// <param name="folderList">Requested folders</param>
        /// <param name="depth">Number of level containing for each parent folders (onle useful for folders level)</param>
        /// <param name="fields">Object that might contains the format needed for each folder field of the folder informations.</param>
        /// <returns>The folder informations</returns>
        public virtual IList<DmsFolderInfo> FolderListGetFolderInfosWithDepthAndFields(IList<DmsFolder> folderList, int depth, DmsFolderInfoFields fields)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderListGetFolderInfosWithDepthAndFields"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of folder information objects <FolderInfo>
                    var response = ((IDmsDriver)channel).FolderListGetFolderInfosWithDepthAndFields(LoggedOnUser, folderList, depth, fields);

                    // Tagging here does not check response.Result for null, unlike
                    // FolderCreateFile and FolderGetDmsFileFromPath, so a successful response is
                    // expected to carry a list.
                    if (response.Success)
                    {
                        // Set the repository name that was set to this repository class instance
                        // in the service layer so it can be used for cross repository joins
                        foreach (var folder in response.Result)
                        {
                            folder.DmsRepositoryName = EndPointName;
                            // The volume is copied from folderList[0] to every result, so this
                            // relies on all requested folders sharing a volume, and an empty list
                            // throws once any result comes back.
                            folder.Volume = folderList[0].Volume;
                        }

                        // Return the result pertaining to folder information
                        return response.Result as IList<DmsFolderInfo>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderListGetFolderInfosWithDepthAndFields failed: {response.Message}");
                    // This fault is rethrown by the catch below after being logged there as well.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderListGetFolderInfosWithDepthAndFields threw exception: ", ex);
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
        /// Adding a range of objects together in a folder
        /// </summary>
        /// <param name="folderList">Adding on the not empty given folder</param>
        /// <param name="list">List of objects to be added in the DmsFolder</param>
        public virtual void FolderListAddRange(IList<DmsFolder> folderList, IList<DmsFolder> list)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderListAddRange"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Add the objects to the folders
                    var response = ((IDmsDriver)channel).FolderListAddRange(LoggedOnUser, folderList, list);

                    // A successful add returns nothing; only a failure produces a fault.
                    if (response.Success)
                        return;

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderListAddRange failed: {response.Message}");
                    // The store's failure message travels to the caller inside the DmsFault
                    // detail.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderListAddRange threw exception: ", ex);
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
        /// Create a file in the specified folder
        /// </summary>
        /// <param name="folder">The folder to create the file into</param>
        /// <param name="name">The name of the file to create</param>
        /// <param name="contentType">The content-type of the file</param>
        /// <param name="nativeType">The native type of the file</param>
        /// <param name="initialVersion">The name of the initial version</param>
        /// <returns>The created file</returns>
        public virtual DmsFile FolderCreateFile(DmsFolder folder, string name, string contentType, string nativeType, string initialVersion)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateFile"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Create the file in the folder
                    var response = ((IDmsDriver)channel).FolderCreateFile(LoggedOnUser, folder,  name, contentType,  nativeType,  initialVersion);

                    if (response.Success)
                    {
                        // Success with no file is allowed and returns null, so callers have to
                        // check for null.
                        if (response.Result != null)
                        {
                            // Set the repository name that was set to this repository class instance
                            // in the service layer so it can be used for cross repository joins
                            response.Result.DmsRepositoryName = EndPointName;
                            // The created file takes the volume of the folder it was created in.
                            response.Result.Volume = folder.Volume;
                            // The endpoint name is set above and the repository reference here, so
                            // the file carries both.
                            SetDmsObjectRepository(response.Result);
                        }

                        //  Return the result pertaining to the created files
                        return response.Result;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderCreateFile failed: {response.Message}");
                    // A failed creation becomes a typed fault carrying the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateFile threw exception: ", ex);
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
        /// Get a file from its path in the specified folder
        /// </summary>
        /// <param name="folder">The folder to find the file in</param>
        /// <param name="path">The name of the file to find</param>
        /// <param name="contentType">The content-type of the file</param>
        /// <returns>The file found</returns>
        public virtual DmsFile FolderGetDmsFileFromPath(DmsFolder folder, string path, string contentType)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetDmsFileFromPath"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get the file at the given path in the folder
                    var response = ((IDmsDriver)channel).FolderGetDmsFileFromPath(LoggedOnUser, folder, path, contentType);

                    if (response.Success)
                    {
                        // A successful lookup may still find no file; in that case null is
                        // returned untagged.
                        if (response.Result != null)
                        {
                            // Set the repository name that was set to this repository class instance
                            // in the service layer so it can be used for cross repository joins
                            response.Result.DmsRepositoryName = EndPointName;
                            // The file inherits the volume of the folder it was looked up in.
                            response.Result.Volume = folder.Volume;
                            // The repository reference is attached only to a file that was found.
                            SetDmsObjectRepository(response.Result);
                        }

                        //  Return the file found
                        return response.Result;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderGetDmsFileFromPath failed: {response.Message}");
                    // A failed lookup becomes a typed fault carrying the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetDmsFileFromPath threw exception: ", ex);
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
        /// Get all version of all files in the specified folder
        /// </summary>
        /// <param name="folder">The folder to retrieve versions from</param>
        /// <returns>The versions of all files in the specified folder</returns>
        public virtual IList<DmsVersion> FolderGetAllVersions(DmsFolder folder)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetAllVersions"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of all folder <VersionInfo> versions
                    var response = ((IDmsDriver)channel).FolderGetAllVersions(LoggedOnUser, folder);

                    if (response.Success)
                    {
                        // Each version is tagged with this endpoint and the folder's volume so
                        // that cross-repository joins can place it.
                        foreach (var version in response.Result)
                        {
                            // Set the repository name that was set to this repository class instance
                            // in the service layer so it can be used for cross repository joins
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        //  Return the result pertaining with the specified folder
                        return response.Result as IList<DmsVersion>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderGetAllVersions failed: {response.Message}");
                    // A failed response becomes a DmsFault carrying the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetAllVersions threw exception: ", ex);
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
        /// Get the current version of all files in the specified folder
        /// </summary>
        /// <param name="folder">The folder to retrieve versions from</param>
        /// <returns>The versions of all files in the specified folder</returns>
        public virtual IList<DmsVersion> FolderGetCurrentVersions(DmsFolder folder)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetCurrentVersions"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of current folder <VersionInfo> versions
                    var response = ((IDmsDriver)channel).FolderGetCurrentVersions(LoggedOnUser, folder);

                    if (response.Success)
                    {
                        // Current versions are tagged the same way as all versions: the endpoint
                        // name plus the folder's volume.
                        foreach (var version in response.Result)
                        {
                            // Set the repository name that was set to this repository class instance
                            // in the service layer so it can be used for cross repository joins
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        //  Return the result pertaining with the specified folder
                        return response.Result as IList<DmsVersion>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderGetCurrentVersions failed: {response.Message}");
                    // A failed response is raised as a DmsFault with the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetCurrentVersions threw exception: ", ex);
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
        /// Get the latest version of all files in the specified folder
        /// </summary>
        /// <param name="folder">The folder to retrieve versions from</param>
        /// <returns>The versions of all files in the specified folder</returns>
        public virtual IList<DmsVersion> FolderGetLatestVersions(DmsFolder folder)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetLatestVersions"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of latest folder <VersionInfo> versions
                    var response = ((IDmsDriver)channel).FolderGetLatestVersions(LoggedOnUser, folder);

                    if (response.Success)
                    {
                        // Latest versions are tagged with the endpoint name and the parent
                        // folder's volume.
                        foreach (var version in response.Result)
                        {
                            // Set the repository name that was set to this repository class instance
                            // in the service layer so it can be used for cross repository joins
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        //  Return the result pertaining with the specified folder
                        return response.Result as IList<DmsVersion>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderGetLatestVersions failed: {response.Message}");
                    // A failed response is raised as a DmsFault with the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetLatestVersions threw exception: ", ex);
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
        /// Get a list of folders in the specified folder
        /// </summary>
        /// <param name="folder">The folder to retrieve folders from</param>
        /// <returns>A list of folders contained within the specified folder</returns>
        public virtual IList<DmsFolder> FolderGetFolders(DmsFolder folder)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetFolders"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of folder objects <Folder> in the folder
                    var response = ((IDmsDriver)channel).FolderGetFolders(LoggedOnUser, folder);

                    if (response.Success)
                    {
                        // Subfolders get a volume and a repository reference, but no
                        // DmsRepositoryName is set here.
                        foreach (var foldr in response.Result)
                        {
                            // Set the volume and the repository of each sub folder
                            foldr.Volume = folder.Volume;
                            // The repository reference lets each subfolder be used in further
                            // calls against this repository.
                            SetDmsObjectRepository(foldr);
                        }

                        // Return the result pertaining to folders
                        return response.Result as IList<DmsFolder>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderGetFolders failed: {response.Message}");
                    // A failed response becomes a typed fault carrying the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetFolders threw exception: ", ex);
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
        /// Get a list of documents in the specified folder
        /// </summary>
        /// <param name="folder">The folder to retrieve documents from</param>
        /// <returns>A list of documents contained within the specified folder</returns>
        public virtual IList<DmsDocument> FolderGetDocuments(DmsFolder folder)
        {
            IDmsDriverService channel = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetDocuments"))
            {
                try
                {
                    // Create service client
                    channel = DmsRepositoryFactory.Create();

                    if (channel is IClientChannel client)
                        client.Open();

                    // Get a list of document objects <Document> in the folder
                    var response = ((IDmsDriver)channel).FolderGetDocuments(LoggedOnUser, folder);

                    if (response.Success)
                    {
                        // Documents get the endpoint name and the folder's volume, but no
                        // repository reference, unlike subfolders and files.
                        foreach (var document in response.Result)
                        {
                            // Set the repository name that was set to this repository class instance
                            // in the service layer so it can be used for cross repository joins
                            document.DmsRepositoryName = EndPointName;
                            document.Volume = folder.Volume;
                        }

                        // Return the result pertaining to documents
                        return response.Result as IList<DmsDocument>;
                    }

                    // Error in the response
                    if (Log.IsErrorEnabled) Log.Error($"FolderGetDocuments failed: {response.Message}");
                    // A failed response becomes a typed fault carrying the store's message.
                    throw new FaultException<DmsFault>(
                        detail: new DmsFault { DmsMessage = response.Message },
                        reason: new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Log the exception then rethrow to web client.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetDocuments threw exception: ", ex);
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
        #endregion Folder Implementation
        #endregion IDmsRepository Implementations
        #endregion Instance methods
    }
}
