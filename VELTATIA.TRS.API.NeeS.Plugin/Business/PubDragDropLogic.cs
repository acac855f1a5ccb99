using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Unity;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    
    

    public class PubDragDropLogic : BaseNeeSLogic
    {
        private readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase
            .GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Get the number of pages for the specified content
        /// </summary>
        /// <param name="content">A DMS File with ContentType</param>
        /// <returns></returns>
        public int GetPageCount(DmsContent content)
        {
            var pages = 0;

            if (content.DmsFile != null &&
                !StringHelper.IsNullOrEmpty(content.ContentType, true))
            {
                //Can move this to before IF if ProductionSize 
                //is needed to be populated if only dms content is given with no ContentType
                pages = RetrieveFilePageCount(content.ContentType, content.DmsFile, false);
            }

            return pages;
        }
        /// <summary>
        /// Get the number of pages for the specified file, if the file is a pdf 
        /// else return 0;
        /// </summary>
        /// <param name="file">a DmsFile</param>
        /// <returns>number of pages</returns>
        public int GetPageCount(DmsFile file)
        {
            var pages = 0;

            if (file != null)
            {
                var pdfContentType =
                    CreateDmsHelperUtilities.Invoke()
                                         .GetPdfContentType(file);
                // Is this a pdf?
                if (pdfContentType.ToLower().IndexOf("pdf") != -1)
                {
                    pages = RetrieveFilePageCount(pdfContentType, file, false);
                }
            }

            return pages;
        }

        [Dependency]
        public Func<IDmsRendition> CreateDmsRendition { get; set; }

        [Dependency]
        public Func<IFileSystemUtilities> CreateFileSystemUtilities { get; set; }

        [Dependency]
        public Func<IDmsHelperUtilities> CreateDmsHelperUtilities { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.PDF.Interface.IDocument> CreatePdfDocument { get; set; }

        public int RetrieveFilePageCount(string contentType, DmsFile file, bool suppressMessage)
        {
            var pages = 0;
            try
            {
                // Since Content, and file can go out of sync when a the file gets saved again when
                // offline, we have to check first
                if (file.ContentType == contentType)
                {
                    var pageCount = RetreiveFileSystemPageCount(file);
                    // Here -1 means "not available from the file system" and is never returned to
                    // the caller. Any count of 0 or more from the direct read is final, so the
                    // download below is skipped.
                    if (-1 < pageCount)
                    {
                        return pageCount;
                    }
                }

                var sessionPath = GetServiceHelper.Invoke().LoginService.SessionFolder;
                if (!System.IO.Directory.Exists(sessionPath))
                {
                    System.IO.Directory.CreateDirectory(sessionPath);
                }

                // A new GUID name per call means concurrent counts in the same session folder
                // never overwrite each other's download.
                var localFile = System.IO.Path.Combine(sessionPath, Guid.NewGuid().ToString() + ".pdf");
                using (Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "RetrieveFilePageCount"))
                {
                    using (var dmsRepo = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        dmsRepo.FileGetFileWithContentType(file, contentType, localFile, null);
                    }
                }
                var doc = CreatePdfDocument.Invoke();

                bool isPasswordProtected;
                doc.Open(localFile, out isPasswordProtected);
                if (isPasswordProtected)
                {
                    if (!suppressMessage)
                        Log.Debug("RetrieveFilePageCount::The document is protected by password");
                    pages = 0;
                }
                else
                {
                    pages = doc.PageCount;
                }

                // Close runs inside try so that ReleaseComObject in the finally still frees the
                // COM reference if Close throws. Without this the PDF object, and the lock on the
                // file, would stay alive.
                try
                {
                    doc.Close();
                }
                finally
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(doc)) System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                    doc = null;
                }

                //Delete the downloaded file
                try
                {
                    System.IO.File.Delete(localFile);
                }
                catch (Exception ex)
                {
                    Log.Debug("RetrieveFilePageCount::Delete", ex);
                }
            }
            catch (Exception exc)
            {
                if (!suppressMessage)
                    Log.Debug("RetrieveFilePageCount::Cannot calculate page count", exc);
                return 0;
            }

            return pages;
        }

        /// <summary>
        /// This function will attempt to retreive the content directly from
        /// the file system. Returns -1 if the content is not available in
        /// the page system
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public int RetreiveFileSystemPageCount(DmsFile file)
        {
            try
            {
                // Can we support page counts on this dms?
                using (var dmsRepo = GetServiceHelper.Invoke().GetDmsMetaRepository())
                {
                    // Finds the endpoint whose driver matches this file's repository driver,
                    // ignoring case. If none matches, the endpoint is null and CanSupportPageCount
                    // decides what that means.
                    var endpoint = (from x in dmsRepo.EndPointToDriver
                                    where string.Compare(x.Value, GetServiceHelper.Invoke().DmsManager.GetDriverName(
                                        file.Volume.DmsRepositoryName), true) == 0
                                    select x.Key).FirstOrDefault();

                    // Returning -1 sends RetrieveFilePageCount on to download a temporary copy
                    // instead.
                    if (!dmsRepo.CanSupportPageCount(endpoint))
                    {
                        return -1;
                    }
                }

                // Retreive the full path, which will be guided in almost all places
                var filePath = file.FullPath;

                var doc = CreatePdfDocument.Invoke();
                bool isPasswordProtected;
                doc.Open(filePath, out isPasswordProtected);
                var pages = 0;
                if (isPasswordProtected)
                {
                    // A password-protected file gives -1, not 0, so the caller still tries the
                    // downloaded copy. On that path the same condition ends as 0.
                    pages = -1; // Not we cannot find the page count
                }
                else
                {
                    pages = doc.PageCount;
                }

                try
                {
                    doc.Close();
                }
                finally
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(doc)) System.Runtime.InteropServices.Marshal.ReleaseComObject(doc);
                    doc = null;
                }

                return pages;
            }
            catch (Exception e)
            {
                // Every failure returns -1, so a direct-read error always falls back to
                // downloading.
                if (Log.IsErrorEnabled)
                { Log.Debug(e); }
                return -1;
            }
        }



        /// <summary>
        /// Get page count for this document if it is a pdf.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public int GetPageCount(VELTATIA.TRS.Common.Core.Interface.IDocument doc)
        {
            return GetPageCount(doc, false);
        }

        /// <summary>
        /// Get page count for this document if it is a pdf.
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <param name="doc">The Document</param>
        /// <param name="suppressMessage">If true will not override Error/Retry messages.</param>
        /// <returns>A non negative number of pages</returns>
        /// <exception cref="DMSRepositoryCommandFailedException">
        /// Thrown when the dms command has failed.
        /// <see cref="UserCanceledException"></see> Thrown when the user has canceled this action.
        /// </exception>
        /// <exception cref="DmsRepositoryCommandRetryException"></exception>
        /// <returns></returns>
        public int GetPageCount(VELTATIA.TRS.Common.Core.Interface.IDocument doc, bool suppressMessage)
        {
            // 0 is returned when login fails, when no file is found for the bound version, or when
            // no PDF content type is found.
            const int CONST_NUM_PAGES = 0;

            var pageCount = CONST_NUM_PAGES;
            var fileSystemUtilities = CreateDmsHelperUtilities.Invoke();
            try
            {
                DmsVolume buildingVolume;

                // It is really silly to take 'doc' through the WCF stack,
                // only to have a new document instance passed into the DMS repository command.
                // Then the business object is updated for this instance.
                // It would be much better to do all the work here on this component!
                using (Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "GetPageCount")) using (var dmsRepo = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        var loginSvc = GetServiceHelper.Invoke().LoginService;

                        var buildingDmsName = doc.DmsDocument.Dms;
                        var buildingDmsEndpoint = GetServiceHelper.Invoke().DmsManager.GetDriverServiceEndpoint(buildingDmsName);

                        buildingVolume = GetServiceHelper.Invoke().DmsManager.GetVolume(buildingDmsEndpoint, doc.DmsDocument.Volume);

                        string location = null;
                        // Only repositories that require a login location get one, built as the
                        // volume name followed by the initial ID. For others, LoginProcedure
                        // receives null.
                        if (dmsRepo.IsRequiredLoginLocation(buildingVolume.DmsRepositoryName))
                        {
                            location = doc.DmsDocument.Volume + doc.DmsDocument.InitialID;
                        }
                        // A failed or declined login returns 0 instead of throwing, so callers
                        // treat it like a document without pages.
                        if (!GetServiceHelper.Invoke().DmsManager.LoginProcedure(buildingVolume, location))
                        {
                            return CONST_NUM_PAGES;
                        }
                    }

                // This might or might not be an id
                using (Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "GetPageCount")) using (var dmsRepo = GetServiceHelper.Invoke().GetDmsMetaRepository())
                    {
                        // The label is resolved against the bound version, so the count belongs to
                        // that version and not to the latest one.
                        var file =
                             (dmsRepo.VolumeGetDmsObjectFromLabel(buildingVolume, doc.DmsDocument.InitialID, doc.BindVersion) as DmsFile);

                        // Get the versioned file
                        if (file == null)
                        {
                            return pageCount;
                        }

                        // Retrieve the PDF rendition, which bascially says hey does this file
                        // have a pdf rendition that I know about? If so return it, if not,
                        // what is the probable pdf rendition
                        var pdfContentType = string.Empty;
                        var pdfRendition = doc.DmsRendition.PdfDmsRendition;
                        if (pdfRendition != null)
                        {
                            pdfContentType = pdfRendition.ContentType;
                        }

                        // The known PDF rendition type is used only when the file actually has
                        // that content. Otherwise the helper's probable PDF content type takes its
                        // place.
                        if ((pdfContentType.Length == 0 || !fileSystemUtilities.HasContentType(file, pdfContentType)))
                        {
                            pdfContentType = fileSystemUtilities.GetPdfContentType(file);
                        }

                        // We have a pdf let go generate PDF
                        if (pdfContentType.ToLower().IndexOf("pdf") != -1)
                        {
                            pageCount = RetrieveFilePageCount(pdfContentType, file, suppressMessage);

                            // Only positive counts are stored. A result of 0, whether from an
                            // error, a password or an empty file, leaves the rendition unchanged.
                            if (pageCount > 0)
                            {
                                // Add it to the structure
                                var pdfRend = (doc.BindDmsVersion.DmsRenditions as DmsRenditionCollection)[pdfContentType];
                                // The rendition is looked up by content type on the bound version.
                                // A missing one is created with the count, and an existing one has
                                // its count overwritten and saved.
                                if (pdfRend == null)
                                {
                                    pdfRend = CreateDmsRendition.Invoke();
                                    pdfRend.DmsVersionKey = doc.BindDmsVersion.ID;
                                    pdfRend.PageCount = pageCount;
                                    pdfRend.ContentType = pdfContentType;
                                    // AddRendition will update the DB
                            doc.BindDmsVersion.AddRendition(pdfRend);
                                }
                                else
                                {
                                    pdfRend.PageCount = pageCount;
                                    pdfRend.UpdateDb();
                                }
                            }
                        }
                        return pageCount;
                    }
            }
            catch (Exception e)
            {
                // Unlike the download path, errors here are logged and rethrown to the caller, as
                // the documented exceptions describe.
                if (Log.IsErrorEnabled)
                {
                    Log.Error("methodname threw exception: ", e);
                }
                throw;
            }
        }

        /// <summary>
        /// Convert UNC Path to DMS path
        /// </summary>
        /// <param name="sourceArray"> </param>
        /// <returns></returns>
        public DmsContent[] GetDmsObjects(Array sourceArray)
        {
            try
            {
                // An empty array returns an empty DmsContent array.
                var count = sourceArray.Length;
                var dmsObjects = new ArrayList(count);
                var logined = new System.Collections.Generic.List<DmsVolume>(count);

                // Strings are treated as paths, DmsFile items are wrapped with their own content
                // type, and DmsContent items are passed through. Any other item is skipped without
                // notice, so the result can be shorter than the input.
                for (var i = 0; i < count; i++)
                {
                    var sourceObject = sourceArray.GetValue(i);
                    if (sourceObject is String)
                    {
                        // The path is converted to its network form before parsing, so the volume
                        // lookup and ID offset below work on a UNC-style path.
                        var path = new FileSystemUtil().ConvertToNetworkPath((string)sourceObject);
                        // The search starts at index 2 to step over the leading "\\" of a UNC
                        // path. For example, with "\\srv\vol\a.pdf" it returns 5, and the ID
                        // passed below is "\vol\a.pdf".
                        var locationIndex = path.IndexOf('\\', 2);

                        // Retrieve the dms object.
                        //
                        // Get the volume. (this can bd done by using GetBrowserDmsRootFile
                        //  it seems like we cannot have the whole thing serialized
                        var dmsvolume = GetServiceHelper.Invoke().DmsManager.GetDmsVolumeFromFullPath(path);
                        var processOk = false;
                        // Each volume, identified by name and repository name, is logged in at
                        // most once per call. Later paths on the same volume reuse the cached
                        // instance without a new login.
                        var repoVolume = logined.FirstOrDefault(x => x.Name == dmsvolume.Name && x.DmsRepositoryName == dmsvolume.DmsRepositoryName);
                        // Login
                        if (repoVolume == null)
                        {
                            // The full path is passed as the login location. A failed login leaves
                            // the volume uncached, so its next path tries to log in again.
                            processOk = GetServiceHelper.Invoke().DmsManager.LoginProcedure(dmsvolume, path);

                            if (processOk)
                            {
                                logined.Add(dmsvolume);
                            }
                        }
                        else
                        {
                            dmsvolume = repoVolume;
                            processOk = true;
                        }

                        // Paths whose login fails are left out of the result without an error.
                        if (processOk)
                        {
                            DmsFile file = null;
                            try
                            {
                                using (Common.Logging.Timer.LogTimerFactory.DMSTimer(Log, "GetDmsObjects")) //Retrieve the id
                                {
                                    using (var dmsrepo = GetServiceHelper.Invoke().GetDmsMetaRepository())
                                    {
                                        //Retrieve the object using the ID
                                        file = (dmsrepo.VolumeGetDmsObjectFromID(dmsvolume, path.Substring(locationIndex)) as DmsFile);
                                        if (file != null)
                                        {
                                            dmsObjects.Add(new DmsContent(file, file.ContentType));
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                if (Log.IsErrorEnabled)
                                {
                                    Log.Error("GetDmsObjects threw exception: ", e);
                                }
                                // Lookup errors are logged and rethrown, so one bad path aborts
                                // the whole conversion.
                                throw;
                            }
                        }
                    }
                    else if (sourceObject is DmsFile)
                    {
                        var file = sourceObject as DmsFile;
                        dmsObjects.Add(new DmsContent(file, file.ContentType));
                    }
                    else if (sourceObject is DmsContent)
                    {
                        dmsObjects.Add((DmsContent)sourceObject);
                    }
                }

                return dmsObjects.ToArray(typeof(DmsContent)) as DmsContent[];
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
