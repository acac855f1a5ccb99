/*
 * Passes folder creation, rename, copy, trash and current-version requests to a remote DMS driver
 * service, creating a new proxy from DmsRepositoryFactory for every call. Each method has the same
 * shape: a timer scope, proxy creation, a call that sends LoggedOnUser plus the caller's
 * arguments, then a branch on the response's Success flag. On success, returned objects get the
 * Volume of the caller's folder and either SetDmsObjectRepository or this repository's
 * EndPointName. On failure the service message is logged and raised as FaultException<DmsFault>.
 * Every method closes its proxy in finally.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository, IDmsRepositoryProperties, IDmsRepositoryGetters, IDmsRepositoryCore, IDmsExecute, IDmsUnityRegistration, IDisposable where T: DmsRepositoryFactory
    {
        #region "Folder Interface"

        #region "Create Functions"

        /// <summary>
        /// Creates one folder through the service for the given folder and path; when the service
        /// reports success with a null Result, null is returned without any stamping.
        /// </summary>
        public virtual DmsFolder FolderCreateFolder(DmsFolder folder, string path)
        {
            // Declared outside try so finally can see it; it is still null in finally only when
            // DmsRepositoryFactory.Create threw.
            IDmsDriverService proxy = null;
            // The using block wraps try, catch and finally, so the timer is disposed only after
            // the proxy is closed, on both return and throw, and its span covers proxy creation,
            // the remote call and closing.
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateFolder"))
            {
                try
                {
                    // Each call gets its own proxy and none is kept in this file, so calls never
                    // share a channel. The as-cast gives null for a proxy that is not an
                    // IClientChannel, and ?. then skips Open.
                    proxy = DmsRepositoryFactory.Create();
                    ((proxy as IClientChannel))?.Open();

                    // The driver receives the caller's folder object and path unchanged, with
                    // LoggedOnUser as the first argument, as in every call in this file.
                    DmsFolderResponse response = proxy.FolderCreateFolder(LoggedOnUser, folder,path);
                    // Result is read only when Success is true; a false Success never returns a
                    // value and always ends in the fault below.
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // Volume is copied from the argument folder onto the result,
                            // overwriting whatever Volume the service sent, so a folder created
                            // inside volume "A" also reports "A".
                            response.Result.Volume = folder.Volume;
                            // Volume is set before SetDmsObjectRepository is called on the same
                            // object; the create methods and TrashRetrieve use this call, while
                            // the document, rename and version methods set DmsRepositoryName =
                            // EndPointName directly.
                            SetDmsObjectRepository(response.Result);
                        }

                        return response.Result;
                    }
                    else
                    {
                        // The FaultException thrown next is raised inside the same try, so the
                        // catch below logs it a second time; a service-reported failure therefore
                        // produces two error log entries.
                        if (Log.IsErrorEnabled) Log.Error("FolderCreateFolder failed: " + response.Message);
                        // The service message goes into both the typed DmsFault detail and the
                        // FaultReason, so a caller can read it from the detail or from the
                        // exception's Message.
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    // Catches every exception type, including the fault thrown above. The
                    // exception object is passed to log4net so its stack trace is logged. The
                    // plain throw below rethrows the same exception with its stack trace kept, so
                    // callers see the original type.
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateFolder threw exception: ", e);
                    throw;
                }
                finally
                {
                    // The proxy is null only when the factory itself threw, so there is nothing to
                    // close. Otherwise the channel is closed, or aborted if closing fails, before
                    // it is disposed, and this runs on success, failure and exception alike.
                    if (proxy != null)
                    {
                        CloseProxy(proxy);
                    }
                }
            }
        }

        /// <summary>
        /// Sends all paths in one request and returns the service's list of created folders; paths
        /// is passed through as given.
        /// </summary>
        public virtual IList<DmsFolder> FolderCreateFolders(DmsFolder folder, List<string> paths)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateFolders"))
            {
                try
                {
                    // Opened the same way as in FolderCreateFolder, before the remote call.
                    proxy = DmsRepositoryFactory.Create();
                    ((proxy as IClientChannel))?.Open();

                    ListDmsFolderResponse response = proxy.FolderCreateFolders(LoggedOnUser, folder, paths);
                    if (response.Success)
                    {
                        // The returned list is updated in place and returned as is: for two paths,
                        // both returned folders get folder.Volume and are passed to
                        // SetDmsObjectRepository.
                        foreach (var item in response.Result)
                        {
                            item.Volume = folder.Volume;
                            SetDmsObjectRepository(item);
                        }

                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderCreateFolders failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    // A fault thrown by the failure branch is logged here after already being
                    // logged once above, then rethrown unchanged.
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateFolders threw exception: ", e);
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
        /// Creates a folder by name with a nativeType string passed through to the service
        /// unchanged; the result is stamped like FolderCreateFolder's.
        /// </summary>
        public virtual DmsFolder FolderCreateFolderWithNativeType(DmsFolder folder, string name, string nativeType)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateFolderWithNativeType"))
            {
                try
                {
                    // No explicit Open here; for a WCF client channel, the first operation call
                    // opens it implicitly.
                    proxy = DmsRepositoryFactory.Create();

                    // name and nativeType travel as separate arguments, and no path is sent.
                    DmsFolderResponse response = proxy.FolderCreateFolderWithNativeType(LoggedOnUser, folder, name, nativeType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.Volume = folder.Volume;
                            // As with the other create methods, SetDmsObjectRepository is used
                            // rather than EndPointName.
                            SetDmsObjectRepository(response.Result);
                        }

                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderCreateFolderWithNativeType failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateFolderWithNativeType threw exception: ", e);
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
        /// Creates a document for the given folder, path and DocumentType and returns it stamped
        /// with this repository's EndPointName and the folder's Volume.
        /// </summary>
        public virtual DmsDocument FolderCreateDocument(DmsFolder folder, string path, DocumentType documentType)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateDocument"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();

                    // The call returns a DmsDocumentResponse, whose Result is a DmsDocument rather
                    // than a folder.
                    DmsDocumentResponse response = proxy.FolderCreateDocument(LoggedOnUser, folder, path, documentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // The document is not passed to SetDmsObjectRepository; it only gets
                            // DmsRepositoryName set to EndPointName.
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }

                        // Null when the service succeeds without a document; the stamping above is
                        // skipped in that case.
                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderCreateDocument failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateDocument threw exception: ", e);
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

        #endregion //Create Functions"

        #region "Rename Functions"

        /// <summary>
        /// Renames through the service and returns the folder object the service sends back; the
        /// caller should use that return value to see the new name.
        /// </summary>
        public virtual DmsFolder FolderRename(DmsFolder folder, string newName)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderRename"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();

                    DmsFolderResponse response = proxy.FolderRename(LoggedOnUser, folder, newName);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // A non-null renamed folder gets EndPointName and the Volume of the
                            // folder argument, the same stamping that FolderCreateDocument gives a
                            // document.
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }


                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderRename failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderRename threw exception: ", e);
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

        #endregion // "Rename Functions"

        #region "CopyToFolder"

        /// <summary>
        /// Copies the objects named in listPath from sourceVolume into desFolder and returns the
        /// service's list of strings. When isDeleteSourceObject is true, that flag is passed to the
        /// service with the copy request.
        /// </summary>
        public virtual List<string> CopyToFolder(
            string sourceVolume,
            List<string> listPath,
            DmsFolder desFolder,
            bool isDeleteSourceObject
            )
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "CopyToFolder"))
            {
                try
                {
                    // No Open call before the copy; all five arguments are forwarded to the driver
                    // without checks.
                    proxy = DmsRepositoryFactory.Create();

                    ListStringResponse response = proxy.CopyToFolder(LoggedOnUser, sourceVolume, listPath, desFolder, isDeleteSourceObject);
                    if (response.Success)
                    {
                        // The strings need no Volume or repository stamping. The as-cast yields
                        // null rather than throwing when the object in Result is not a
                        // List<string>.
                        return response.Result as List<string>;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("CopyToFolder failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("CopyToFolder threw exception: ", e);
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
        #endregion //CopyToFolder"

        #region "Trash Functions"

        /// <summary>
        /// Lists trash entries for a folder, filtered by the type string the service receives, and
        /// gives every returned object the folder's Volume and repository binding.
        /// </summary>
        public virtual IList<DmsObject> TrashRetrieve(DmsFolder folder, string type)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "TrashRetrieve"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();

                    ListDmsObjectResponse response = proxy.TrashRetrieve(LoggedOnUser, folder, type);
                    if (response.Success)
                    {
                        // Objects are stamped in the service's own list, which is then returned;
                        // an empty list skips the loop and is returned empty.
                        foreach (var dmsObject in response.Result)
                        {
                            dmsObject.Volume = folder.Volume;
                            SetDmsObjectRepository(dmsObject);
                        }
                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("TrashRetrieve failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("TrashRetrieve threw exception: ", e);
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
        /// Restores a file from trash. Success and Result are separate: Success false throws a
        /// fault, while Success true returns the service's Result, which can itself be false.
        /// </summary>
        public virtual bool TrashRestore(DmsFile file)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "TrashRestore"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();

                    // Only the file and LoggedOnUser are sent; no folder or Volume is involved, so
                    // nothing is stamped.
                    BoolResponse response = proxy.TrashRestore(LoggedOnUser, file);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("TrashRestore failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("TrashRestore threw exception: ", e);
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
        /// Permanently erases a trashed file through the service, with the same two outcomes as
        /// TrashRestore: a fault when Success is false, otherwise the service's Result, which may
        /// be true or false.
        /// </summary>
        public virtual bool TrashErase(DmsFile file)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "TrashErase"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();

                    BoolResponse response = proxy.TrashErase(LoggedOnUser, file);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("TrashErase failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("TrashErase threw exception: ", e);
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

        #endregion //Trash Functions"

        #region "File Select Current Version"

        /// <summary>
        /// Returns the current versions under a folder and path. Each version gets this
        /// repository's EndPointName and the folder's Volume, in place in the service's list.
        /// </summary>
        public virtual IList<DmsVersion> FolderSelectCurrentVersions(DmsFolder folder, string path)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectCurrentVersions"))
            {
                try
                {
                    // No explicit Open, unlike the two single-version methods and the DocumentType
                    // variant below.
                    proxy = DmsRepositoryFactory.Create();

                    ListDmsVersionResponse response = proxy.FolderSelectCurrentVersions(LoggedOnUser, folder, path);
                    if (response.Success)
                    {
                        // Versions get DmsRepositoryName = EndPointName instead of a
                        // SetDmsObjectRepository call, matching FolderCreateDocument and
                        // FolderRename.
                        foreach (var version in response.Result)
                        {
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderSelectCurrentVersions failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectCurrentVersions threw exception: ", e);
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
        /// Same as FolderSelectCurrentVersions, except DocumentType is passed to the service and
        /// the channel is opened explicitly first.
        /// </summary>
        public virtual IList<DmsVersion> FolderSelectCurrentVersionsWithDocumentType(DmsFolder folder, string path, DocumentType documentType)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectCurrentVersionsWithDocumentType"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    ((proxy as IClientChannel))?.Open();

                    ListDmsVersionResponse response = proxy.FolderSelectCurrentVersionsWithDocumentType(LoggedOnUser, folder, path, documentType);
                    if (response.Success)
                    {
                        // Each version in the returned list receives the same EndPointName and
                        // Volume; a call that finds three versions stamps all three identically.
                        foreach (var version in response.Result)
                        {
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderSelectCurrentVersionsWithDocumentType failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectCurrentVersionsWithDocumentType threw exception: ", e);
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
        /// Returns one current version for a folder and path. A null Result on success is returned
        /// as null rather than raised as a fault.
        /// </summary>
        public virtual DmsVersion FolderSelectSingleCurrentVersion(DmsFolder folder, string path)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleCurrentVersion"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    ((proxy as IClientChannel))?.Open();

                    // The service returns a single DmsVersionResponse rather than a list, so there
                    // is no loop.
                    DmsVersionResponse response = proxy.FolderSelectSingleCurrentVersion(LoggedOnUser, folder, path);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // Stamping is skipped when Result is null, so the null check comes
                            // before both assignments.
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }

                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentVersion failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentVersion threw exception: ", e);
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
        /// The single-version counterpart of FolderSelectCurrentVersionsWithDocumentType: it opens
        /// the channel, forwards the DocumentType and stamps a non-null result with EndPointName
        /// and the folder's Volume.
        /// </summary>
        public virtual DmsVersion FolderSelectSingleCurrentVersionWithDocumentType(DmsFolder folder, string path, DocumentType documentType)
        {
            IDmsDriverService proxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleCurrentVersionWithDocumentType"))
            {
                try
                {
                    proxy = DmsRepositoryFactory.Create();
                    ((proxy as IClientChannel))?.Open();

                    DmsVersionResponse response = proxy.FolderSelectSingleCurrentVersionWithDocumentType(LoggedOnUser, folder, path, documentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }

                        return response.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentVersionWithDocumentType failed: " + response.Message);
                        throw new System.ServiceModel.FaultException<DmsFault>(new DmsFault()
                        {
                            DmsMessage = response.Message
                        }, new FaultReason(response.Message));
                    }
                }
                catch (Exception e)
                {
                    // As in every method here, a fault raised just above reaches this catch, is
                    // logged again and is rethrown with its type and stack unchanged.
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentVersionWithDocumentType threw exception: ", e);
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

        #endregion // File Select Current Version"


        #endregion // Folder Interface
    }
}
