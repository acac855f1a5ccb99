/*
 * Places DMS documents into a local cache and writes a small XML descriptor with the extension
 * .lmi beside each cached file. Copy either hands off to the base copy flow or only writes the
 * descriptor. It hands off when the DMS cache path setting is on or the source is Correspondence
 * or FolderStructureTree. ProceedCopyFile fetches the document through DmsAccessUtil, linearizing
 * PDFs via an injected DmsHelper and saving other files as they are, then calls
 * GenerateLmiFileEAEU. That method derives the cache path, splits the DMS name into driver, volume
 * and ID, writes the descriptor and fills the shared FileCopyInfo with the results.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling
{
    using VELTATIA.TRS.Common.PDF.Interface;
    using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
    using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
    using VELTATIA.TRS.Viewer.DmsUtility;
    using VELTATIA.TRS.Viewer.Utilities;
    using Microsoft.Win32;
    using global::Unity;
    using System;
    using System.IO;
    using System.Linq;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using VELTATIA.TRS.WCF.DMS.ServiceObjects;
    using VELTATIA.TRS.Viewer.Configuration;
    using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling.ProcessList;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.API.Viewer.Plugin.Models.Common;

    public class EAEUHandler : AbstractCopyFile
    {
        public EAEUHandler() : base()
        {
        }       

        public override string RegistrationName
        {
            get { return "EAEUHandler"; }
        }

        /// <summary>
        /// Unity injects this factory; ProceedCopyFile calls it once per PDF and disposes what it
        /// returns after a single linearization.
        /// </summary>
        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        public FileCopyInfo GenerateLmiFileEAEU(FileCopyInfo fileInfo, ProcessFile processFile)
        {
            // An explicit destination from the process file wins; otherwise the cache path is
            // derived from the URL, which throws if that path resolves outside the cache location.
            var cachePath = processFile != null && !string.IsNullOrEmpty(processFile.DestinationFile)
                            ? processFile.DestinationFile
                            : GetCacheFilePath(fileInfo.Url);
            var sourceFilePathEAEU = fileInfo.SourceFilePath;

            string driver;
            string volume;
            string openFile;
            string dmsInitialID;

            // The repository is needed only to split the DMS full name into driver, volume and ID,
            // so it is disposed right after.
            using (var dmsRepository = DmsMetaRepository.GetInstance().GetDmsMetaRepository(DmsCredential))
            {
                dmsRepository.SplitFullName(sourceFilePathEAEU, out driver, out volume, out dmsInitialID);
            }

            // Rebuilds the same path from its directory and file name; the descriptor is written
            // to this path plus .lmi.
            openFile = Path.Combine(Path.GetDirectoryName(cachePath), Path.GetFileName(cachePath));

            // Write failures are logged inside GenerateLmiFile and not thrown, so fileInfo is
            // still filled in below.
            GenerateLmiFile(cachePath, openFile, driver, volume, sourceFilePathEAEU);

            fileInfo.DriverType = driver;
            fileInfo.FileName = string.IsNullOrEmpty(fileInfo.FileName)
                                ? Path.GetFileName(fileInfo.SourceFilePath)
                                : fileInfo.FileName;
            if (string.IsNullOrEmpty(fileInfo.ContentType))
            {
                fileInfo.ContentType = GetMimeType(fileInfo.FileName);
            }

            fileInfo.ObjectId = dmsInitialID;
            // Strips the volume from the ID case-insensitively by lowering both, e.g. ID VOL1ABC
            // with volume Vol1 gives abc; the untouched ID stays in ObjectId and DmsInitialID.
            fileInfo.InitialID = dmsInitialID?.ToLower().Replace(volume.ToLower(), "");
            fileInfo.Version = "1.0";
            fileInfo.Volume = volume;
            fileInfo.SourceFilePath = sourceFilePathEAEU;
            fileInfo.DestinationCachedPath = cachePath;
            fileInfo.DmsInitialID = dmsInitialID;
            if (string.IsNullOrEmpty(fileInfo.extension))
            {
                fileInfo.extension = Path.GetExtension(fileInfo.Url);
            }
            return fileInfo;
        }

        /// <summary>
        /// Writes the descriptor as one tag per line: cachePath goes into CachePath, sourceFilePath
        /// fills FileID, InitialID and FileName, and ContentType holds the source extension, such
        /// as .pdf.
        /// </summary>
        private void GenerateLmiFile(string cachePath, string localFilePath, string dmsDriver, string volume, string sourceFilePath)
        {
            try
            {
                using (StreamWriter outputFile = File.CreateText(localFilePath + ".lmi"))
                {
                    outputFile.WriteLine("<PDFDocument>");
                    outputFile.WriteLine(string.Format("<DMS>{0}</DMS>", dmsDriver));
                    outputFile.WriteLine(string.Format("<Volume>{0}</Volume>", volume));
                    outputFile.WriteLine(string.Format("<FileID>{0}</FileID>", sourceFilePath));
                    outputFile.WriteLine(string.Format("<InitialID>{0}</InitialID>", sourceFilePath));
                    outputFile.WriteLine(string.Format("<VersionLabel>{0}</VersionLabel>", "1.0"));
                    outputFile.WriteLine(string.Format("<ContentType>{0}</ContentType>", Path.GetExtension(sourceFilePath)));
                    outputFile.WriteLine(string.Format("<CachePath>{0}</CachePath>", cachePath));
                    outputFile.WriteLine(string.Format("<FileName>{0}</FileName>", sourceFilePath));
                    outputFile.WriteLine("</PDFDocument>");

                    outputFile.Flush();
                    outputFile.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot generate LMI File", ex);
            }
        }

        /// <summary>
        /// Maps a viewer URL to a file path under the configured cache location, rejecting results
        /// that resolve outside it.
        /// </summary>
        public string GetCacheFilePath(string urlFileInfo)
        {
            string urlPath = urlFileInfo;
            string urlStart = CacheConfiguration.Instance.GetCacheUrlTrimStart();
            string cacheLocation = CacheConfiguration.Instance.GetCacheLocation();

            if (urlPath.ToLower().Contains(urlStart.ToLower()) && cacheLocation.Length > 0)
            {
                string tempPath = urlPath;
                int indexAnd = tempPath.IndexOf('?');
                if (indexAnd > 0)
                {
                    tempPath = tempPath.Substring(0, indexAnd);
                }
                string cachePath = tempPath.Substring(tempPath.ToLower().IndexOf(urlStart.ToLower()) + urlStart.Length + 1);
                cachePath = Path.Combine(cacheLocation, cachePath);
                cachePath = cachePath.Replace("/", "\\");
                return EnsureWithinCacheLocation(cacheLocation, cachePath);
            }
            else
            {
                // URLs without the trim marker, or any URL when no cache location is set, fall
                // back to a path built by PathUtil.GetVDPath.
                string result = Path.Combine(cacheLocation, PathUtil.GetVDPath(urlPath.Replace("/", "\\"))).Replace("/", "\\");
                return EnsureWithinCacheLocation(cacheLocation, result);
            }
        }

        private static string EnsureWithinCacheLocation(string cacheLocation, string path)
        {
            // With no cache location configured there is no base to check against, so the path
            // passes through unchanged.
            if (string.IsNullOrEmpty(cacheLocation))
            {
                return path;
            }
            // A trailing separator is added so a sibling such as C:\CacheOld does not match the
            // prefix C:\Cache\; both sides are fully resolved, so .. segments are accounted for,
            // and case is ignored.
            string basePath = Path.GetFullPath(cacheLocation)
                                  .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                              + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The requested file path is outside the cache location.");
            }
            return path;
        }
        private string GetMimeType(string fileName)
        {
            // Reads the Content Type value under the extension's key in HKEY_CLASSES_ROOT, keeping
            // application/unknown when the key or value is absent.
            string mimeType = "application/unknown";
            string ext = Path.GetExtension(fileName).ToLower();
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();

            return mimeType;
        }

        protected override void ProceedCopyFile(ProcessFile processFile)
        {
            // Enum.Parse throws if the stored OpenSource text is not a member name.
            OpenSource type = (OpenSource)Enum.Parse(typeof(OpenSource), FileInfo.OpenSource);
            // A separate cache-location credential is used only when the DMS cache path setting is
            // on and the request comes from the outline tree or PDF navigation.
            var dmsCredential = CacheConfiguration.Instance.IsDMSCachePath()
                                && (type == OpenSource.OutlineTree || type == OpenSource.PdfNavigation)
                                ? DmsAccessUtil.CreateDmsCacheLocationCredential(DmsCredential) 
                                : DmsCredential;
            // The suffix check is case-sensitive, so a name ending in .PDF takes the plain save
            // branch.
            if (processFile.SourceFile.EndsWith(".pdf"))
            {
                try
                {
                    string docDriverType = DmsAccessUtil.GetDmsDriver(processFile.SourceFile, dmsCredential);
                    var dmsFile = DmsAccessUtil.GetFile(processFile.SourceFile, dmsCredential, processFile.ObjectId);
                    var changeToken = DmsAccessUtil.GetFileCheckSum(dmsFile._dmsFile, dmsCredential);
                    bool completelyLinearized = false;
                    bool approxLinearized = false;
                    StreamMessageResponse streamResponse = DmsAccessUtil.FileGetStreamWithContentType(dmsFile,
                                                                                                      dmsFile.ContentType, changeToken, dmsCredential);
                    // If the stream request fails, nothing is written to the destination and no
                    // exception is raised, so the descriptor below is still generated.
                    if (streamResponse.Success)
                    {
                        var stream = streamResponse.Stream;
                        string extractDirectory = Path.GetDirectoryName(processFile.DestinationFile);
                        if (!Directory.Exists(extractDirectory))
                        {
                            Directory.CreateDirectory(extractDirectory);
                        }
                        if (stream != null)
                        {
                            using (var helper = GetDmsHelper())
                            {
                                using (var document = helper.GetDocument())
                                {
                                    // Linearization writes the PDF directly to the destination
                                    // path; the two flags are filled by reference but not read
                                    // afterwards.
                                    document?.Linearlize(stream, processFile.DestinationFile, ref completelyLinearized, ref approxLinearized);
                                }
                            }

                            stream?.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Cannot dowload file to cache location", e);
                    // Rethrowing after logging also skips descriptor generation.
                    throw;
                }
            }
            else
            {
                // Non-PDF files are saved straight to the destination with an empty object ID.
                DmsAccessUtil.SaveDmsFileToLocal(processFile.DestinationFile, processFile.SourceFile, "", dmsCredential);
            }
            // The descriptor is written only when the steps above complete without an exception.
            GenerateLmiFileEAEU(FileInfo, processFile);
        }

        public override bool Copy(FileCopyInfo fileInfo)
        {
            bool result = true;

            // With no DMS cache path and any other source, nothing is copied here: only the
            // descriptor is written from the current ProcessFile, and the result stays true.
            if(CacheConfiguration.Instance.IsDMSCachePath() 
			    || fileInfo.OpenSource == OpenSource.Correspondence.ToString() 
					|| fileInfo.OpenSource == OpenSource.FolderStructureTree.ToString())
            {
                result = base.Copy(fileInfo);
            }
            else
            {
                GenerateLmiFileEAEU(fileInfo, this.ProcessFile);
            }

            return result;
        }
    }
}
