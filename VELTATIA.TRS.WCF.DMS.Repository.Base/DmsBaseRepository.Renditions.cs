/*
 * Forwards rendition and version-list operations from this repository to a remote driver service,
 * using a fresh proxy for each call. Every method follows the same sequence: create a proxy
 * through DmsRepositoryFactory, open it when it is a WCF client channel, call the matching driver
 * operation with LoggedOnUser, and hand it to CloseProxy in a finally block. When the response's
 * Success is true, the results are tagged with EndPointName as DmsRepositoryName, and rendition
 * infos also get a Volume, before they are returned. Any other response is logged and turned into
 * a FaultException<DmsFault> carrying the driver's message. Each call runs inside a DMS log timer
 * scope named after the method, and every exception is logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        /*
         * This contains the main CUD for Versions, Documents, Folders, etc.
         */

        #region Putters/Getters

        public virtual IList<DmsDocumentInfo> VersionListGetRenditionInfos(IList<DmsVersion> versionList, IList<ContentType> contentTypes)
        {
            // Declared outside the try so the finally block can see it; it stays null if Create
            // throws, and that null check is what keeps CloseProxy from running on a proxy that
            // was never built.
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetRenditionInfos)))
            {
                try
                {
                    // A new proxy is created for each call and nothing is cached between calls, so
                    // no channel state is shared across methods or threads.
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // The caller's credentials travel with every driver call as LoggedOnUser; the
                    // repository only forwards versionList and contentTypes and does not check
                    // them itself.
                    var response = dmsDriverService.VersionListGetRenditionInfos(LoggedOnUser, versionList, contentTypes);
                    if (response.Success)
                    {
                        // Results come back from the driver without knowing which endpoint served
                        // them, so each one is tagged here to let later calls on the same object
                        // be routed back to this repository.
                        foreach (var e in response.Result) 
                        {
                            e.DmsRepositoryName = EndPointName;
                            // Every result gets the Volume of the first version in the input list.
                            // For example, input versions on volumes V1 and V2 with three results
                            // gives all three Volume V1. The indexer is only reached inside the
                            // loop, so an empty result list never reads versionList[0].
                            e.Volume = versionList[0].Volume;
                        }
                        
                        // The driver's list is returned as is, after being changed in place, so
                        // the caller sees the tagged objects.
                        return response.Result;
                    }

                    // A response with Success set to false and no exception is reported to callers
                    // only through this log line and the fault below.
                    if (Log.IsErrorEnabled) Log.Error("VersionListGetRenditionInfos failed: " + response.Message);
                    // The driver's message goes into both the typed DmsFault detail and the
                    // FaultReason, so WCF clients can read it either from the typed fault or from
                    // the plain reason text.
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    // The fault thrown just above also passes through this catch, so a failed
                    // response is logged twice, first as "failed" and then as "threw exception".
                    if (Log.IsErrorEnabled) Log.Error("VersionListGetRenditionInfos threw exception: ", e);
                    // A bare throw keeps the original stack trace and exception type, so a
                    // FaultException<DmsFault> reaches the caller unwrapped.
                    throw;
                }
                finally
                {
                    // Close runs before Dispose so a channel that opened closes gracefully. A
                    // faulted channel is aborted instead, so Dispose is still reached and any
                    // exception already in flight from the try is kept.
                    if (dmsDriverService != null)
                    {
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as VersionListGetRenditionInfos but also passes a DmsDocumentInfoFields
        /// value, which the driver uses to decide which info fields to fill in.
        /// </summary>
        public virtual IList<DmsDocumentInfo> VersionListGetRenditionInfosWithContentTypes(IList<DmsVersion> versionList, IList<ContentType> contentTypes, DmsDocumentInfoFields fields)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListGetRenditionInfosWithContentTypes)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.VersionListGetRenditionInfosWithContentTypes(LoggedOnUser, versionList, contentTypes, fields);
                    if (response.Success)
                    {
                        foreach (var e in response.Result)
                        {
                            e.DmsRepositoryName = EndPointName;
                            // As in VersionListGetRenditionInfos, all results take the Volume of
                            // versionList[0], and the index is only read when at least one result
                            // came back.
                            e.Volume = versionList[0].Volume;
                        }

                        // The result is not checked for null before the loop above, so a
                        // successful response is expected to carry a list, even an empty one.
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VersionListGetRenditionInfosWithContentTypes failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionListGetRenditionInfosWithContentTypes threw exception: ", e);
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
        /// Sends both lists to the driver's VersionListAddRange and returns nothing. What the
        /// driver does with versionList and list is decided on the service side.
        /// </summary>
        public virtual void VersionListAddRange(IList<DmsVersion> versionList, IList<DmsVersion> list)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionListAddRange)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // Nothing from the driver is copied back into the arguments here, so any
                    // changes the service makes show up only in its own stores.
                    var response = dmsDriverService.VersionListAddRange(LoggedOnUser, versionList, list);
                    if (response.Success)
                    {
                        // A successful add-range returns with no result; the finally block still
                        // closes the proxy before control leaves.
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VersionListAddRange failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionListAddRange threw exception: ", e);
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


        /*
         * This contains all the media conversion related method
         */

        #region Media Conversion 

        public virtual void VersionCreatePDFRendition(DmsVersion version)
        {
            // Asks the driver to produce a PDF rendition of the given version; the call returns
            // nothing, so a caller that needs the rendition has to fetch it afterwards, for
            // example through VersionGetRendition.
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionCreatePDFRendition)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // Success only means the driver accepted the request. No rendition object
                    // comes back to tag with EndPointName.
                    var response = dmsDriverService.VersionCreatePDFRendition(LoggedOnUser, version);
                    if (response.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VersionCreatePDFRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionCreatePDFRendition threw exception: ", e);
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
        /// Uploads caller-supplied content as a new rendition of the version with the given content
        /// type; the stream bw is not disposed here, so the caller still owns it.
        /// </summary>
        public virtual void VersionCreateRendition(DmsVersion version, Stream bw, ContentType contentType)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionCreateRendition)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    // Unlike the other methods, this operation takes one request object that
                    // bundles the stream, the version, the content type and the credentials,
                    // rather than separate arguments.
                    var request = new VersionCreateRenditionRequest()
                    {
                        Version = version,
                        Stream = bw,
                        ContentType = contentType,
                        cachedCredential = LoggedOnUser
                    };
                    // The proxy is closed in finally only after this call returns, so the stream
                    // must stay readable until then.
                    var response = dmsDriverService.VersionCreateRendition(request);
                    if (response.Success)
                    {
                        return;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VersionCreateRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionCreateRendition threw exception: ", e);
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
        /// Looks up the rendition of the version for one content type and tags it with this
        /// repository's endpoint name.
        /// </summary>
        public virtual DmsRendition VersionGetRendition(DmsVersion version, ContentType contentType)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(VersionGetRendition)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.VersionGetRendition(LoggedOnUser, version, contentType);
                    if (response.Success)
                    {
                        // A successful response may carry no rendition; that null is returned to
                        // the caller as is rather than turned into a fault.
                        if (response.Result != null)
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("VersionGetRendition failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message },
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("VersionGetRendition threw exception: ", e);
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
        /// Maps each rendition to its version through the driver and tags every returned version
        /// with EndPointName.
        /// </summary>
        public virtual IList<DmsVersion> RenditionListGetVersions(IList<DmsRendition> renditionList)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionListGetVersions)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionListGetVersions(LoggedOnUser, renditionList);
                    if (response.Success)
                    {
                        // Unlike the single-object getters, this loop does not check for null, so
                        // it relies on a successful response always carrying a list.
                        foreach (var e in response.Result) e.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetVersions failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetVersions threw exception: ", e);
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
        /// Returns the version a single rendition belongs to, tagged with this endpoint. A
        /// successful response with a null result returns null.
        /// </summary>
        public virtual DmsVersion RenditionGetVersion(DmsRendition rendition)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionGetVersion)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionGetVersion(LoggedOnUser, rendition);
                    if (response.Success)
                    {
                        if (response.Result != null) response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("RenditionGetVersion failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionGetVersion threw exception: ", e);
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
        /// Fetches the file record of a rendition; as with the other single-object getters, a null
        /// result on success passes through untagged.
        /// </summary>
        public virtual DmsFile RenditionGetFile(DmsRendition rendition)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionGetFile)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionGetFile(LoggedOnUser, rendition);
                    if (response.Success)
                    {
                        if (response.Result != null) response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("RenditionGetFile failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionGetFile threw exception: ", e);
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
        /// Returns the checksum string exactly as the driver produced it; a string has nowhere to
        /// hold a repository name, so nothing is tagged.
        /// </summary>
        public virtual string RenditionGetChecksum(DmsRendition rendition)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionGetChecksum)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionGetChecksum(LoggedOnUser, rendition);
                    if (response.Success)
                    {
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("RenditionGetChecksum failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionGetChecksum threw exception: ", e);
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
        /// Not virtual, unlike its neighbours, so derived repositories cannot override it.
        /// </summary>
        public StreamResponse RenditionGetStream(DmsRendition dmsRendition)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionGetStream)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionGetStream(LoggedOnUser, dmsRendition);
                    if (response.Success)
                    {
                        // The whole StreamResponse is returned, not just a Result, so the caller
                        // gets the stream together with the response's other members; Success is
                        // always true on this path.
                        return response;
                    }

                    // Failures are logged and raised as a fault the same way as in the other
                    // methods, so callers never get a response whose Success is false.
                    if (Log.IsErrorEnabled) Log.Error("RenditionGetStream failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionGetStream threw exception: ", e);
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
        /// Maps renditions to their documents and tags each returned document with EndPointName so
        /// later calls can be routed back here.
        /// </summary>
        public virtual IList<DmsDocument> RenditionListGetDocuments(IList<DmsRendition> renditionList)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionListGetDocuments)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionListGetDocuments(LoggedOnUser, renditionList);
                    if (response.Success)
                    {
                        // Each document is changed in place, and as in RenditionListGetVersions
                        // there is no null check on the list itself.
                        foreach (var e in response.Result) e.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetDocuments failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetDocuments threw exception: ", e);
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
        /// Returns info records for the given renditions, tagging each with EndPointName. Unlike
        /// the version-list variants, it sets no Volume.
        /// </summary>
        public virtual IList<DmsDocumentInfo> RenditionListGetRenditionInfos(IList<DmsRendition> renditionList)
        {
            IDmsDriverService dmsDriverService = null;
            // Start methods with name DMS to log timer output
            using (LogTimerFactory.DMSTimer(Log, nameof(RenditionListGetRenditionInfos)))
            {
                try
                {
                    dmsDriverService = DmsRepositoryFactory.Create();
                    (dmsDriverService as IClientChannel)?.Open();
                    var response = dmsDriverService.RenditionListGetRenditionInfos(LoggedOnUser, renditionList);
                    if (response.Success)
                    {
                        // Only the repository name is set here; any Volume the driver filled in is
                        // left as it came back.
                        foreach (var di in response.Result) di.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetRenditionInfos failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault {DmsMessage = response.Message},
                        new FaultReason(response.Message));
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("RenditionListGetRenditionInfos threw exception: ", e);
                    throw;
                }
                finally
                {
                    if (dmsDriverService != null)
                    {
                        // Every method ends with this same null check and CloseProxy call, so a
                        // proxy is released on success, on a failed response and on an exception
                        // alike.
                        CloseProxy(dmsDriverService);
                    }
                }
            }
        }
        #endregion

    }
}
