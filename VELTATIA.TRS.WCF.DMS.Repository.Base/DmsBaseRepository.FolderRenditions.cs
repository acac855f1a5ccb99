/*
 * Wraps remote document-management driver calls for folder renditions, child checks, file
 * downloads, file and object attributes, compound children and file versions. Each method creates
 * a fresh driver proxy, opens it if it is a WCF channel, calls one driver operation with the
 * logged-on user's credentials, and closes the proxy in a finally block. Successful rendition,
 * attribute, file and version results are stamped with this repository's EndPointName. A failed
 * response is logged and turned into a FaultException<DmsFault>, and the catch block then logs
 * that exception again and rethrows it. ObjectGetAttributes is the only method that sends its
 * result through a private helper, which rewrites DateTime attribute values into the current
 * user's time zone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DMS.Cache.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using log4net;
using Unity;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Security.Cryptography;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        // ************************************************************************
        // Core Methods
        // ************************************************************************
        public virtual DmsRendition FolderCreateRendition(DmsFolder folder, Domain.FileInfo file, string path, DocumentType documentType,NextVersion nextVersion)
        {
            // The proxy is declared outside the try so the finally block can reach it. It stays
            // null if Create throws, which is why the finally block checks for null before
            // closing.
            IDmsDriverService dmsServiceProxy = null;
            // The timing scope encloses the whole try/finally. It is disposed only after the proxy
            // has been closed, so it spans creation, the remote call and the close, whether the
            // call succeeds or throws.
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateRendition"))
            {
                try
                {
                    // A new proxy is created for each call and is not kept afterwards. This is
                    // what lets the finally block close it without checking whether anything else
                    // still uses it.
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    // The as-cast yields null when the factory returns something other than a WCF
                    // channel. The null-conditional Open then does nothing, so a non-channel
                    // implementation is called directly without being opened.
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    // The logged-on user is passed as the first argument. The driver reports
                    // failure through Success and Message on the response, and the code below
                    // turns that into an exception.
                    DmsRenditionResponse response = dmsServiceProxy.FolderCreateRendition(LoggedOnUser, folder, file, path, documentType, nextVersion);
                    if (response.Success)
                    {
                        // Result may be null even when Success is true. In that case null is
                        // returned to the caller unstamped, not an exception.
                        if (response.Result != null)
                        {
                            // Overwrites whatever the driver put in DmsRepositoryName with this
                            // repository's EndPointName before the rendition leaves the method.
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    // The fault thrown next is caught by the catch block below. A driver failure
                    // therefore produces two error log entries: this one with the message, then
                    // one with the exception.
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateRendition failed: " + response.Message);
                    // The message goes into both the typed DmsFault detail and the FaultReason.
                    // WCF callers catching either FaultException<DmsFault> or a plain
                    // FaultException see the same text.
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateRendition threw exception: ", e);
                    // A bare throw rethrows the original exception with its stack trace intact.
                    // Callers receive the fault or transport exception unchanged after it has been
                    // logged.
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Close runs only when the proxy is a WCF channel; a Faulted channel is
                        // aborted instead, since Close would throw and replace any exception
                        // already being propagated.
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same open, call and close sequence as FolderCreateRendition, but the
        /// arguments travel in a request object and the credential goes in cachedCredential. The
        /// caller's stream is forwarded as given, and nothing in this method rewinds or disposes
        /// it.
        /// </summary>
        public virtual DmsRendition FolderCreateRenditionWithStream(DmsFolder folder, Stream stream, string path, DocumentType documentType, NextVersion nextVersion)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateRenditionWithStream"))
            {
                try
                {
                    // The proxy is created before the request is built, so a factory failure
                    // reaches the catch block before the stream has been handed to any request.
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    FolderCreateRenditionWithStreamRequest request = new FolderCreateRenditionWithStreamRequest
                    {
                        Folder = folder,
                        Stream = stream,
                        Path = path,
                        DocumentType = documentType,
                        NextVersion = nextVersion,
                        cachedCredential = LoggedOnUser
                    };
                    // This response type is shared with FolderCreateRenditionWithAttributes. Only
                    // Success, Result and Message are read from it here.
                    CreateRenditionWithResponse response = dmsServiceProxy.FolderCreateRenditionWithStream(request);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateRenditionWithStream failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateRenditionWithStream threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }


        /// <summary>
        /// Works like the stream variant but also sends an attribute list and a content type in the
        /// same request. The attributes are forwarded exactly as given, with no time-zone
        /// conversion on the way in.
        /// </summary>
        public virtual DmsRendition FolderCreateRenditionWithAttributes(DmsFolder folder, string path, DocumentType documentType, IList<DmsAttribute> attributes, NextVersion nextVersion, Stream stream, ContentType contentType)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderCreateRenditionWithAttributes"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    FolderCreateRenditionWithAttributesRequest request = new FolderCreateRenditionWithAttributesRequest
                    {
                        Folder = folder,
                        Path = path,
                        DocumentType = documentType,
                        Attributes = attributes,
                        NextVersion = nextVersion,
                        Stream = stream,
                        ContentType = contentType,
                        cachedCredential = LoggedOnUser
                    };
                    // A null Result on success comes back as null without stamping, the same as in
                    // the other single-rendition methods.
                    CreateRenditionWithResponse response = dmsServiceProxy.FolderCreateRenditionWithAttributes(request);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateRenditionWithAttributes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderCreateRenditionWithAttributes threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }


        /// <summary>
        /// Looks up the current rendition at the given path, filtered by document type. When the
        /// driver reports success without a rendition, callers get null rather than an exception.
        /// </summary>
        public virtual DmsRendition FolderSelectSingleCurrentRenditionWithDocumentType(DmsFolder folder, string path, DocumentType documentType)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleCurrentRenditionWithDocumentType"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    DmsRenditionResponse response = dmsServiceProxy.FolderSelectSingleCurrentRenditionWithDocumentType(LoggedOnUser, folder, path, documentType);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentRenditionWithDocumentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentRenditionWithDocumentType threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as the document-type overload, without the filter. The two methods differ
        /// only in which driver operation they call and which arguments they forward.
        /// </summary>
        public virtual DmsRendition FolderSelectSingleCurrentRendition(DmsFolder folder, string path)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderSelectSingleCurrentRendition"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    DmsRenditionResponse response = dmsServiceProxy.FolderSelectSingleCurrentRendition(LoggedOnUser, folder, path);
                    if (response.Success)
                    {
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderSelectSingleCurrentRendition threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other methods here, this one is not virtual, so derived repositories cannot
        /// override it. It returns a plain bool, so there is nothing to stamp with EndPointName.
        /// </summary>
        public bool FolderHasChildren(DmsFolder folder, bool includeFiles, bool includeFolders)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderHasChildren"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    // Both flags are forwarded as given, and no default is applied here when both
                    // are false.
                    BoolResponse response = dmsServiceProxy.FolderHasChildren(LoggedOnUser, folder, includeFiles, includeFolders);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderHasChildren failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderHasChildren threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }
        /// <summary>
        /// Forwards the file list unchanged and returns the driver's string result as is. Its log
        /// entries use the text FolderDownloadFile, so search for that name when tracing this
        /// method.
        /// </summary>
        public virtual string FolderDownloadFileCollection(DmsFolder folder, Dictionary<string, string> fileList)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FolderDownloadFileCollection"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    StringResponse response = dmsServiceProxy.FolderDownloadFileCollection(LoggedOnUser, folder, fileList);
                    if (response.Success)
                    {
                         return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FolderDownloadFile failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderDownloadFile threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }
        /// <summary>
        /// gets file attributes
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual IList<DmsAttribute> FileGetAttributes(DmsFile file)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FileGetAttributes"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    ListDmsAttributeResponse response = dmsServiceProxy.FileGetAttributes(LoggedOnUser, file);
                    if (response.Success)
                    {
                        // Result is iterated without a null check. A successful response with a
                        // null list throws NullReferenceException inside the loop, which the catch
                        // block logs and rethrows. Attributes are stamped in place, and the same
                        // list is returned without the time-zone conversion that
                        // ObjectGetAttributes applies.
                        foreach (DmsAttribute dmsAttribute in response.Result)
                        {
                            dmsAttribute.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetAttributes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetAttributes threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }
        /// <summary>
        /// Gets object attributes 
        /// </summary>
        /// <param name="objInfo"></param>
        /// <returns></returns>
        public virtual IList<DmsAttribute> ObjectGetAttributes(DmsObjectInfo objInfo)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "ObjectGetAttributes"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    ListDmsAttributeResponse response = dmsServiceProxy.ObjectGetAttributes(LoggedOnUser, objInfo);
                    if (response.Success)
                    {
                        // Stamping runs before the conversion, so the repository name is already
                        // set on every attribute even if the conversion helper stops part-way.
                        foreach (DmsAttribute dmsAttribute in response.Result)
                        {
                            dmsAttribute.DmsRepositoryName = EndPointName;
                        }
                        // The helper modifies the values inside this same list and hands the same
                        // instance back. Callers therefore receive the driver's attribute objects
                        // with their DateTime values replaced.
                        return ConvertDateTimeAttributeToUserTimeZone(response.Result);
                    }
                    if (Log.IsErrorEnabled) Log.Error("ObjectGetAttributes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("ObjectGetAttributes threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces values in place on each attribute whose type reports TypeCode.DateTime. A value
        /// is replaced only if it is non-null, its string form parses as a date, and
        /// Convert.ToDateTime gives it a Kind other than Unspecified. Any exception is logged and
        /// swallowed, so the list comes back with whatever values were converted before the
        /// failure.
        /// </summary>
        private IList<DmsAttribute> ConvertDateTimeAttributeToUserTimeZone(IList<DmsAttribute> result)
        {
            try
            {
                // A null list throws here and is caught below, so null is returned exactly as it
                // came in.
                foreach (var attribute in result)
                {
                    // The null-conditional chain skips null attributes and attributes whose Values
                    // list is null or empty. AttributeType itself is not guarded: a null one
                    // throws and stops conversion for all remaining attributes.
                    if (attribute?.Values?.Count > 0 && attribute.AttributeType.ValueType == TypeCode.DateTime)
                    {
                        for (int i = 0; i < attribute.Values.Count; i++)
                        {
                            // TryParse on the string form screens out non-dates, so
                            // Convert.ToDateTime only sees values that parse. A DateTime value
                            // keeps the Kind it was stored with. A string gets its Kind from
                            // parsing: Local when the text carries an offset or a Z suffix,
                            // Unspecified otherwise, and Unspecified values are left untouched.
                            if ((attribute.Values[i] != null && DateTime.TryParse(attribute.Values[i].ToString(), out _) && Convert.ToDateTime(attribute.Values[i]).Kind != DateTimeKind.Unspecified) == true)
                            {
                                // The user's time zone is looked up again for every value
                                // converted. ServiceHelper and LoginService are null-guarded, so
                                // when either is missing, GetCurrentTimeZoneUser receives null as
                                // the user.
                                string currentTimeZone = UserService.GetCurrentTimeZoneUser(ServiceHelper?.LoginService?.User);
                                // The converted value replaces the original at the same index, so
                                // the returned attribute is the driver's own object, modified in
                                // place rather than copied.
                                attribute.Values[i] = DateTimeHelper.ConvertDateTimeToUserTimeZone(Convert.ToDateTime(attribute.Values[i]), currentTimeZone);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This log call skips the IsErrorEnabled check used elsewhere in this class.
                // Because nothing is rethrown, a caller cannot tell a partial conversion from a
                // complete one.
                Log.Error("ConvertDateTimeAttributeToUserTimeZone", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the compound file's children, each stamped with EndPointName in place. As in
        /// FileGetAttributes, a null Result list on success throws inside the loop and is then
        /// logged and rethrown.
        /// </summary>
        public virtual IList<DmsFile> FileGetCompoundChildren(DmsFile file)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FileGetCompoundChildren"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    ListDmsFileResponse response = dmsServiceProxy.FileGetCompoundChildren(LoggedOnUser, file);
                    if (response.Success)
                    {
                        foreach (DmsFile dmsFile in response.Result)
                        {
                            dmsFile.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    // Log entries for this method use the text FolderGetChildrent rather than the
                    // method's own name, which matters when searching logs for its failures.
                    if (Log.IsErrorEnabled) Log.Error("FolderGetChildrent failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FolderGetChildrent threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the version of a single file. A null version on success comes back as null
        /// without stamping, matching the single-rendition methods above.
        /// </summary>
        public virtual DmsVersion FileGetVersion(DmsFile file)
        {
            IDmsDriverService dmsServiceProxy = null;
            using (LogTimerFactory.DMSTimer(Log, "FileGetVersion"))
            {
                try
                {
                    dmsServiceProxy = DmsRepositoryFactory.Create();
                    IClientChannel proxy = dmsServiceProxy as IClientChannel;
                    proxy?.Open();
                    // The logged-on user's credentials are passed with the file, as in every
                    // driver call in this class.
                    DmsVersionResponse response = dmsServiceProxy.FileGetVersion(LoggedOnUser, file);
                    if (response.Success)
                    {
                        if (response.Result != null)
                            response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetVersion failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault
                    {
                        DmsMessage = response.Message
                    }, new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetVersion threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsServiceProxy != null)
                    {
                        // Do not do it if you have cached it
                        CloseProxy(dmsServiceProxy);
                    }
                }
            }
        }



    }
}
