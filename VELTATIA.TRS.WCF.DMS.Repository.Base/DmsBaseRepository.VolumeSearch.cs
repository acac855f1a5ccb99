/*
 * Wraps the volume search and lookup operations of a remote DMS driver service for one repository
 * endpoint, within the partial DmsBaseRepository class. Each method creates a new driver service
 * from the repository factory and opens it when it is a WCF client channel. It then calls the
 * matching driver operation with the logged-on user and closes the proxy in a finally block. A
 * successful response returns its Result; searched items are stamped with this repository's
 * endpoint name and, for document results, the queried volume. Any other outcome is logged and
 * thrown as a FaultException carrying a DmsFault, and every exception is logged again and
 * rethrown.
 */
namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.WCF.DMS.Contract;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using VELTATIA.TRS.WCF.DMS.ServiceObjects;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Provides the base class for the Dms Repository
    /// </summary>
    /// <typeparam name="T"> Dms Repository factory</typeparam>
    public abstract partial class DmsBaseRepository<T> : IDmsRepository
        where T : DmsRepositoryFactory
    {
        /// <summary>
        /// Gets the Property values
        /// </summary>
        /// <param name="volume">volume file</param>
        /// <returns>AttributeType Collection</returns>
        public virtual IList<AttributeType> VolumeGetSearchCriteria(DmsVolume volume)
        {
            // Declared outside the try so the finally block can see it. It stays null until Create
            // returns, and the cleanup check below relies on that. A new proxy is created for each
            // call and is never kept between calls.
            IDmsDriverService dmsDriverService = null;

            // The timer scope is tagged with the operation name. It is disposed when the using
            // block exits, which comes after the finally block has closed the proxy, whether the
            // method returns or throws.
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetSearchCriteria"))
            {
                // The try covers creation, opening, the remote call and the fault thrown for an
                // unsuccessful response, so every failure path passes through the catch below.
                try
                {
                    // If Create throws, the variable stays null. The Open call that follows runs
                    // only when the created service is an IClientChannel; the null-conditional
                    // call skips any other implementation, which is then used as returned.
                    dmsDriverService = this.DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // The driver receives the logged-on user with the volume. The response wraps a
                    // Success flag, a Message and the attribute list in Result.
                    ListAttributeTypeResponse response = dmsDriverService.VolumeGetSearchCriteria(this.LoggedOnUser, volume);

                    // Only Success decides the outcome. A successful response returns even when
                    // the list is empty, so an empty list means no criteria rather than an error.
                    if (response.Success)
                    {
                        // Items are changed in place, so the list returned is the same instance
                        // that came back in the response. The loop expects Result to be non-null
                        // whenever Success is true.
                        foreach (AttributeType res in response.Result)
                        {
                            // Stamping the endpoint name records which repository produced each
                            // attribute type, so results from several repositories can be told
                            // apart.
                            res.DmsRepositoryName = this.EndPointName;
                        }

                        // Returning from inside the try still runs the finally block, so the proxy
                        // is closed before the caller receives the list.
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        // This branch only logs. It is skipped when error logging is off, but the
                        // fault below is thrown either way.
                        Log.Error("VolumeGetSearchCriteria failed: " + response.Message);
                    }
                    // Reached only when Success is false. The message goes into both the typed
                    // DmsFault and the FaultReason, so WCF callers see it in the fault detail and
                    // in the reason text. Because this throw sits inside the try, the catch below
                    // logs it a second time before rethrowing.
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // Catches everything, including the fault thrown above and any communication
                    // error from Create, Open or the remote call. It only adds a log entry.
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeGetSearchCriteria threw exception: ", ex);
                    }
                    // A bare throw rethrows the original exception with its stack trace intact, so
                    // callers get the exact FaultException or transport exception rather than a
                    // wrapper.
                    throw;
                }
                finally
                {
                    // The service stays null if Create throws, so this check avoids a null
                    // dereference in cleanup. A service that was created but failed to open still
                    // reaches cleanup: a faulted channel is aborted instead of closed, and Dispose
                    // is always called.
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Content Type Configs
        /// </summary>
        /// <returns>Collection of Content Type</returns>
        public virtual IList<string> GetContentTypesConfigs()
        {
            // Follows the same create, open, call and close sequence as VolumeGetSearchCriteria.
            // The driver call needs no volume, only the logged-on user, and the string list is
            // returned without any stamping.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "GetContentTypesConfigs"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    ListStringResponse response = dmsDriverService.GetContentTypesConfigs(this.LoggedOnUser);
                    // On success the list is returned exactly as the driver sent it, including
                    // when it is empty.
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetContentTypesConfigs failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetContentTypesConfigs threw exception: ", ex);
                    }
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
        /// Gets the search for volume by key values
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="searchKey">Key word</param>
        /// <param name="searchValue">Value Collection</param>
        /// <param name="searchFolder">Folder to search</param>
        /// <returns>List of DmsVersion files</returns>
        public virtual IList<DmsVersion> VolumeSearchByKeyValue(DmsVolume volume, object searchKey, object searchValue, DmsFolder searchFolder)
        {
            // The search key and value are typed as object and passed to the driver untouched.
            // This method does not inspect or convert them.
            IDmsDriverService dmsDriverService = null;

            using (LogTimerFactory.DMSTimer(Log, "VolumeSearchByKeyValue"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // searchFolder is forwarded as given; this method applies no folder filter of
                    // its own.
                    ListDmsVersionResponse response = dmsDriverService.VolumeSearchByKeyValue(this.LoggedOnUser, volume, searchKey, searchValue, searchFolder);

                    if (response.Success)
                    {
                        // Both fields are overwritten, replacing whatever the driver put there.
                        // The volume on each result is therefore always the one the caller
                        // searched.
                        foreach (DmsVersion res in response.Result)
                        {
                            res.DmsRepositoryName = this.EndPointName;
                            res.Volume = volume; // Add Volume for use in any further documentGetContent
                        }
                        // An empty result list is still a success and is returned as is.
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeSearchByKeyValue failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeSearchByKeyValue threw exception: ", ex);
                    }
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
        /// Gets the search for volume by the comparison operator
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="nativeDocType">The Doc Type</param>
        /// <param name="attributeType">The attribute Type</param>
        /// <param name="comparisonOperator">Comparison Operator</param>
        /// <param name="value">Value</param>
        /// <returns>List of DmsVersion Files</returns>
        public virtual IList<DmsVersion> VolumeSearchWithOperator(DmsVolume volume, string nativeDocType, AttributeType attributeType, ComparisonOperator comparisonOperator, string value)
        {
            // Builds a single-condition search. The doc type, attribute, comparison operator and
            // value are forwarded unchanged, and the value stays a string whatever the attribute's
            // type.
            IDmsDriverService dmsDriverService = null;

            using (LogTimerFactory.DMSTimer(Log, "VolumeSearchWithOperator"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    ListDmsVersionResponse response = dmsDriverService.VolumeSearchWithOperator(this.LoggedOnUser, volume, nativeDocType, attributeType, comparisonOperator, value);

                    if (response.Success)
                    {
                        foreach (DmsVersion res in response.Result)
                        {
                            res.DmsRepositoryName = this.EndPointName;
                            res.Volume = volume; // Add Volume for use in any further documentGetContent
                        }

                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeSearchWithOperator failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeSearchWithOperator threw exception: ", ex);
                    }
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
        /// Gets the search results of the volume
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="nativeDocType">Doc Type</param>
        /// <param name="searchConditions">Search condition</param>
        /// <param name="displayMode">Display mode</param>
        /// <returns>List of DmsDocument Info Files</returns>
        public virtual IList<DmsDocumentInfo> VolumeSearch(DmsVolume volume, string nativeDocType, IList<SearchCondition> searchConditions, DisplayMode displayMode)
        {
            // A multi-condition search that returns DmsDocumentInfo rather than DmsVersion. The
            // display mode is only forwarded to the driver; this method does not use it.
            IDmsDriverService dmsDriverService = null;

            using (LogTimerFactory.DMSTimer(Log, "VolumeSearch"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();

                    (dmsDriverService as IClientChannel)?.Open();

                    // The driver receives the whole searchConditions list in one call. This method
                    // neither checks the list for null or emptiness nor combines the conditions
                    // itself.
                    ListDmsDocumentInfoResponse response = dmsDriverService.VolumeSearch(this.LoggedOnUser, volume, nativeDocType, searchConditions, displayMode);

                    if (response.Success)
                    {
                        // DmsDocumentInfo results get the same two fields as the DmsVersion
                        // searches, so all three search methods return items that carry their
                        // repository name and volume.
                        foreach (DmsDocumentInfo res in response.Result)
                        {
                            res.DmsRepositoryName = this.EndPointName;
                            res.Volume = volume; // Add Volume for use in any further documentGetContent
                        }
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeSearch failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeSearch threw exception: ", ex);
                    }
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
        /// Gets the Content Type from Volume
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="dosExtension">Dos Extension</param>
        /// <returns>Collection of content Types</returns>
        public virtual IList<string> VolumeDosExt2ContentType(DmsVolume volume, string dosExtension)
        {
            // Maps a file extension to content types. The result can hold several content types
            // for one extension and is returned without stamping, since plain strings carry no
            // repository name.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeDosExt2ContentType"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // The dosExtension string is forwarded as given; this method does not
                    // normalise its case or any leading dot.
                    ListStringResponse response = dmsDriverService.VolumeDosExt2ContentType(this.LoggedOnUser, volume, dosExtension);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeDosExt2ContentType failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeDosExt2ContentType threw exception: ", ex);
                    }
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
        /// Gets the DocExtension from Volume
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="contentType">Content Type</param>
        /// <returns>Document Extension</returns>
        public virtual string VolumeContentType2DosExt(DmsVolume volume, string contentType)
        {
            // The reverse of VolumeDosExt2ContentType yields a single string rather than a list.
            // On success, whatever the driver returns is passed back unchanged, including null or
            // empty.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeContentType2DosExt"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    StringResponse response = dmsDriverService.VolumeContentType2DosExt(this.LoggedOnUser, volume, contentType);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeContentType2DosExt failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeContentType2DosExt threw exception: ", ex);
                    }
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
        /// Gets the Attribute list of the values
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="nativeDocType">Native Doc Type</param>
        /// <returns>Collection of attribute list</returns>
        public virtual IList<string> VolumeGetAttributeList(DmsVolume volume, string nativeDocType)
        {
            // Returns attribute names for one native doc type as plain strings, unlike
            // VolumeGetSearchCriteria, which returns AttributeType objects stamped with the
            // endpoint name.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetAttributeList"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    ListStringResponse response = dmsDriverService.VolumeGetAttributeList(this.LoggedOnUser, volume, nativeDocType);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeGetAttributeList failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeGetAttributeList threw exception: ", ex);
                    }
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
        /// Gets the Boolean value, is subtype
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="docType">DocType</param>
        /// <param name="superType">SuperType</param>
        /// <returns>Boolean</returns>
        public virtual bool VolumeIsSubType(DmsVolume volume, string docType, string superType)
        {
            // A false Result with Success set is a normal answer and is returned; only an
            // unsuccessful response becomes a fault. VolumeHasAccess treats a false Result
            // differently.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeIsSubType"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    BoolResponse response = dmsDriverService.VolumeIsSubType(this.LoggedOnUser, volume, docType, superType);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeIsSubType failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeIsSubType threw exception: ", ex);
                    }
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
        /// Check and Create pdf rendition
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="objectID">objectID</param>
        public virtual void VolumeCreatePDFRendition(DmsVolume volume, string objectID)
        {
            // Has no result value. Success is signalled by returning normally and failure only by
            // an exception.
            IDmsDriverService dmsDriverService = null;
            {
                using (LogTimerFactory.DMSTimer(Log, "VolumeCreatePDFRendition"))
                {
                    try
                    {
                        dmsDriverService = this.DmsRepositoryFactory.Create();
                        (dmsDriverService as IClientChannel)?.Open();
                        VoidResponse response = dmsDriverService.VolumeCreatePDFRendition(this.LoggedOnUser, volume, objectID);
                        if (response.Success)
                        {
                            return;
                        }
                        else if (Log.IsErrorEnabled)
                        {
                            Log.Error("VolumeCreatePDFRendition failed: " + response.Message);
                        }
                        // A failed rendition request reaches the caller as the same DmsFault type
                        // used by the lookups, so the exception type alone does not show which
                        // operation failed.
                        throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                        {
                            Log.Error("VolumeCreatePDFRendition threw exception: ", ex);
                        }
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
        }

        /// <summary>
        /// Gets the default Doc Type 
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="dmsType">DMS Type of a Taxonomy Object</param>
        /// <returns>Default DocType</returns>
        public virtual string VolumeGetDefaultDocTypeForDmsObject(DmsVolume volume, string dmsType)
        {
            // Forwards the taxonomy object's DMS type and, on success, returns the driver's
            // default doc type string unchanged.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeGetDefaultDocTypeForDmsObject"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    StringResponse response = dmsDriverService.VolumeGetDefaultDocTypeForDmsObject(this.LoggedOnUser, volume, dmsType);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeGetDefaultDocTypeForDmsObject failed: " + response.Message);
                    }

                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeGetDefaultDocTypeForDmsObject threw exception: ", ex);
                    }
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
        /// Checks whether user has access to a taxonomy object or not
        /// </summary>
        /// <param name="volume">DMS Volume</param>
        /// <param name="objectID">Taxonomy object ID</param>
        /// <returns>returns true if user has access; otherwise a fault is thrown</returns>
        public virtual bool VolumeHasAccess(DmsVolume volume, string objectID)
        {
            // Unlike VolumeIsSubType, this method never returns false; a denial is reported by
            // throwing.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeHasAccess"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    BoolResponse response = dmsDriverService.VolumeHasAccess(this.LoggedOnUser, volume, objectID);
                    // Both Success and Result must be true to return. For example, Success true
                    // with Result false skips this branch and throws a DmsFault. When error
                    // logging is on, it also logs "failed" with the response message, even though
                    // the driver call itself succeeded.
                    if (response.Success && response.Result)
                    {
                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeHasAccess failed: " + response.Message);
                    }
                    // For a denial, the fault text is whatever Message the driver sent with the
                    // false result.
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeHasAccess threw exception: ", ex);
                    }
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
        /// Creates a definition object to represent a document. The document is not saved on the DMS.
        /// Meta data sets on the Document using the SetMetaData call.
        /// </summary>
        /// <param name="volume">Volume on which document will reside when saved, retrieved from WfItem, VersionSeries or ObjectID.</param>
        /// <param name="fullName">Full name of document.</param>
        /// <param name="documentType">Document type.</param>
        /// <returns>Definition of the new document.</returns>
        public virtual DmsDocument VolumeCreateDocument(DmsVolume volume, string fullName, DocumentType documentType)
        {
            // Unlike the list searches, this method checks for a null Result before stamping, so a
            // successful response with no document returns null instead of throwing.
            IDmsDriverService dmsDriverService = null;
            using (LogTimerFactory.DMSTimer(Log, "VolumeCreateDocument"))
            {
                try
                {
                    dmsDriverService = this.DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // The full name and document type go to the driver unchanged; this method
                    // validates neither.
                    DmsDocumentResponse response = dmsDriverService.VolumeCreateDocument(this.LoggedOnUser, volume, fullName, documentType);
                    if (response.Success)
                    {
                        // Without this check, a null document would raise a NullReferenceException
                        // inside the try and be reported as a thrown exception instead of being
                        // returned.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = this.EndPointName;
                            // The volume the caller passed in overwrites any volume the driver
                            // set, so the definition carries the volume it was created for.
                            response.Result.Volume = volume;
                        }

                        return response.Result;
                    }
                    else if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeCreateDocument failed: " + response.Message);
                    }
                    throw new FaultException<DmsFault>(new DmsFault() { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("VolumeCreateDocument threw exception: ", ex);
                    }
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
    }
}
