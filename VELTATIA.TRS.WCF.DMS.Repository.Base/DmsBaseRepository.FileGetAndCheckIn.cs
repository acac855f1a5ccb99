/*
 * Forwards file read, version, checksum, check-in and rendition requests from this repository to a
 * DMS driver service and turns its responses into return values or faults. Every method except
 * SetCacheFileGetStreamWithContentType follows the same sequence: get a driver client from
 * DmsRepositoryFactory, open it if it is a WCF client channel, call the driver with LoggedOnUser
 * or with a request object carrying it, and close the proxy in finally. Most methods check
 * Success: a true flag yields Result, while a false one has its message logged and thrown as
 * FaultException<DmsFault>. Any exception is then logged again in catch and rethrown. Download
 * methods write the returned stream to a local path, upload methods stream a local file to the
 * driver, and one method feeds the optional cache manager.
 */
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DMS.Cache.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace VELTATIA.TRS.WCF.DMS.Repository.Base
{
    public abstract partial class DmsBaseRepository<T> : IDmsRepository where T : DmsRepositoryFactory
    {
        #region IDmsFileGetFileVersion

        /// <summary>
        /// Gets the check sum.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual string FileGetChecksumNoContentype(DmsFile file)
        {
            // Declared outside the try so the finally block can see it; it stays null if the
            // factory call throws, and then no proxy is closed.
            IDmsDriverService dmsServiceClient = null;
            // The timer scope encloses the try, catch and finally, so the span measured under this
            // name includes creating, opening and closing the proxy.
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetChecksumNoContentype"))
            {
                try
                {
                    // A driver client is obtained from the factory on every call and closed in
                    // finally rather than kept in a field. The next statement opens it only when
                    // it is a WCF IClientChannel, so other implementations go straight to the
                    // call.
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // This variant sends only the caller's credential and the file, with no
                    // content type argument.
                    var response = dmsServiceClient.FileGetChecksumNoContentype(LoggedOnUser, file);
                    // Success alone decides the outcome: a true flag returns Result exactly as the
                    // driver sent it, with no check on its value.
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetChecksumNoContentype failed: " + response.Message);
                    // The driver's message becomes both the DmsFault detail and the fault reason,
                    // so callers see the same text in either place.
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    // The fault thrown just above is also caught here, so a failed response
                    // produces two error entries: the message line and this exception line.
                    if (Log.IsErrorEnabled) Log.Error("FileGetChecksumNoContentype threw exception: ", ex);

                    // A bare throw keeps the original exception and its stack trace, so
                    // FaultException<DmsFault> and any transport exception reach the caller
                    // unchanged.
                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        // Runs on success, driver failure and exception alike, after the return
                        // value or exception has been determined.
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the file version label of DmsFile.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="versionLabel">The version label.</param>
        /// <returns></returns>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual DmsFile FileGetFileVersionLabel(DmsFile file, string versionLabel)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetFileVersionLabel"))
            {
                try
                {
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // The label is passed through as given; matching it to a version is left to
                    // the driver.
                    var response = dmsServiceClient.FileGetFileVersionLabel(LoggedOnUser, file, versionLabel);
                    if (response.Success)
                    {
                        // A successful call may carry no file. In that case the null is returned
                        // as is and SetDmsObjectRepository is skipped.
                        if (!ReferenceEquals(response.Result, null))
                        {
                            // Each DmsFile returned by the methods here passes through
                            // SetDmsObjectRepository before leaving the repository, both here and
                            // in FileGetAllFilesVersion.
                            SetDmsObjectRepository(response.Result);
                        }

                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetFileVersion failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetFileVersion threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }



        #endregion

        #region IDmsFileGetFileVersions

        /// <summary>
        /// Gets all the files version of a DmsFile.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual IList<DmsFile> FileGetAllFilesVersion(DmsFile file)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetAllFilesVersion"))
            {
                try
                {
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    var response = dmsServiceClient.FileGetAllFilesVersion(LoggedOnUser, file);
                    if (response.Success)
                    {
                        // Every returned version is passed to SetDmsObjectRepository before the
                        // list is returned; an empty list comes back empty without any call.
                        foreach (var item in response.Result)
                            SetDmsObjectRepository(item);
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetAllFilesVersion failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetAllFilesVersion threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        #endregion

        #region IDmsFileGetVersions

        /// <summary>
        /// Gets the versions.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual IList<DmsVersion> FileGetAllVersions(DmsFile file)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetAllVersions"))
            {
                try
                {
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    var response = dmsServiceClient.FileGetAllVersions(LoggedOnUser, file);
                    if (response.Success)
                    {
                        // DmsVersion items are tagged directly with this repository's EndPointName
                        // instead of going through SetDmsObjectRepository, which the DmsFile
                        // results use.
                        foreach (var item in response.Result)
                            item.DmsRepositoryName = EndPointName;

                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetAllVersions failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetAllVersions threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }


        #endregion

        #region IDmsFileGetChecksum

        /// <summary>
        /// Gets the checksum of a dms file version.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <returns></returns>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual string FileGetChecksum(DmsFile file, string contentType)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetChecksum"))
            {
                try
                {
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // Unlike FileGetChecksumNoContentype, this call asks for the checksum of one
                    // specific content type of the file.
                    var response = dmsServiceClient.FileGetChecksum(LoggedOnUser, file, contentType);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetChecksum failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetChecksum threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        #endregion

        #region IDmsFileGetFile

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="localPath">The local path.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual void FileGetFile(DmsFile file, string localPath, string checkSum)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetFile"))
            {
                try
                {
                    // The request carries the credential alongside the file, target path and
                    // checksum. It is built before the client exists, so a failure here leaves
                    // nothing to close.
                    var request = new FileGetFileRequest { CachedCredential = LoggedOnUser, DmsFile = file, LocalPath = localPath, Checksum = checkSum };

                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // The download operation takes the whole request object rather than separate
                    // arguments, and its response exposes a Stream.
                    var response = dmsServiceClient.FileGetFile(request);

                    if (response.Success)
                    {
                        // A successful response without a stream returns normally and writes
                        // nothing at localPath.
                        var i = response.Stream;

                        if (i != null)
                        {
                            var fileUtil = new DmsFileUtils();
                            // DmsFileUtils receives the stream, the target path and its own
                            // PacketSize value. The stream is closed only after CreateTempFile
                            // returns.
                            fileUtil.CreateTempFile(i, localPath, fileUtil.PacketSize);
                            i?.Close();
                        }
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetFile failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetFile threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the file ex.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="localPath">The local path.</param>
        /// <param name="checkSum">The check sum.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual void FileGetFileEx(DmsFile file, string localPath, string checkSum)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetFileEx"))
            {
                try
                {
                    // The content type comes from file.ContentType, not from a parameter, so file
                    // must be non-null here. A null file fails before any client is created, is
                    // logged by the catch and rethrown, and no proxy is closed.
                    var request = new FileGetFileWithContentTypeRequest { CachedCredential = LoggedOnUser, Checksum = checkSum, LocalPath = localPath, DmsContentType = file.ContentType, DmsFile = file };

                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // Calls the Ex driver operation, while FileGetFileWithContentType sends the
                    // same request type to the plain operation.
                    var response = dmsServiceClient.FileGetFileWithContentTypeEx(request);

                    if (response.Success)
                    {
                        var i = response.Stream;

                        if (i != null)
                        {
                            var fileUtil = new DmsFileUtils();
                            // Same download handling as FileGetFile: a null stream writes nothing,
                            // and otherwise the stream is written to localPath and then closed.
                            fileUtil.CreateTempFile(i, localPath, fileUtil.PacketSize);
                            i?.Close();
                        }
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetFile failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetFile threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        #endregion

        #region IDmsFileGetFileWithType

        /// <summary>
        /// Gets the file with content type.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="localPath">The local path.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual void FileGetFileWithContentType(DmsFile file, string contentType, string localPath, string checkSum)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetFileWithContentType"))
            {
                try
                {
                    // Here the content type is an explicit argument and may differ from
                    // file.ContentType, which FileGetFileEx uses instead.
                    var request = new FileGetFileWithContentTypeRequest { CachedCredential = LoggedOnUser, DmsFile = file, LocalPath = localPath, Checksum = checkSum, DmsContentType = contentType };

                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    var response = dmsServiceClient.FileGetFileWithContentType(request);

                    if (response.Success)
                    {
                        var i = response.Stream;

                        if (i != null)
                        {
                            var fileUtil = new DmsFileUtils();
                            // Success and stream handling match FileGetFile: nothing is written
                            // when the response has no stream.
                            fileUtil.CreateTempFile(i, localPath, fileUtil.PacketSize);
                            i?.Close();
                        }
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetFileWithContentType failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetFileWithContentType threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the file with content type.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="checkSum">The check sum.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual StreamMessageResponse FileGetStreamWithContentType(DmsFile file, string contentType, string checkSum)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetStreamWithContentType"))
            {
                try
                {
                    // No LocalPath is set, because this method writes nothing to disk.
                    var request = new FileGetFileWithContentTypeRequest { CachedCredential = LoggedOnUser, DmsFile = file, Checksum = checkSum, DmsContentType = contentType };

                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // The driver response is returned without checking Success. The caller must
                    // inspect Success and Message and handle Stream itself, and only thrown
                    // exceptions are logged here.
                    return dmsServiceClient.FileGetFileWithContentType(request);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetStreamWithContentType threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        /// <summary>
        /// Records a downloaded file in the optional cache manager in two steps. It first asks the
        /// cache for the entry of this file and content type, then passes the local path and the
        /// looked-up cache path to SetData. Both steps log failures at Info level and return
        /// normally.
        /// </summary>
        public virtual void SetCacheFileGetStreamWithContentType(DmsFile file, string contentType, string checkSum, string localPath)
        {
            // These defaults apply when the cache manager cannot be obtained: SetData would then
            // receive an empty cache path and exists set to false.
            string cachePath = string.Empty;
            bool exists = false;

            IDmsCacheManager dmsCache = null;

            using (LogTimerFactory.DMSTimer(Log, "SetCacheFileGetStreamWithContentType - GetDmsCacheManager"))
            {
                try
                {
                    // GetDmsCacheManager is a delegate. If it throws, dmsCache stays null and both
                    // cache steps below do nothing.
                    dmsCache = GetDmsCacheManager.Invoke();
                    // GetData runs only when UseDmsCacheManager is true. With the flag on but a
                    // null manager, the null-conditional sets cachePath to null and leaves exists
                    // false. With the flag off, cachePath is empty and SetData is skipped below.
                    cachePath = UseDmsCacheManager ? dmsCache?.GetData(file, contentType, out exists) : string.Empty;
                }
                catch (Exception ex)
                {
                    // The exception message is logged at Info and swallowed, so a missing or
                    // failing cache manager does not interrupt the caller here.
                    Log.Info("IDmsCacheManager is not injected. \n " + ex.Message);
                }
            }

            try
            {
                // The flag is read again before the second step. SetData receives the earlier
                // lookup result, including exists, together with the newly downloaded localPath.
                if (UseDmsCacheManager)
                {
                    dmsCache?.SetData(file, contentType, exists, localPath, cachePath);
                }
            }
            catch (Exception ex)
            {
                // Failures during SetData are logged at Info with file.Name and are not rethrown.
                Log.Info($"Caching file failed: {file.Name} \n {ex.Message}");
            }
        }

        /// <summary>
        /// Gets the last modified date/time of the specified dms file and content type.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual DateTime FileGetModifiedTime(DmsFile file, string contentType)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileGetModifiedTime"))
            {
                try
                {
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // The timestamp is asked per content type of the file, and Result is returned
                    // as the driver sent it.
                    var response = dmsServiceClient.FileGetModifiedTime(LoggedOnUser, file, contentType);
                    if (response.Success)
                    {
                        return response.Result;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileGetModifiedTime failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileGetModifiedTime threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }


        #endregion

        #region IDmsFileCheckIn

        /// <summary>
        /// Files the check in.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="nextVersion">The next version.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual void FileCheckIn(DmsFile file, NextVersion nextVersion)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileCheckIn"))
            {
                try
                {
                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    // Check-in sends only the file metadata and nextVersion, with no content
                    // stream. Success returns nothing, and a failure becomes the usual
                    // FaultException<DmsFault>.
                    var response = dmsServiceClient.FileCheckIn(LoggedOnUser, file, nextVersion);
                    if (response.Success)
                    {
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileCheckIn failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileCheckIn threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        /// <summary>
        /// Files the check in with path.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="localPath">The local path.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="nextVersion">The next version.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual void FileCheckInWithPath(DmsFile file, string localPath, string contentType, NextVersion nextVersion)
        {
            IDmsDriverService dmsServiceClient = null;
            // Declared outside the try so finally can close it after the service call has finished
            // reading it.
            Stream stream = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileCheckInWithPath"))
            {
                try
                {
                    // The local file is opened read-only with FileShare.Read before any client
                    // exists. A missing or locked file throws here, is logged by the catch and
                    // rethrown, and no proxy is closed.
                    stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                    // The open stream and the local path both travel in the request, together with
                    // the credential, content type, file and nextVersion.
                    var request = new FileCheckInWithPathRequest
                    {
                        CachedCredential = LoggedOnUser,
                        DmsContentType = contentType,
                        File = file,
                        LocalPath = localPath,
                        NextVersion = nextVersion,
                        Stream = stream
                    };

                    dmsServiceClient = DmsRepositoryFactory.Create();

                    (dmsServiceClient as IClientChannel)?.Open();

                    var response = dmsServiceClient.FileCheckInWithPath(request);

                    if (response.Success)
                    {
                        return;
                    }
                    if (Log.IsErrorEnabled) Log.Error("FileCheckInWithPath failed: " + response.Message);
                    throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileCheckInWithPath threw exception: ", ex);

                    throw;
                }
                finally
                {
                    // The file stream is closed before the proxy, on success, driver failure and
                    // exception alike. Keeping it open until this point lets the driver call read
                    // it.
                    if (stream != null)
                        stream.Close();

                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        #endregion

        #region IDmsFileAddRendition

        /// <summary>
        /// Files the add rendition.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="localPath">The local path.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <exception cref="System.ServiceModel.FaultException">
        /// </exception>
        public virtual void FileAddRendition(DmsFile file, string localPath, string contentType)
        {
            IDmsDriverService dmsServiceClient = null;
            using (var timer = LogTimerFactory.DMSTimer(Log, "FileAddRendition"))
            {
                try
                {
                    // The using block owns the stream, so a return or throw inside it disposes the
                    // file before the outer finally closes the proxy.
                    using (var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // The request carries the credential, content type, file and stream.
                        // Unlike FileCheckInWithPath, it sends no nextVersion and no LocalPath.
                        var request = new FileAddRenditionRequest
                        {
                            CachedCredential = LoggedOnUser,
                            DmsContentType = contentType,
                            File = file,
                            Stream = stream
                        };

                        // The client is created only after the local file has opened, so a bad
                        // localPath skips both client creation and CloseProxy.
                        dmsServiceClient = DmsRepositoryFactory.Create();

                        (dmsServiceClient as IClientChannel)?.Open();

                        var response = dmsServiceClient.FileAddRendition(request);

                        if (response.Success)
                        {
                            return;
                        }
                        if (Log.IsErrorEnabled) Log.Error("FileAddRendition failed: " + response.Message);
                        // Thrown inside the using block, so the stream is disposed first; the
                        // outer catch then logs the exception and rethrows it.
                        throw new FaultException<DmsFault>(new DmsFault { DmsMessage = response.Message }, new FaultReason(response.Message));
                    }

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FileAddRendition threw exception: ", ex);

                    throw;
                }
                finally
                {
                    if (dmsServiceClient != null)
                    {
                        CloseProxy(dmsServiceClient);
                    }
                }
            }
        }

        #endregion
    }
}
