/*
 * Each method forwards one document-management call to a remote driver service, and every one uses
 * the same sequence. It creates a new client through DmsRepositoryFactory.Create and opens it when
 * it is a WCF channel. It then calls the matching driver operation with LoggedOnUser and, on a
 * successful response, stamps the returned objects with EndPointName. The proxy is closed in a
 * finally block, all inside a LogTimerFactory.DMSTimer scope. Every method except
 * FileGetCompoundFolders turns an unsuccessful response into a FaultException<DmsFault> and
 * rethrows any exception after logging it. FileGetCompoundFolders instead logs the failure and
 * returns an empty list.
 */
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    /// <summary>
    /// Base class for using DMS
    /// </summary>
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region FileRepository
        /// <summary>
        /// Fetches the compound's renditions across all versions, passing customColumns through to
        /// the driver unchanged, and returns the driver's list after setting DmsRepositoryName on
        /// each entry; an unsuccessful response is raised as a FaultException&lt;DmsFault&gt;.
        /// </summary>
        public virtual IList<DmsFile> FileGetCompoundAllRenditionsFromAllVersions(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            // Declared outside the try so the finally block can see it; it stays null if Create
            // throws, and then the finally block skips CloseProxy.
            IDmsDriverService dmsClient = null;

            // The timer scope encloses the whole try/finally, so it is disposed only after the
            // proxy has been closed, and the timed span includes opening, the remote call and the
            // close.
            using (var item = LogTimerFactory.DMSTimer(Log, "FileGetCompoundAllRenditionsFromAllVersions"))
            {
                try
                {
                    // A new proxy is created for every call and closed before returning, so no
                    // client state is shared between calls or between methods of this class. The
                    // `as IClientChannel` cast means only channel-based implementations are opened
                    // explicitly; any other IDmsDriverService implementation is called without an
                    // Open.
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    // The logged-on user is sent with every request, so the driver acts with that
                    // user's identity for this single call.
                    var response = dmsClient.FileGetCompoundAllRenditionsFromAllVersions(LoggedOnUser, dmsFile, customColumns);
                    if (response.Success)
                    {
                        // Each returned object is tagged with EndPointName so that callers holding
                        // results from several repositories can tell which endpoint produced each
                        // one.
                        foreach (var file in response.Result) { file.DmsRepositoryName = EndPointName; }
                        return response.Result;
                    }

                    // This logs the driver's own failure message; the FaultException thrown next
                    // also passes through the catch below, so a failed response yields two error
                    // log entries, one without and one with the exception.
                    if (Log.IsErrorEnabled) Log.Error($"FileGetCompoundAllRenditionsFromAllVersions failed: {response.Message}");
                    // response.Message is placed both in the DmsFault detail and in the
                    // FaultReason, so a WCF caller sees it as a typed fault and as the fault's
                    // reason text.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    // The catch only logs; `throw;` rethrows the same exception with its original
                    // stack trace, whether it came from Create, Open, the remote call or the fault
                    // thrown above.
                    if (Log.IsErrorEnabled) Log.Error("FileGetCompoundAllRenditionsFromAllVersions threw exception: ", ex);

                    throw;
                }
                finally
                {
                    // The finally block runs on success, on a failed response and on an exception,
                    // so the proxy is closed on every path once it has been created.
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence as above, but it asks the driver for the compound's PDF renditions at the
        /// current version and returns them with DmsRepositoryName set.
        /// </summary>
        public virtual IList<DmsFile> FileGetCompoundPdfRenditionsAtCurrentVersion(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "FileGetCompoundPdfRenditionsAtCurrentVersion"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.FileGetCompoundPdfRenditionsAtCurrentVersion(LoggedOnUser, dmsFile, customColumns);
                    if (response.Success)
                    {
                        foreach (var file in response.Result) { file.DmsRepositoryName = EndPointName; }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error($"FileGetCompoundPdfRenditionsAtCurrentVersion failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetCompoundPdfRenditionsAtCurrentVersion threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Same sequence, asking for the compound's PDF renditions from all versions; customColumns
        /// is passed through unchanged and failures are raised as FaultException&lt;DmsFault&gt;.
        /// </summary>
        public virtual IList<DmsFile> FileGetCompoundPdfRenditionsFromAllVersions(DmsFile dmsFile, IList<DmsCustomColumn> customColumns)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "FileGetCompoundPdfRenditionsFromAllVersions"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.FileGetCompoundPdfRenditionsFromAllVersions(LoggedOnUser, dmsFile, customColumns);
                    if (response.Success)
                    {
                        foreach (var file in response.Result) { file.DmsRepositoryName = EndPointName; }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error($"FileGetCompoundPdfRenditionsFromAllVersions failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetCompoundPdfRenditionsFromAllVersions threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other methods, this one never throws: a failed response or any exception is
        /// only logged, and the method then returns an empty list, so callers cannot tell a failure
        /// apart from a compound with no folders.
        /// </summary>
        public virtual IList<DmsFolder> FileGetCompoundFolders(DmsFile dmsFile)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "FileGetCompoundFolders"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.FileGetCompoundFolders(LoggedOnUser, dmsFile);
                    if (response.Success)
                    {
                        // The variable is named file, but these are DmsFolder objects; each folder
                        // gets the endpoint name before the driver's list is returned.
                        foreach (var file in response.Result) { file.DmsRepositoryName = EndPointName; }
                        return response.Result;
                    }

                    // There is no throw here: control leaves the try, runs the finally block to
                    // close the proxy, and reaches the empty-list return at the end.
                    if (Log.IsErrorEnabled) Log.Error($"FileGetCompoundFolders failed: {response.Message}");
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    // The exception is logged and swallowed, with no rethrow, so execution
                    // continues to the finally block and then to the empty-list return.
                    if (Log.IsErrorEnabled) Log.Error("FileGetCompoundFolders threw exception: ", ex);
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
            // Reached only after a failed response or a caught exception; a new empty list is
            // created each time, so callers may modify it without affecting later calls.
            return new List<DmsFolder>();
        }


        #endregion

        #region FileRepository/DocumentRepository

        /// <summary>
        /// Returns every version of the document. Besides the endpoint name, it copies the
        /// requesting document's Volume onto each version, because the stamping reads
        /// document.Volume.
        /// </summary>
        public virtual IList<DmsVersion> DocumentGetAllVersions(DmsDocument document)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentGetAllVersions"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentGetAllVersions(LoggedOnUser, document);
                    if (response.Success)
                    {
                        // For example, if the driver returns three versions and document.Volume is
                        // V, all three come back with DmsRepositoryName = EndPointName and Volume
                        // = V; with no versions returned, document.Volume is never read here.
                        foreach (var file in response.Result) { file.DmsRepositoryName = EndPointName; file.Volume = document.Volume; }
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error($"DocumentGetAllVersions failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentGetAllVersions threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the single file behind the document. A successful response with a null Result is
        /// allowed and is returned as null rather than treated as a failure.
        /// </summary>
        public virtual DmsFile DocumentGetFile(DmsDocument document)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentGetFile"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentGetFile(LoggedOnUser, document);
                    if (response.Success)
                    {
                        // The null check guards the stamping, because a successful response may
                        // carry no file.
                        if ((response.Result != null)) response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error($"DocumentGetFile failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentGetFile threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the version the driver reports through its DocumentGetCurrentVersion operation;
        /// a successful null Result is passed through as null, and only DmsRepositoryName is
        /// stamped, not Volume.
        /// </summary>
        public virtual DmsVersion DocumentGetCurrentVersion(DmsDocument document)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentGetCurrentVersion"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentGetCurrentVersion(LoggedOnUser, document);
                    if (response.Success)
                    {
                        if ((response.Result != null)) response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error($"DocumentGetCurrentVersion failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentGetCurrentVersion threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the method above, but it calls the driver's DocumentGetLatestVersion operation;
        /// the driver decides what the result is, and this method only stamps the endpoint name and
        /// returns it.
        /// </summary>
        public virtual DmsVersion DocumentGetLatestVersion(DmsDocument document)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentGetLatestVersion"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentGetLatestVersion(LoggedOnUser, document);
                    if (response.Success)
                    {
                        if ((response.Result != null)) response.Result.DmsRepositoryName = EndPointName;
                        return response.Result;
                    }

                    if (Log.IsErrorEnabled) Log.Error($"DocumentGetLatestVersion failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentGetLatestVersion threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards both document lists to the driver in the order given and returns nothing;
        /// success is signalled only by returning normally, and any failure arrives as an
        /// exception.
        /// </summary>
        public virtual void DocumentListAddRange(IList<DmsDocument> dmsDocuments, IList<DmsDocument> list)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentListAddRange"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentListAddRange(LoggedOnUser, dmsDocuments, list);
                    if (response.Success)
                        return;

                    if (Log.IsErrorEnabled) Log.Error($"DocumentListAddRange failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentListAddRange threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to delete the document; there is no result to stamp, so a successful
        /// response simply returns and an unsuccessful one becomes a
        /// FaultException&lt;DmsFault&gt;.
        /// </summary>
        public virtual void DocumentDelete(DmsDocument document)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentDelete"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentDelete(LoggedOnUser, document);
                    if (response.Success)
                        return;

                    if (Log.IsErrorEnabled) Log.Error($"DocumentDelete failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentDelete threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Checks in new content from the stream. The arguments go in a single request object
        /// rather than as separate parameters, with the user's credential carried inside it. The
        /// stream is neither rewound nor disposed here, so the caller keeps ownership of it.
        /// </summary>
        public virtual DmsVersion DocumentCheckIn(DmsDocument document, Stream bw, NextVersion nextVersion)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentCheckIn"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    // cachedCredential carries LoggedOnUser, in place of the separate user
                    // argument that the other driver calls take.
                    var dmsRequest = new DocumentCheckInRequest
                    {
                        Document = document,
                        Stream = bw,
                        NextVersion = nextVersion,
                        cachedCredential = LoggedOnUser
                    };

                    var response = dmsClient.DocumentCheckIn(dmsRequest);
                    if (response.Success)
                    {
                        // The returned version is stamped only when present; a successful null
                        // Result is returned as null.
                        if ((response.Result != null))
                        {
                            response.Result.DmsRepositoryName = EndPointName;
                            // The new version inherits the Volume of the document it was checked
                            // in against, just as DocumentGetAllVersions sets Volume on each
                            // version.
                            response.Result.Volume = document.Volume;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error($"DocumentCheckIn failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentCheckIn threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Like DocumentCheckIn, but it also sends the content type and returns a DmsRendition
        /// instead of a DmsVersion; the stream stays owned by the caller.
        /// </summary>
        public virtual DmsRendition DocumentCheckInWithContentType(DmsDocument document, Stream bw, ContentType contentType, NextVersion nextVersion)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentCheckInWithContentType"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var dmsRequest = new DocumentCheckInWithContentTypeRequest
                    {
                        Document = document,
                        Stream = bw,
                        ContentType = contentType,
                        NextVersion = nextVersion,
                        cachedCredential = LoggedOnUser
                    };

                    var response = dmsClient.DocumentCheckInWithContentType(dmsRequest);
                    if (response.Success)
                    {
                        if ((response.Result != null))
                        {
                            // Only the endpoint name is set on the rendition; unlike
                            // DocumentCheckIn, no Volume is copied from the document.
                            response.Result.DmsRepositoryName = EndPointName;
                        }
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error($"DocumentCheckInWithContentType failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentCheckInWithContentType threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the driver to check the document out for the logged-on user; it returns nothing on
        /// success and raises a FaultException&lt;DmsFault&gt; carrying the driver's message on
        /// failure.
        /// </summary>
        public virtual void DocumentCheckOut(DmsDocument document)
        {
            IDmsDriverService dmsClient = null;

            using (var item = LogTimerFactory.DMSTimer(Log, "DocumentCheckOut"))
            {
                try
                {
                    dmsClient = DmsRepositoryFactory.Create();
                    ((dmsClient as IClientChannel))?.Open();

                    var response = dmsClient.DocumentCheckOut(LoggedOnUser, document);
                    if (response.Success)
                        return;

                    if (Log.IsErrorEnabled) Log.Error($"DocumentCheckOut failed: {response.Message}");
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex) // Catch all exceptions to log
                {
                    if (Log.IsErrorEnabled) Log.Error("DocumentCheckOut threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if ((dmsClient != null))
                    {
                        CloseProxy(dmsClient);
                    }
                }
            }
        }

        #endregion
    }
}
