/*
 * Wraps the folder operations of a remote DMS driver service. Each public method gets a fresh
 * driver proxy and opens it when it is a WCF client channel. It then forwards its arguments, with
 * LoggedOnUser, to the service operation of the same name and unwraps the response envelope. On
 * success the result is stamped with this repository's EndPointName, and versions, documents and
 * folders also get the Volume of the folder passed in. On failure the service message is logged
 * and raised as a FaultException<DmsFault>. Every call runs inside a DMS log timer, and its proxy
 * is handed to CloseProxy in a finally block, so no proxy is shared between calls.
 */
using log4net;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using FileInfo = VELTATIA.TRS.WCF.DMS.Domain.FileInfo;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region IDmsRepositoryGetters

        /// <summary>
        /// Returns the one version that matches path, document type and implicit label in folder.
        /// When the service succeeds without a result, null is passed back unstamped.
        /// </summary>
        public virtual DmsVersion FolderSelectSingleVersion(DmsFolder folder, string path, DocumentType documentType, ImplicitLabel label)
        {
            // Starts as null so the finally block can tell whether a proxy was ever created; if
            // Create throws, there is nothing to close.
            IDmsDriverService dmsRepository = null;
            // The timer's using block encloses the try/finally, so the measured time covers proxy
            // creation, Open, the remote call and CloseProxy, and the timer is disposed even when
            // an exception escapes.
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleVersion"))
            {
                try
                {
                    // A new proxy is created for every call. The cast is null-safe, so a driver
                    // that is not an IClientChannel skips the explicit Open and goes straight to
                    // the call.
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    // LoggedOnUser from this repository is sent as the first argument of every
                    // driver call in this file.
                    DmsVersionResponse response = dmsRepository.FolderSelectSingleVersion(LoggedOnUser, folder, path, documentType, label);
                    // Success alone decides between returning the result and raising a fault;
                    // Message is only read on the failure path.
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            // Sets DmsRepositoryName to this instance's EndPointName, so the
                            // returned object records the endpoint it came through; for example, a
                            // repository whose EndPointName is "Main" returns a version whose
                            // DmsRepositoryName is "Main".
                            response.Result.DmsRepositoryName = EndPointName;
                            // Volume is overwritten with the folder argument's Volume rather than
                            // kept from the response, so the result carries the caller's folder
                            // volume.
                            response.Result.Volume = folder.Volume;
                        }
                        return response.Result;
                    }
                    // The IsErrorEnabled guard skips building the message string when error
                    // logging is off.
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleVersion failed: " + response.Message);
                    // This fault is thrown inside the try, so the catch below also receives it.
                    // One failed response therefore writes two error entries, the "failed:" line
                    // and then the "threw exception:" line, before the fault reaches the caller.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleVersion threw exception: ", ex);
                    // A bare throw rethrows the same exception with its stack trace intact, so
                    // errors from Create, Open, the transport and the fault above all reach the
                    // caller unchanged.
                    throw;
                }
		finally
		{
					// Runs on success, failure and exception alike, so each proxy created here is
					// passed to CloseProxy once.
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Same flow as FolderSelectSingleVersion, but the match uses an explicit list of labels
        /// instead of one implicit label; the list is forwarded to the service as given.
        /// </summary>
        public virtual DmsVersion FolderSelectSingleVersionLabelList(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleVersionLabelList"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    DmsVersionResponse response = dmsRepository.FolderSelectSingleVersionLabelList(LoggedOnUser, folder, path, documentType, labels);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            // As in the single-label variant, Volume comes from folder and not
                            // from the service.
                            response.Result.Volume = folder.Volume;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleVersionLabelList failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Also catches the fault thrown just above, so a failed response is logged
                    // twice.
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleVersionLabelList threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Returns the renditions under path with the given content type, without filtering by
        /// document type. Each rendition is stamped with EndPointName but, unlike versions,
        /// documents and folders, not with a Volume.
        /// </summary>
        public virtual IList<DmsRendition> FolderSelectRenditionsNoDocumentType(DmsFolder folder, string path, ContentType contentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectRenditionsNoDocumentType"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    ListDmsRenditionResponse response = dmsRepository.FolderSelectRenditionsNoDocumentType(LoggedOnUser, folder, path, contentType);
                    if (response.Success)
                    {
                        // The stamp is applied in place to the items of the response list, and
                        // that same list is returned; an empty list comes back empty.
                        foreach (var dmsRendition in response.Result)
                            dmsRendition.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectRenditionsNoDocumentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectRenditionsNoDocumentType threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Like FolderSelectRenditionsNoDocumentType, with documentType added as a further argument
        /// passed through to the service.
        /// </summary>
        public virtual IList<DmsRendition> FolderSelectRenditions(DmsFolder folder, string path, DocumentType documentType, ContentType contentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectRenditions"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    ListDmsRenditionResponse response = dmsRepository.FolderSelectRenditions(LoggedOnUser, folder, path, documentType, contentType);
                    if (response.Success)
                    {
                        // Every rendition in the returned list gets this repository's
                        // EndPointName.
                        foreach (var dmsRendition in response.Result)
                            dmsRendition.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectRenditions failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectRenditions threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        #endregion

        #region IDmsRepositoryCore

        /// <summary>
        /// Deletes folder, forwarding recursive unchanged. A successful response returns with
        /// nothing to stamp, and a failed one becomes a fault.
        /// </summary>
        public virtual void FolderDelete(DmsFolder folder, bool recursive)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderDelete"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    VoidResponse response = dmsRepository.FolderDelete(LoggedOnUser, folder, recursive);
                    if (response.Success)
                    {
                        // The early return still runs the finally block, so the proxy is closed on
                        // this path as well.
                        return;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderDelete failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderDelete threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Asks the service whether path with documentType is in folder. The boolean comes straight
        /// from the response, and nothing is stamped because no object is returned.
        /// </summary>
        public virtual bool FolderContains(DmsFolder folder, string path, DocumentType documentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderContains"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    BoolResponse response = dmsRepository.FolderContains(LoggedOnUser, folder, path, documentType);
                    if (response.Success)
                    {
                        // A false Result on a successful response is returned as false, whereas a
                        // failed response throws rather than returning false.
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderContains failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderContains threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Same as FolderContains, but a label list is also passed to the service along with path
        /// and document type.
        /// </summary>
        public virtual bool FolderContainsWithLabels(DmsFolder folder, string path, DocumentType documentType, IList<Label> labels)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderContainsWithLabels"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    BoolResponse response = dmsRepository.FolderContainsWithLabels(LoggedOnUser, folder, path, documentType, labels);
                    if (response.Success)
                    {
                        // As in FolderContains, false is only returned for a successful response;
                        // failures throw.
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderContainsWithLabels failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderContainsWithLabels threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Selects one document by objectName rather than by path, narrowed by document type and
        /// content type. A non-null result gets both EndPointName and the folder's Volume.
        /// </summary>
        public virtual DmsDocument FolderSelectSingleDocumentWithContentType(DmsFolder folder, string objectName,
            DocumentType documentType, ContentType contentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleDocumentWithContentType"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    DmsDocumentResponse response = dmsRepository.FolderSelectSingleDocumentWithContentType(LoggedOnUser,
                        folder, objectName, documentType, contentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }
                        // Null is returned unchanged when the service succeeds without a document.
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleDocumentWithContentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleDocumentWithContentType threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Selects one document by path and document type. A non-null result is stamped with
        /// EndPointName and folder.Volume; null comes back as null.
        /// </summary>
        public virtual DmsDocument FolderSelectSingleDocument(DmsFolder folder, string path, DocumentType documentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleDocument"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    DmsDocumentResponse response = dmsRepository.FolderSelectSingleDocument(LoggedOnUser, folder, path, documentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleDocument failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleDocument threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Looks up a single folder from folder and path. The returned folder takes its Volume from
        /// the folder argument, overwriting whatever the service supplied.
        /// </summary>
        public virtual DmsFolder FolderSelectSingleFolder(DmsFolder folder, string path)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleFolder"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    DmsFolderResponse response = dmsRepository.FolderSelectSingleFolder(LoggedOnUser, folder, path);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            response.Result.Volume = folder.Volume;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleFolder failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleFolder threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }

        /// <summary>
        /// Selects one rendition by objectName, document type, labels and content type. Only
        /// DmsRepositoryName is stamped here, so Volume stays as the service returned it.
        /// </summary>
        public virtual DmsRendition FolderSelectSingleRendition(DmsFolder folder, string objectName, DocumentType documentType, IList<Label> labels, ContentType contentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleRendition"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    DmsRenditionResponse response = dmsRepository.FolderSelectSingleRendition(LoggedOnUser, folder, objectName, documentType, labels, contentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        // Null is returned when the service succeeds without a rendition.
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled)
                        Log.Error("FolderSelectSingleRendition threw exception: ", ex);
                    throw;
                }
		finally
		{
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);
					}
		}
            }
        }

        #region ContentType
			/// <summary>
			/// Creates a rendition in folder from file, forwarding objectName, documentType,
			/// nextVersion and contentType to the service. FileInfo here is the domain type aliased
			/// in the usings, not System.IO.FileInfo. The created rendition is stamped with
			/// EndPointName only.
			/// </summary>
			public virtual DmsRendition FolderCreateRenditionWithContentType(DmsFolder folder, FileInfo file,
            string objectName, DocumentType documentType, NextVersion nextVersion, ContentType contentType)
        {
            IDmsDriverService dmsRepository = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateRenditionWithContentType"))
            {
                try
                {
                    dmsRepository = DmsRepositoryFactory.Create();
                    (dmsRepository as IClientChannel)?.Open();
                    // Unlike the selects, this call asks the service to create something. Nothing
                    // in this method retries or rolls back, so a failure response or exception
                    // after the call simply propagates to the caller.
                    DmsRenditionResponse response = dmsRepository.FolderCreateRenditionWithContentType(LoggedOnUser, folder, file, objectName, documentType, nextVersion, contentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderCreateRenditionWithContentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FolderCreateRenditionWithContentType threw exception: ", ex);
                    throw;
                }
		finally
		{
					// The proxy is closed even when creation fails, so a caller that retries gets
					// a new proxy from Create.
					if (dmsRepository != null)
					{
						CloseProxy(dmsRepository);	//	for some reason I get exceptions in both if I dont dispose.
					}
		}
            }
        }
        #endregion
        #endregion
    }
}
