/*
 * Runs folder-level queries against the DMS repository for the logged-on user. Each query forwards
 * one request for a folder's documents, versions or rendition infos to a driver service created
 * for that call. Every method follows the same order: create the driver proxy, open it when it is
 * a WCF client channel, call the matching driver operation, then on success stamp each returned
 * item with this repository's endpoint name and the folder's volume and return the driver's own
 * list. A response without success is logged and turned into a FaultException carrying a DmsFault,
 * and any exception is logged and rethrown unchanged. The proxy is handed to CloseProxy in a
 * finally block, and the whole call, closing included, runs inside a named DMS log timer.
 */
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Unity.Lifetime;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        /// <summary>
        /// Returns the documents the driver selects in the folder for the given path and document
        /// type. The list comes back as the driver produced it, with its items changed in place.
        /// </summary>
        public virtual IList<DmsDocument> FolderSelectDocuments(DmsFolder folder, string path, DocumentType documentType)
        {
            // Declared before the try so the finally block can see it. It stays null if Create
            // throws, so CloseProxy is not called for a proxy that was never made.
            IDmsDriverService driverService = null;
            // The timer is disposed only after the finally block has run, so its measured time
            // covers creating, opening, calling and closing the proxy.
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectDocuments"))
            {
                try
                {
                    // A new proxy is made on every call, so no channel state is shared between
                    // calls. The next line opens it explicitly only when it is a WCF
                    // IClientChannel; other implementations are used as they are.
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();

                    // The driver receives this repository's LoggedOnUser together with the
                    // caller's arguments. Its response carries Success, Message and Result.
                    ListDmsDocumentResponse driverResponse = driverService.FolderSelectDocuments(LoggedOnUser, folder, path, documentType);

                    // Only a successful response is stamped and returned; any other response goes
                    // to the fault branch, whatever Result holds.
                    if (driverResponse.Success)
                    {
                        // An empty Result skips the loop and returns an empty list. A null Result
                        // makes the foreach throw a NullReferenceException, which the catch below
                        // logs and rethrows.
                        foreach (var document in driverResponse.Result)
                        {
                            // Overwrites whatever the driver set: for example, three returned
                            // documents all get this repository's EndPointName and the same
                            // folder.Volume. The folder is dereferenced only here, so a null
                            // folder throws at this point, after the driver call has already been
                            // made.
                            document.DmsRepositoryName = EndPointName;
                            document.Volume = folder.Volume;
                        }

                        // Returns the same list object the driver produced, so the stamped values
                        // are what the caller sees.
                        return driverResponse.Result;
                    }
                    else
                    {
                        // Checking IsErrorEnabled first avoids building the concatenated message
                        // when error logging is off.
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderSelectDocuments failed: " + driverResponse.Message);
                        // The driver's message goes both into the DmsFault detail and into the
                        // fault reason. This exception is itself caught by the catch below, so a
                        // failed response is logged twice, once as failed and once as thrown.
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    // Catches anything from creating, opening, calling or stamping, as well as the
                    // fault thrown above. It logs the exception object with its stack trace before
                    // letting it propagate.
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectDocuments threw exception: ", Ex);
                    // A bare throw keeps the original exception object and stack trace, so a
                    // FaultException<DmsFault> reaches the caller as a FaultException<DmsFault>.
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike. If Open threw, the proxy is already
                    // non-null and is still passed to CloseProxy.
                    if (driverService != null)
                    {
                        // The proxy goes to CloseProxy whichever way the try block was left.
                        CloseProxy(driverService);
                    }
                }
            }
        }


        /// <summary>
        /// Same flow as FolderSelectDocuments, except that an object name takes the place of the
        /// path and a content type is also forwarded to the driver.
        /// </summary>
        public virtual IList<DmsDocument> FolderSelectDocumentsWithContentType(DmsFolder folder, string objectName, DocumentType documentType, ContentType contentType)
        {
            IDmsDriverService driverService = null;
            // The timer name matches the method name, so log timings for the two document
            // selectors can be told apart.
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectDocumentsWithContentType"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();

                    // All four selection arguments are passed through unchanged, along with
                    // LoggedOnUser.
                    ListDmsDocumentResponse driverResponse = driverService.FolderSelectDocumentsWithContentType(LoggedOnUser, folder, objectName, documentType, contentType);

                    if (driverResponse.Success)
                    {
                        // An empty list is returned as is; a null Result throws inside the foreach
                        // and ends up in the catch below.
                        foreach (var document in driverResponse.Result)
                        {
                            // Stamped exactly as in FolderSelectDocuments: the repository endpoint
                            // name and the requested folder's volume overwrite the driver's
                            // values.
                            document.DmsRepositoryName = EndPointName;
                            document.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderSelectDocumentsWithContentType failed: " + driverResponse.Message);
                        // A failed response becomes a FaultException<DmsFault> with the driver's
                        // message as both detail and reason. The catch below logs it again before
                        // it leaves the method.
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectDocumentsWithContentType threw exception: ", Ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        // The proxy is closed even when the driver reported failure or stamping
                        // threw.
                        CloseProxy(driverService);
                    }
                }
            }
        }


        /// <summary>
        /// Returns info records for the primary rendition of the current version of the folder's
        /// documents. The requested fields and custom columns are forwarded to the driver.
        /// </summary>
        public virtual IList<DmsDocumentInfo> FolderGetCurrentVersionPrimaryRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetCurrentVersionPrimaryRenditionInfos"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // Unlike the document selectors, the info queries pass fields and
                    // customColumns through to the driver unchanged, alongside LoggedOnUser and
                    // the folder.
                    ListDmsDocumentInfoResponse driverResponse = driverService.FolderGetCurrentVersionPrimaryRenditionInfos(LoggedOnUser, folder, fields, customColumns);

                    if (driverResponse.Success)
                    {
                        // Info records are stamped like documents: each DmsDocumentInfo gets this
                        // repository's endpoint name and the folder's volume.
                        foreach (var documentInfo in driverResponse.Result)
                        {
                            documentInfo.DmsRepositoryName = EndPointName;
                            documentInfo.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderGetCurrentVersionPrimaryRenditionInfos failed: " + driverResponse.Message);
                        // Failure handling is identical to the document selectors: log, throw a
                        // FaultException<DmsFault>, then log again in the catch.
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderGetCurrentVersionPrimaryRenditionInfos threw exception: ", Ex);
                    // Rethrows without wrapping, so callers see the same exception type the driver
                    // call, the stamping or the fault branch produced.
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
        /// Same flow as FolderGetCurrentVersionPrimaryRenditionInfos, but it calls the driver's
        /// current-version, all-renditions operation.
        /// </summary>
        public virtual IList<DmsDocumentInfo> FolderGetCurrentVersionAllRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetCurrentVersionAllRenditionInfos"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // Only the driver operation differs from the primary-rendition variant; the
                    // arguments are the same four.
                    ListDmsDocumentInfoResponse driverResponse = driverService.FolderGetCurrentVersionAllRenditionInfos(LoggedOnUser, folder, fields, customColumns);

                    if (driverResponse.Success)
                    {
                        foreach (var documentInfo in driverResponse.Result)
                        {
                            // Every returned info record, whatever its rendition, gets the same
                            // endpoint name and folder volume.
                            documentInfo.DmsRepositoryName = EndPointName;
                            documentInfo.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderGetCurrentVersionAllRenditionInfos failed: " + driverResponse.Message);
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    // Also reached for the fault thrown just above, so failed responses appear
                    // twice in the error log.
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderGetCurrentVersionAllRenditionInfos threw exception: ", Ex);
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
        /// Current-version variant that also forwards a list of content types to the driver.
        /// </summary>
        public virtual IList<DmsDocumentInfo> FolderGetCurrentVersionRenditionInfos(DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetCurrentVersionRenditionInfos"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // The contentTypes list is forwarded as received, with no check here for null
                    // or empty.
                    ListDmsDocumentInfoResponse driverResponse = driverService.FolderGetCurrentVersionRenditionInfos(LoggedOnUser, folder, contentTypes, fields, customColumns);

                    if (driverResponse.Success)
                    {
                        foreach (var documentInfo in driverResponse.Result)
                        {
                            // The stamping loop is the same as in the other info queries; an empty
                            // result simply returns an empty list.
                            documentInfo.DmsRepositoryName = EndPointName;
                            documentInfo.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderGetCurrentVersionRenditionInfos failed: " + driverResponse.Message);
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderGetCurrentVersionRenditionInfos threw exception: ", Ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        // The proxy is closed before the timer is disposed, since the using block
                        // encloses this finally.
                        CloseProxy(driverService);
                    }
                }
            }
        }


        /// <summary>
        /// All-versions counterpart of FolderGetCurrentVersionPrimaryRenditionInfos, calling the
        /// driver's all-versions primary-rendition operation with the same arguments.
        /// </summary>
        public virtual IList<DmsDocumentInfo> FolderGetAllVersionPrimaryRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetAllVersionPrimaryRenditionInfos"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // The arguments match the current-version call; only the driver operation
                    // selected differs.
                    ListDmsDocumentInfoResponse driverResponse = driverService.FolderGetAllVersionPrimaryRenditionInfos(LoggedOnUser, folder, fields, customColumns);

                    if (driverResponse.Success)
                    {
                        foreach (var documentInfo in driverResponse.Result)
                        {
                            // Info records for every version of a document receive the same
                            // endpoint name and the same folder volume.
                            documentInfo.DmsRepositoryName = EndPointName;
                            documentInfo.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderGetAllVersionPrimaryRenditionInfos failed: " + driverResponse.Message);
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderGetAllVersionPrimaryRenditionInfos threw exception: ", Ex);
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
        /// All-versions, all-renditions variant; its flow and error handling match the other info
        /// queries.
        /// </summary>
        public virtual IList<DmsDocumentInfo> FolderGetAllVersionAllRenditionInfos(DmsFolder folder, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetAllVersionAllRenditionInfos"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // The driver returns a flat ListDmsDocumentInfoResponse here too, and each of
                    // its items is stamped below.
                    ListDmsDocumentInfoResponse driverResponse = driverService.FolderGetAllVersionAllRenditionInfos(LoggedOnUser, folder, fields, customColumns);

                    if (driverResponse.Success)
                    {
                        foreach (var documentInfo in driverResponse.Result)
                        {
                            documentInfo.DmsRepositoryName = EndPointName;
                            documentInfo.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderGetAllVersionAllRenditionInfos failed: " + driverResponse.Message);
                        // Same fault construction as the other methods, with the driver's message
                        // as detail and reason.
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderGetAllVersionAllRenditionInfos threw exception: ", Ex);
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
        /// All-versions variant that also forwards a list of content types to the driver.
        /// </summary>
        public virtual IList<DmsDocumentInfo> FolderGetAllVersionRenditionInfos(DmsFolder folder, IList<ContentType> contentTypes, DmsDocumentInfoFields fields, IList<DmsCustomColumn> customColumns, bool versionsSameRow)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderGetAllVersionRenditionInfos"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();
                    // contentTypes comes before fields and customColumns in the driver call,
                    // matching the current-version content-type variant.
                    ListDmsDocumentInfoResponse driverResponse = driverService.FolderGetAllVersionRenditionInfos(LoggedOnUser, folder, contentTypes, fields, customColumns);

                    if (driverResponse.Success)
                    {
                        foreach (var documentInfo in driverResponse.Result)
                        {
                            documentInfo.DmsRepositoryName = EndPointName;
                            // The volume comes from the requested folder, not from anything the
                            // driver returned.
                            documentInfo.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderGetAllVersionRenditionInfos failed: " + driverResponse.Message);
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderGetAllVersionRenditionInfos threw exception: ", Ex);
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
        /// Returns versions rather than documents, selected by path, document type and an implicit
        /// label that are forwarded to the driver. Stamping and error handling match the document
        /// selectors.
        /// </summary>
        public virtual IList<DmsVersion> FolderSelectVersions(DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectVersions"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();

                    // The response type is ListDmsVersionResponse, so Result holds DmsVersion
                    // items.
                    ListDmsVersionResponse driverResponse = driverService.FolderSelectVersions(LoggedOnUser, folder, path, documentType, label);

                    if (driverResponse.Success)
                    {
                        foreach (var version in driverResponse.Result)
                        {
                            // Each DmsVersion gets this repository's endpoint name and the
                            // folder's volume, the same as documents and info records.
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderSelectVersions failed: " + driverResponse.Message);
                        // A failed version query raises the same FaultException<DmsFault> shape as
                        // the other methods.
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectVersions threw exception: ", Ex);
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        // As elsewhere, CloseProxy is skipped only when Create itself threw.
                        CloseProxy(driverService);
                    }
                }
            }
        }


        /// <summary>
        /// Variant of FolderSelectVersions that takes a list of labels instead of a single implicit
        /// label.
        /// </summary>
        public virtual IList<DmsVersion> FolderSelectVersionsWithLabels(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels)
        {
            IDmsDriverService driverService = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectVersionsWithLabels"))
            {
                try
                {
                    driverService = DmsRepositoryFactory.Create();
                    (driverService as IClientChannel)?.Open();

                    // The labels list is passed to the driver unchanged, with LoggedOnUser,
                    // folder, path and document type.
                    ListDmsVersionResponse driverResponse = driverService.FolderSelectVersionsWithLabels(LoggedOnUser, folder, path, documentType, labels);

                    if (driverResponse.Success)
                    {
                        foreach (var version in driverResponse.Result)
                        {
                            // Stamping overwrites the driver's values on each version with the
                            // endpoint name and folder volume.
                            version.DmsRepositoryName = EndPointName;
                            version.Volume = folder.Volume;
                        }

                        return driverResponse.Result;
                    }
                    else
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("FolderSelectVersionsWithLabels failed: " + driverResponse.Message);
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = driverResponse.Message },
                                                           new FaultReason(driverResponse.Message));
                    }
                }
                catch (Exception Ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectVersionsWithLabels threw exception: ", Ex);
                    // Rethrows the original exception after logging it, so the caller receives
                    // either the driver's exception or the FaultException<DmsFault> built above.
                    throw;
                }
                finally
                {
                    if (driverService != null)
                    {
                        // Handing the proxy to CloseProxy here completes the create, open, call,
                        // close sequence every method in this class follows.
                        CloseProxy(driverService);
                    }
                }
            }
        }
    }
}
