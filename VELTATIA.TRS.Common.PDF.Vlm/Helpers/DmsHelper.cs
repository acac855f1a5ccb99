/*
 * Collects DMS metadata for file-system paths and opens documents as IDocument2 instances from a
 * file path, a stream or a DMS volume lookup. The DMS-based overloads resolve a fresh
 * IServiceHelper, open its meta repository, find the volume through the driver endpoint for the
 * DMS name, look up the file by initial id and version, and pass the fetched stream to the stream
 * overload. When the five-argument overload finds XFA content, it puts a copy of the file in the
 * session folder (an existing copy, the file cache or a download), runs an external flattener
 * process on it and reopens the flattened output. Services and document instances come from Unity
 * property injection, so these properties must be set before any method runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Unity;
using System.IO;
using System.Text;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    /// <summary>
    /// Unity fills the [Dependency] properties when it builds the helper. The Func properties yield
    /// an instance on each call, while the Lazy one shares a single service helper across calls.
    /// </summary>
    public class DmsHelper : IDisposable
    {
        /// <summary>
        /// Factory called once per operation; GetDmsInfoFromFilePath and the DMS-based OpenDocument
        /// overloads wrap each result in a using block, so every call gets a service helper that is
        /// disposed when the call ends.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Used only in the XFA path to obtain a separate helper whose document factory linearizes
        /// the downloaded stream.
        /// </summary>
        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// Supplies SessionFolder for the XFA working files; the same instance serves every call
        /// and is not disposed here.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelperLazy { get; set; }

        [Dependency]
        public Func<FileBaseCache> GetFileBaseCache { get; set; }
        FileBaseCache _fileBaseCache;
        /// <summary>
        /// Resolves the cache on first access and keeps it. If the factory is null, this returns
        /// null, and the XFA path would then fail when it dereferences it.
        /// </summary>
        protected FileBaseCache FileBaseCache
        {
            get
            {
                if (null == _fileBaseCache && null != GetFileBaseCache)
                {
                    _fileBaseCache = GetFileBaseCache();
                }
                return _fileBaseCache;
            }
        }

        /// <summary>
        /// Each call yields a new document, so each OpenDocument call returns its own instance for
        /// the caller to dispose.
        /// </summary>
        [Dependency]
        public Func<IDocument2> GetDocument { get; set; }

        /// <summary>
        /// Only clears the service-helper factory. After this, any method that calls
        /// GetServiceHelper() fails.
        /// </summary>
        public void Dispose()
        {
            GetServiceHelper = null;
        }

        /// <summary>
        /// 从文件系统路径获取DMS信息
        /// </summary>
        /// <param name="sourceVolume">Stream根目录</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="dmsInfo">DMS信息</param>
        /// <returns>成功返回true</returns>
        public bool GetDmsInfoFromFilePath(string sourceVolume, string filePath, ref DmsInfo dmsInfo)
        {
            // Converts a local or mapped path to UNC form. Only paths that contain a double
            // backslash are accepted below.
            FileSystemUtil fileSystemUtils = new FileSystemUtil();
            string networkPath = fileSystemUtils.ConvertToNetworkPath(filePath);
            if (string.IsNullOrEmpty(networkPath)) return false;
            int index = 0;
            if (networkPath.IndexOf(@"\\") != -1)
            {
                // Skips the server name. For "\\srv\docs\a.pdf" the search from index 2 finds the
                // backslash at index 5, so FileId becomes "\docs\a.pdf".
                index = networkPath.IndexOf(@"\", 2);
            }
            else
            {
                return false;
            }
            // The fields from here down to Version are set before the repository lookup, so a
            // false return from the catch below leaves dmsInfo partly filled.
            dmsInfo.Dms = "File System";
            // ".PDF" becomes "pdf" after the TrimStart below; a path without an extension gives an
            // empty content type.
            dmsInfo.ContentType = Path.GetExtension(filePath).ToLower();
            if(null != dmsInfo.ContentType)
            {
                dmsInfo.ContentType = dmsInfo.ContentType.TrimStart('.');
            }
            dmsInfo.Volume = sourceVolume;
            dmsInfo.FileId = networkPath.Substring(index);
            dmsInfo.InitialId = dmsInfo.FileId;
            dmsInfo.CachedId = filePath;
            dmsInfo.Version = "1.0";

            try
            {
                using (IServiceHelper mServiceHelper = GetServiceHelper())
                {
                    using (IDmsMetaRepository mDMSRepository = mServiceHelper.GetDmsMetaRepository())
                    {
                        // The volume is found through the driver endpoint registered for "File
                        // System" and the caller's volume name. If no volume matches, the dates
                        // stay unset but the method still returns true.
                        DmsVolume dmsVolume = mDMSRepository.GetVolume(mServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsInfo.Dms), sourceVolume);
                        if (null != dmsVolume)
                        {
                            // The lookup uses the share-relative FileId as the path. If the file
                            // is not found, both dates fall back to the current time.
                            DmsFile dmsFile = mDMSRepository.VolumeGetDmsFileFromPath(dmsVolume, dmsInfo.InitialId, dmsInfo.ContentType);
                            if (null != dmsFile)
                            {
                                dmsInfo.CreatedDate = dmsFile.CreationTime.ToString();
                                dmsInfo.ModifiedDate = dmsFile.LastWriteTime.ToString();
                            }
                            else //PDT supp_repository中的2pdf可能找不到文档
                            {
                                dmsInfo.ModifiedDate = dmsInfo.CreatedDate = DateTime.Now.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any repository or service failure reports false instead of propagating.
                return false;
            }


            dmsInfo.ReferencePath = filePath;
            // FileName holds the base name without its extension, e.g. "a" for "C:\x\a.pdf".
            string path = Path.GetFileNameWithoutExtension(dmsInfo.ReferencePath);
            dmsInfo.FileName = path;

            dmsInfo.IsPrimaryRendition = 1;
            dmsInfo.PageCount = 0;
            return true;
        }

        /// <summary>
        /// 返回服务器会话目录下工作文件，该文件由任务组以DMS名称下载到服务器会话下
        /// </summary>
        /// <param name="streamId">DMS InitialID</param>
        /// <returns>会话目录下的临时文件</returns>
        public string GetWorkingCopyFile(string streamId)
        {
            // Builds the path only; it does not check whether the task group has already
            // downloaded the file there.
            string path = GetServiceHelper().LoginService.CommonSessionFolder;
            return Path.Combine(path, streamId);
        }


        /// <summary>
        /// 打开文档，从文档路径打开
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        public IDocument2 OpenDocument(string filePath)
        {
            // Returns null for a missing file instead of letting Open throw.
            if (File.Exists(filePath))
            {
                var doc = GetDocument();
                doc.Open(filePath);
                return doc;
            }
            return null;
        }


        /// <summary>
        /// 打开文档，从字节流打开
        /// </summary>
        /// <param name="stream">文档字节流</param>
        /// <returns></returns>
        public IDocument2 OpenDocument(Stream stream)
        {
            if (stream != null)
            {
                var doc = GetDocument();
                // The stream is handed to the document and not closed here.
                doc.Open(stream);
                return doc;
            }
            return null;
        }

        /// <summary>
        /// 打开文档，通过DMSID
        /// </summary>
        /// <param name="dmsInfo">文档的DMSInfo</param>
        /// <returns></returns>
        public IDocument2 OpenDocument(DmsInfo dmsInfo)
        {
            using (IServiceHelper mServiceHelper = GetServiceHelper())
            {
                using (IDmsMetaRepository mDMSRepository = mServiceHelper.GetDmsMetaRepository())
                {
                    DmsVolume dmsVolume = mDMSRepository.GetVolume(mServiceHelper.DmsManager.GetDriverServiceEndpoint(dmsInfo.Dms), dmsInfo.Volume);
                    if (null == dmsVolume) return null;

                    DmsFile dmsFile = mDMSRepository.VolumeGetDmsObjectFromLabel(dmsVolume, dmsInfo.InitialId, dmsInfo.Version) as DmsFile;
                    if (null == dmsFile) return null;

                    var streamResponse = mDMSRepository.FileGetStreamWithContentType(dmsFile, dmsInfo.ContentType, null);
                    if (!streamResponse.Success) return null;

                    // Side effect: if FilePath is null, it is filled from the directory of
                    // ReferencePath before the document opens.
                    if (dmsInfo.FilePath == null)
                    {
                        dmsInfo.FilePath = Path.GetDirectoryName(dmsInfo.ReferencePath);
                    }

                    // Unlike the five-argument overload, this path does no XFA check or
                    // flattening.
                    return OpenDocument(streamResponse.Stream);
                }
            }

        }

        /// <summary>
        /// 打开文档，通过DMSID
        /// </summary>
        /// <param name="dms">DMS名称</param>
        /// <param name="volume">卷</param>
        /// <param name="initialId">DMS InitialID</param>
        /// <param name="version">版本</param>
        /// <param name="contentType">内容类型</param>
        /// <returns></returns>
        public IDocument2 OpenDocument(string dms, string volume, string initialId, string version, string contentType)
        {
            using (IServiceHelper mServiceHelper = GetServiceHelper())
            {
                using (IDmsMetaRepository mDMSRepository = mServiceHelper.GetDmsMetaRepository())
                {
                    DmsVolume dmsVolume = mDMSRepository.GetVolume(mServiceHelper.DmsManager.GetDriverServiceEndpoint(dms), volume);
                    if (null == dmsVolume) return null;
                    // The label lookup may return a non-file DMS object. The as-cast turns that
                    // into null, which ends the call with null.
                    DmsFile dmsFile = mDMSRepository.VolumeGetDmsObjectFromLabel(dmsVolume, initialId, version) as DmsFile;
                    if (null == dmsFile) return null;
                    //Flatten the xfa form
                    var streamResponse = mDMSRepository.FileGetStreamWithContentType(dmsFile, contentType, null);
                    if (!streamResponse.Success) return null;
                    IDocument2 mDocument = OpenDocument(streamResponse.Stream);
                    if (null == mDocument) return null;

                    var isXFA = mDocument.containsXFA();

                    // XFA content is flattened into a static PDF first: the first document and its
                    // stream are released, and the flattened file is opened in their place.
                    if (isXFA)
                    {
                        mDocument.Dispose();
                        streamResponse.Stream.Close();
                        bool isLinearlized = false;
                        // The volume maps the content type to a DOS extension; an empty mapping
                        // falls back to the raw content type, e.g. "pdf".
                        var ext = mDMSRepository.VolumeContentType2DosExt(dmsVolume, contentType);
                        ext = (!string.IsNullOrEmpty(ext))? ext: contentType;
                        var newFileName = $"{dmsFile.Name}.{ext}";
                        var flattenFilePath = Path.Combine(GetServiceHelperLazy.Value.LoginService.SessionFolder, newFileName);
                        // A file already in the session folder under the DMS name is reused as is,
                        // with no download and no cache copy.
                        var isFilePathExisted = File.Exists(flattenFilePath);

                        var needDownloadDirect = false;
                        string cacheFilePath = string.Empty;
                        if (!isFilePathExisted)
                        {
                            cacheFilePath = FileBaseCache.GetCachePath(dmsFile, contentType);
                            // Copying from the cache happens only when the cache is enabled and
                            // has a path for this file and content type.
                            needDownloadDirect = FileBaseCache.Enabled && cacheFilePath != null;
                        }
                        if (!isFilePathExisted)
                        {
                            if (needDownloadDirect)
                            {
                                File.Copy(cacheFilePath, flattenFilePath, true);
                            }
                            else
                            {
                                string cachedId = string.Empty;
                                //Download file to local, using dms file name (dmsFile.Name) as the file name then flatten it
                                if (IsContainsPdf(dmsFile.ContentType))
                                {
                                    StreamMessageResponse response;
                                    // For SharePoint the file's ContentType is overwritten with
                                    // the requested type before fetching; other DMS fetch with the
                                    // file's own type.
                                    if (dms.IndexOf("SharePoint", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        dmsFile.ContentType = contentType;
                                        response = mDMSRepository.FileGetStreamWithContentType(dmsFile, contentType, cachedId);
                                    }
                                    else
                                    {
                                        response = mDMSRepository.FileGetStreamWithContentType(dmsFile, dmsFile.ContentType, cachedId);
                                    }

                                    if (response.Success)
                                    {
                                        var stream = response.Stream;
                                        if (stream != null)
                                        {
                                            using (var dmsHelper = GetDmsHelper())
                                            {
                                                using (var document = dmsHelper.GetDocument())
                                                {
                                                    if (document != null)
                                                    {
                                                        // Linearizes the downloaded stream into
                                                        // flattenFilePath. It uses a separately resolved
                                                        // helper and document, as mDocument was disposed
                                                        // above.
                                                        document.Linearlize(stream, flattenFilePath, ref isLinearlized, ref isXFA, false);
                                                    }
                                                }
                                            }
                                            // Registers the linearized file with the repository
                                            // cache before the source stream is closed.
                                            mDMSRepository.SetCacheFileGetStreamWithContentType(dmsFile, contentType, cachedId, flattenFilePath);
                                            stream?.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    mDMSRepository.FileGetFileWithContentType(dmsFile, contentType, flattenFilePath, cachedId);
                                }
                            }

                            // Every route above must leave a file at flattenFilePath; otherwise
                            // the flattener has no input and the call fails here.
                            if (!File.Exists(flattenFilePath))
                            {
                                throw new Exception($"Failed create temp file: '{flattenFilePath}'.");
                            }
                        }


                        //Flating the form could thorw exception, for ex, "Syntax error. Failed to run executable., PdfFormsFlattener failed with exit code 1001"
                        var flattenedFile = string.Concat(dmsFile.Name, "_flattened.", ext);
                        // The output goes next to the input, e.g. "Report_flattened.pdf" beside
                        // "Report.pdf", in the session folder.
                        var flattenedFileFullPath = Path.Combine(GetServiceHelperLazy.Value.LoginService.SessionFolder, flattenedFile);

                        // Both paths are quoted so that spaces and trailing backslashes survive
                        // the process command line.
                        var commandArgs = $"--input {QuoteArgument(flattenFilePath)} --output {QuoteArgument(flattenedFileFullPath)}";
                        var exitCode = ExecuteCommandAsysnc("PDFFormsFlattener.exe", commandArgs);

                        // A nonzero exit aborts the call with an exception that carries the mapped
                        // message, e.g. exit code 1002 reports that the input PDF was not found.
                        if (exitCode != 0)
                        {
                            throw new Exception($"Failed to flatten the XFA forms with exit code '{exitCode}'. Error message: {GetPDFFormFlattenerExitCodeMessage(exitCode)}");
                        }
                        //read flattened file to be a document
                        mDocument = OpenDocument(flattenedFileFullPath);
                    }

                    return mDocument;
                }
            }

        }

        /// <summary>
        /// Execute the program and wait for it to exit
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private int ExecuteCommandAsysnc(string fileName, string arguments)
        {
            // Starts the process without a shell or window and blocks until it exits; only the
            // exit code reaches the caller.
            var process = new Process();
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            process.StartInfo = startInfo;

            process.Start();
            // Both pipes are drained asynchronously before WaitForExit, so the child cannot stall
            // on a full output buffer while this thread waits.
            var errorResult = process.StandardOutput.ReadToEndAsync();
            var standardResult = process.StandardError.ReadToEndAsync();

            process.WaitForExit();
            var stdErrorResult = errorResult;
            var stdResult = standardResult;

            return process.ExitCode;
        }

        /// <summary>
        /// Get the error message based on exit code from PDFFormsFlattener.exe
        /// </summary>
        /// <param name="exitCode"></param>
        /// <returns></returns>
        private string GetPDFFormFlattenerExitCodeMessage(int exitCode)
        {
            // Codes 1005 to 1013 share one message; any code outside 1001 to 1013 maps to "Unknown
            // error.".
            switch (exitCode)
            {
                case 1001:
                    return "Syntax error.";
                case 1002:
                    return "The input PDF document was not found.";
                case 1003:
                    return "The system could not create output PDF document.";
                case 1004:
                    return "The operation was not performed because the input file is not a PDF file.";
                case 1005:
                case 1006:
                case 1007:
                case 1008:
                case 1009:
                case 1010:
                case 1011:
                case 1012:
                case 1013:
                    return "The operation was not performed because the input file is not a PDF form file.";
                default:
                    return "Unknown error.";
            }
        }

        /// <summary>
        /// Quotes a value for a Windows command line so it parses back as a single argument.
        /// Backslashes are held back until the next character shows whether they need doubling. For
        /// input a"b the result is "a\"b". For C:\a b\ the trailing backslash is doubled, giving
        /// "C:\a b\\", so it does not escape the closing quote. A null value gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of n backslashes before a quote becomes 2n+1, so the quote stays literal;
                // before any other character the run is kept as is.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Case-insensitive substring test, so "application/PDF" and "pdf" both match; null or
        /// empty gives false.
        /// </summary>
        private bool IsContainsPdf(string value)
        {
            if(string.IsNullOrEmpty(value)) return false;

            return value.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) >= 0;
        }

    }
}
