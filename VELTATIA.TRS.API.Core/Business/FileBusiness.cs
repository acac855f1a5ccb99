using VELTATIA.TRS.API.Core.Enums;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Models;
using VELTATIA.TRS.DMS.Cache.Logic;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Converter.LibreOffice;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.XptHelper;
using VELTATIA.TRS.Common.Win.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Unity;
using static VELTATIA.TRS.Common.Utility.Helper.StringHelper;
using DirectoryInfo = VELTATIA.TRS.Common.Win.IO.DirectoryInfo;
using FileInfo = VELTATIA.TRS.Common.Win.IO.FileInfo;
using PathHelper = VELTATIA.TRS.Common.Utility.Helper.PathHelper;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace VELTATIA.TRS.API.Core.Business
{
    public class FileBusiness : BaseDmsBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private FileBaseCache _fileBaseCache;

        private string _logDirectoryName;

        private IProducts _product;

        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        [Dependency]
        public Func<DmsFile, CompoundDocumentEntry> CreateCompoundDocumentEntry { get; set; }

        [Dependency]
        public Func<FileBaseCache> GetFileBaseCache { get; set; }

        protected FileBaseCache FileBaseCache
        {
            get
            {
                if (_fileBaseCache == null && GetFileBaseCache != null)
                {
                    _fileBaseCache = GetFileBaseCache();
                }
                return _fileBaseCache;
            }
        }

        [Dependency]
        public Func<ConfigRetrievalHelper> ConfigHelper { get; set; }

        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        private string LogDirectoryName
        {
            get
            {
                if (string.IsNullOrEmpty(_logDirectoryName) && ConfigurationManager.AppSettings != null)
                {
                    var appSettings = ConfigurationManager.AppSettings;
                    _logDirectoryName = appSettings["LogDirectoryName"];
                }

                return _logDirectoryName;
            }
        }

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        protected IProducts Products
        {
            get
            {
                if (_product != null) return _product;

                var productEnum = TrsProducts.TrsStudio;
                var product = Enum.GetName(typeof(TrsProducts), productEnum);
                var products = GetProducts();

                _product = products?.GetProductByName(product);

                return _product;
            }
        }

        public FileBusiness(Func<WCF.DMS.Repository.Interface.IDmsMetaRepository> dmsMetaRepositoryFactory,
            Func<WCF.DMS.Repository.Interface.IDmsManager> dmsManagerFactory,
            Func<WCF.DMS.Repository.Interface.IDmsValidation> dmsValidationFactory,
            Func<DmsConfigurationService> dmsConfigFactory,
            Func<IConfiguration> configuration)
            : base(dmsMetaRepositoryFactory, dmsManagerFactory, dmsValidationFactory, dmsConfigFactory)
        {
            GetConfiguration = configuration;
        }

        public async Task<WCF.DMS.Domain.DmsFile> GetFromObjectID(string driver, string volume, string objectID)
        {
            if (string.IsNullOrEmpty(driver) || string.IsNullOrEmpty(volume))
                return await Task.FromResult((WCF.DMS.Domain.DmsFile)null);

            try
            {
                var dmsVolume = await GetVolume(driver, volume, true);

                return await Task.FromResult(await Task.Run(() =>
                {
                    return DmsRepo.VolumeGetDmsObjectFromID(dmsVolume, objectID) as WCF.DMS.Domain.DmsFile;
                }));
            }
            catch (FaultException<DmsFault> f)
            {
                Log.Error(f);
                throw new DmsAccessDeniedException(driver, volume, objectID);
            }
        }

        public async Task<WCF.DMS.Domain.DmsFile> GetFromObjectIDWithVersion(string driver, string volume, string objectID, string versionLabel)
        {
            if (string.IsNullOrEmpty(driver) || string.IsNullOrEmpty(volume))
                return await Task.FromResult((WCF.DMS.Domain.DmsFile)null);

            try
            {
                var dmsVolume = await GetVolume(driver, volume, true);

                return await Task.FromResult(await Task.Run(() =>
                {
                    return DmsRepo.VolumeGetDmsObjectFromLabel(dmsVolume, objectID, versionLabel) as WCF.DMS.Domain.DmsFile;
                }));
            }
            catch (FaultException<DmsFault> f)
            {
                Log.Error(f);
                throw new DmsAccessDeniedException(driver, volume, objectID);
            }
        }

        public DmsFileModel ToDmsFileModel(DmsVolumeModel volume, WCF.DMS.Domain.DmsFile dmsFile)
        {
            if (dmsFile == null)
                return null;

            var labels = new List<DmsLabelModel>();
            if (dmsFile.Labels != null && dmsFile.Labels.Count > 0)
            {
                labels = dmsFile.Labels.Select(lbl => ToLabelModel(lbl)).ToList();
            }

            var file = new DmsFileModel
            {
                Volume = volume,
                ContentType = dmsFile.ContentType,
                ContentTypes = dmsFile.ContentTypes,
                CreationTime = dmsFile.CreationTime,
                Labels = labels,
                FullPath = dmsFile.FullPath,
                InitialID = dmsFile.InitialID,
                IsCompound = dmsFile is DmsCompound,
                IsCurrent = dmsFile.IsCurrent,
                IsLatest = dmsFile.IsLatest,
                LastWriteTime = dmsFile.LastWriteTime,
                Name = dmsFile.Name,
                NativeObjectID = dmsFile.NativeObjectID,
                NativeType = dmsFile.NativeType,
                Size = dmsFile.Size,
                VersionLabel = dmsFile.VersionLabel,
                HasContent = dmsFile.HasContent,
                Versions = dmsFile.Versions ?? new List<string>(),
                IsDraft = dmsFile.IsDraft,
                Status = dmsFile.TrsStatusLabel
            };

            if (!file.IsCompound && file.ContentTypes.Any())
            {
                // This is for retrieving the default rendition when it runs into matching content type  
                var driverName = volume.Driver.Replace(" ", "");
                var defaultRenditionContentType = ConfigurationManager.AppSettings["DefaultRenditionContentType_" + driverName] ?? "pdf";
                defaultRenditionContentType.Trim();
                var verityContentTypes = file.ContentTypes.ToList();
                for (int i = verityContentTypes.Count() - 1; i >= 0; i--)
                {
                    if (!EqualContentType(verityContentTypes[i], defaultRenditionContentType))
                    {
                        continue;
                    }
                    file.DefaultRenditionContentType = verityContentTypes[i];
                    break;
                }
            }

            return file;
        }

        private bool EqualContentType(string tortenexContentType, string contentType)
        {
            if (string.IsNullOrEmpty(tortenexContentType) || string.IsNullOrEmpty(contentType))
            {
                return false;
            }
            if (contentType.Contains(":"))
            {
                return string.Equals(tortenexContentType, contentType, StringComparison.OrdinalIgnoreCase);
            }
            return tortenexContentType.StartsWith(contentType, StringComparison.OrdinalIgnoreCase);
        }

        public async Task<WCF.DMS.Domain.DmsFile> CopyFileToDestination(DmsFolder destinationLocation, DmsContent srcContent, string fileName, string dosExtension)
        {
            return await Task.Run(() =>
            {
                return DmsManager.Copy(srcContent, destinationLocation, fileName, dosExtension);
            });
        }

        public DmsLabelModel ToLabelModel(WCF.DMS.Domain.Label dmsVersionLabel)
        {
            if (dmsVersionLabel == null)
                return null;

            var label = new DmsLabelModel
            {
                Value = dmsVersionLabel.Value,
                IsImplicit = dmsVersionLabel is ImplicitLabel
            };

            return label;
        }

        public async Task<WCF.DMS.Domain.DmsFile> GetDmsObjectFromLabel(string driver, string volume, string initialID, string versionLabel)
        {
            try
            {
                var dmsVolume = await GetVolume(driver, volume, true);

                return await Task.FromResult(await Task.Run(() =>
                {
                    return DmsRepo.VolumeGetDmsObjectFromLabel(dmsVolume, initialID, versionLabel) as WCF.DMS.Domain.DmsFile;
                }));
            }
            catch (FaultException<DmsFault> f)
            {
                Log.Error(f);
                throw new DmsAccessDeniedException(driver, volume, initialID);
            }
        }

        public async Task<FileStreamInfo> PrepareFolderStream(DmsInfo dmsInfo, string sessionId = "")
        {
            string tmpId = Guid.NewGuid().ToString() + ".zip";
			var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
            var commonTempFolder = $"{GetServiceHelper.Value.LoginService.CommonSessionFolder}\\{tmpId}";
            var zipFolderPath = "";
            var folderName = "";
            var user = GetServiceHelper.Value.LoginService.User;

            if (dmsInfo.ContentType == "File Folder")
            {
                try
                {
                    zipFolderPath = DmsRepo.VolumeDownloadFolder(dmsVolume, dmsInfo.InitialId);
                    ZipFile.CreateFromDirectory(zipFolderPath, commonTempFolder);
                    folderName = dmsInfo.FilePath.TrimEnd('\\').Substring(dmsInfo.FilePath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    throw;
                }
                finally
                {
                    Directory.Delete(zipFolderPath, true);
                }
            }
            
            GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(user.Name, user.ID, (int)TrsProducts.TrsShell,
                 "AuditTrail.Folder.Downloaded", folderName, dmsInfo.FilePath, user.Name));

            return await Task.FromResult(new FileStreamInfo { StreamId = tmpId, DocType = "zip", SupportDownloadOnly = true });
        }

        public async Task<FileStreamInfo> PrepareFolderSelectedChildrenStream(DownloadDmsInfo downloadDmsInfo, string sessionId = "")
        {
            string tmpId = Guid.NewGuid().ToString() + ".zip";
            var dmsInfo = downloadDmsInfo.FolderInfo;
            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);

            var commonTempFolder = $"{GetServiceHelper.Value.LoginService.CommonSessionFolder}\\{tmpId}";
            var user = GetServiceHelper.Value.LoginService.User;
            string zipFolderPath = "";
            string folderName = "";

            List<IHistory> historyDatas = new List<IHistory>();

            try
            {
                zipFolderPath = DmsRepo.VolumeDownloadFolderSelectedChildren(dmsVolume, dmsInfo.InitialId, downloadDmsInfo.FolderList, downloadDmsInfo.FileList);

                ZipFile.CreateFromDirectory(zipFolderPath, commonTempFolder);
                folderName = dmsInfo.FilePath.TrimEnd('\\').Substring(dmsInfo.FilePath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');

                // Prepare audit logs
                foreach (var item in downloadDmsInfo.FileList)
                {
                    historyDatas.Add(new TrsHistory(user.Name, user.ID, (int)TrsProducts.TrsShell,
                 "AuditTrail.File.Downloaded", item, dmsInfo.FilePath, user.Name));
                }

                foreach (var item in downloadDmsInfo.FolderList)
                {
                    historyDatas.Add(new TrsHistory(user.Name, user.ID, (int)TrsProducts.TrsShell,
                 "AuditTrail.Folder.Downloaded", item, dmsInfo.FilePath, user.Name));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
            finally
            {
                Directory.Delete(zipFolderPath, true);
            }

            // Audit file downloading
            AuditDownloadFile(historyDatas);

            return await Task.FromResult(new FileStreamInfo { StreamId = tmpId, DocType = "zip", SupportDownloadOnly = true });
        }

        public async Task<FileStreamInfo> PrepareSingleFileStream(DmsInfo dmsInfo, string sessionId = "")
        {
            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);

            var driverServiceEndpoint = DmsManager.GetDriverServiceEndpoint(dmsInfo.Dms);
            string driverName = ""; string volumeName = ""; string fullPath = "";
            DmsRepo.SplitFullName(driverServiceEndpoint, dmsInfo.FilePath, out driverName, out volumeName, out fullPath);
            int lastBackslashIndex = fullPath.LastIndexOf('\\');
            string parentFolder = fullPath.Substring(0, lastBackslashIndex + 1);
            string folderName = fullPath.Substring(lastBackslashIndex + 1);
            string tmpId = Guid.NewGuid().ToString();
            var commonTempFolder = $"{GetServiceHelper.Value.LoginService.CommonSessionFolder}\\";
            var user = GetServiceHelper.Value.LoginService.User;
            string downloadSelectedFolder = "";
            var tmpFile = $"{tmpId}.{dmsInfo.ContentType}";
            List<IHistory> historyDatas = new List<IHistory>();

            try
            {
                downloadSelectedFolder = DmsRepo.VolumeDownloadFolderSelectedChildren(dmsVolume, parentFolder, new string[] { }, new string[] { folderName });

                string[] files = System.IO.Directory.GetFiles(downloadSelectedFolder);

                //Copy data from temp folder to common temp folder
                try
                {
                    Directory.CreateDirectory(path: commonTempFolder);
                    File.Copy(sourceFileName: files[0], destFileName: $@"{commonTempFolder}\{tmpFile}", overwrite: true);
                }
                catch (IOException iox)
                {
                    System.Console.WriteLine("IO Exception: " + iox.Message);
                }

                //Audit downloading
                historyDatas.Add(new TrsHistory(user.Name, user.ID, (int)TrsProducts.TrsShell,
                     "AuditTrail.File.Downloaded", folderName, dmsInfo.FilePath, user.Name));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
            finally
            {
                Directory.Delete(downloadSelectedFolder, true);
            }

            //Audit file downloading
            AuditDownloadFile(historyDatas);

            return await Task.FromResult(new FileStreamInfo { StreamId = tmpFile, DocType = dmsInfo.ContentType, SupportDownloadOnly = true });
        }

        public void AuditDownloadFile(List<IHistory> historyDatas)
        {
            foreach (var historyData in historyDatas)
            {
                GetServiceHelper.Value.AuditTrailService.AuditAsync(historyData);
            }
        }

        public async Task<FileStreamInfo> PrepareFileStream(DmsInfo dmsInfo, string sessionId = "")
        {
            if (!string.IsNullOrEmpty(dmsInfo.LocalFilePath) && !string.IsNullOrEmpty(dmsInfo.ContentType) && dmsInfo.ContentType.ToLower() == "pdf")
            {
                return await Task.FromResult(new FileStreamInfo
                {
                    StreamId = dmsInfo.LocalFilePath,
                    DocType = dmsInfo.ContentType,
                    PdftronServer = DmsConfigService.PdftronServer ?? string.Empty,
                    SupportDownloadOnly = false,
                    IsMediaFile = false,
                    FileName = dmsInfo.FileName ?? string.Empty
                });
            }

            var tempFile = new TempFile();

            new Util().RemoveExpriedFile(GetServiceHelper.Value.LoginService.CommonSessionFolder);

            PathHelper helper = new PathHelper();
            var fsId = Path.GetFileNameWithoutExtension(helper.GetStreamId(dmsInfo.InitialId, dmsInfo.Version));

            bool isXMLHavingXfa = false;
            bool xfaChecked = false;

            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
            var dmsFile = DmsRepo.VolumeGetDmsObjectFromLabel(dmsVolume, dmsInfo.InitialId, dmsInfo.Version) as DmsFile;
            var contentType = dmsFile.ContentType;

            if (dmsFile != null && dmsFile.ContentTypes.Any(x => x == dmsInfo.ContentType))
            {
                dmsFile.ContentType = dmsInfo.ContentType;
            }
           
            var dosExt = DmsRepo.VolumeContentType2DosExt(dmsVolume, dmsInfo.ContentType);
            var ext = !string.IsNullOrEmpty(dosExt) ? dosExt : dmsInfo.ContentType;

            var tmpFile = $"{dmsFile.Name.Replace("-", ".")}.{ext}";

            var configParamKey = "LogValidationPattern";
            var patterns = ConfigHelper()?.GetStringConfig(configParamKey)?.ToString()?.Split(';');
            if (patterns != null && patterns.Length > 0)
            {
                foreach (var p in patterns)
                {
                    Match m = Regex.Match(tmpFile, p, RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        ext = "txt";
                        break;
                    }
                }
            }

            var tmpId = fsId;
            var xptFile = $"{tmpId}.{ext}";

            var flattenedTmpFile = $"{tmpId}_flattened.{ext}";
            var xptPath = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, flattenedTmpFile);
            var containsFlattenedFile = File.Exists(xptPath);

            if (containsFlattenedFile)
            {
                xptFile = flattenedTmpFile;
            }
            else
            {
                xptPath = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, xptFile);
            }

            var useCachedFile = false;
            var cachedFilePath = string.Empty;

            // A flattened copy is not reused for repositories that don't support versions
            if (containsFlattenedFile && !string.IsNullOrEmpty(dmsVolume?.DmsRepositoryName) && !DmsRepo.CanSupportVersion(dmsVolume.DmsRepositoryName))
            {
                containsFlattenedFile = false;
                xptFile = $"{tmpId}.{ext}";
                xptPath = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, xptFile);
            }

            if (!containsFlattenedFile)
            {
                cachedFilePath = FileBaseCache.GetCachePath(dmsFile, dmsInfo.ContentType);
                useCachedFile = FileBaseCache.Enabled && cachedFilePath != null;
            }

            if (!containsFlattenedFile)
            {
                if (useCachedFile)
                {
                    File.Copy(cachedFilePath, xptPath, true);
                }
                else if (ext.Equals("pdf", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (dmsInfo.Dms.IndexOf("SharePoint", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        dmsFile.ContentType = contentType;
                    }

                    var streamMessageResponse = DmsRepo.FileGetStreamWithContentType(dmsFile, dmsInfo.ContentType, "");
                    if (streamMessageResponse.Success)
                    {
                        using (var stream = streamMessageResponse.Stream)
                        {
                            if (stream != null)
                            {
                                using (var dmsHelper = GetDmsHelper())
                                using (var showModalDoc = dmsHelper.GetDocument())
                                {
                                    if (showModalDoc != null)
                                    {
                                        showModalDoc.Linearlize(stream, xptPath, ref isXMLHavingXfa, ref xfaChecked, dmsInfo.IgnoreLinearize);
                                    }
                                }
                                if (xfaChecked)
                                {
                                    if (string.IsNullOrEmpty(flattenedTmpFile))
                                    {
                                        flattenedTmpFile = $"{tmpId}_flattened.{ext}";
                                    }

                                    var flattenedXptFile = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, flattenedTmpFile);

                                    // Check that PDFFormsFlattener can be started
                                    var isPDFFormsFlattenerAvailable = await IsPDFFormsFlattenerAvailableAsync();
                                    if (!isPDFFormsFlattenerAvailable)
                                    {
                                        Log.Warn("PDFFormsFlattener.exe command is not available on this system. XFA form flattening will be skipped. The original file will be used. Please install PDFFormsFlattener to enable XFA flattening: https://www.datalogics.com/products/pdf/pdf-forms-flattener/");
                                    }
                                    else
                                    {
                                        var config = GetConfiguration();
                                        var flattenMode = (config != null ? config.GetValue<string>("PDFFormsFlattener:FlattenMode") : null) ?? "asprinted";

                                        // Sanitize margin/padding properties in XFA rich-text to prevent flattening issues
                                        var sanitizeMargins = config != null ? config.GetValue<bool>("PDFFormsFlattener:SanitizeRichTextMargins") : true;

                                        if (sanitizeMargins)
                                        {
                                            xptPath = await SanitizeXfaRichTextMarginsAsync(xptPath);
                                        }

                                        Log.Info($"Flattening sanitized XFA forms with mode '{flattenMode}'.");

                                        // Execute PDFFormsFlattener with sanitized input using configured flatten mode
                                        var formsFlattenerCommand = $"PDFFormsFlattener.exe --input \"{xptPath}\" --output \"{flattenedXptFile}\" --flatten {flattenMode}";
                                        Log.Info($"Executing PDFFormsFlattener: {formsFlattenerCommand}");

                                        var exitCode = await ExecuteCommandAsysnc("PDFFormsFlattener.exe", "--input", xptPath, "--output", flattenedXptFile, "--flatten", flattenMode);
                                        if (exitCode != 0)
                                        {
                                            throw new Exception($"PDFFormsFlattener failed with exit code '{exitCode}'. Error message: {GetPDFFormFlattenerExitCodeMessage(exitCode)}");
                                        }

                                        Log.Info($"PDFFormsFlattener completed successfully with mode '{flattenMode}' on sanitized content.");

                                        xptFile = flattenedTmpFile;
                                    }
                                }

                                var newPath = xptFile != flattenedTmpFile ? xptPath : System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, flattenedTmpFile);
                                DmsRepo.SetCacheFileGetStreamWithContentType(dmsFile, dmsInfo.ContentType, "", newPath);
                                stream.Close();
                            }
                        }
                    }
                }
                else
                {
                    DmsRepo.FileGetFileWithContentType(dmsFile, dmsInfo.ContentType, xptPath, "");
                }

                //Check the file path exists
                if (!File.Exists(xptPath))
                {
                    throw new DmsAccessDeniedException(dmsInfo.Dms, dmsInfo.Volume, dmsInfo.InitialId);
                }
            }

            FileBaseCache.AddSubIdentities(GetServiceHelper.Value.DmsManager.GetDriverName(dmsVolume.DmsRepositoryName), dmsInfo.Volume, dmsFile.NativeObjectID, dmsInfo.ContentType, dmsInfo.IsCompiled ? 0 : dmsInfo.DmsRenditionKey, dmsInfo.LeafNodeKey);

            if (ext.ToLower().Equals("xpt"))
            {
                var xptConverter = new XptConverter();
                xptConverter.Process(xptPath);

                if (xptConverter.XportDataSets.Count > 0)
                {
                    xptFile = $"{Path.GetFileNameWithoutExtension(xptFile)}.json";
                    xptConverter.ToJsonFile(Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, xptFile));
                }
            }

            return await PrepareFileStreamRefactored(xptPath, dmsInfo, xfaChecked, isXMLHavingXfa, ext, tmpId, "", null, xptFile);
        }

        public async Task<FileStreamInfo> PrepareFileStreamRefactored(string tmpFile, DmsInfo dmsInfo,
         bool containsXFA, bool xfaChecked, string dosExt, string tmpId,
         string docType, string streamId, string fsId)
        {
            var conversionFailed = false;
            var config = GetConfiguration();
            var ext = dosExt.StartsWith(".") ? dosExt.ToLower() : "." + dosExt.ToLower();

            IConfigurationSection strategyGroupsSection = config.GetSection("DocumentPreview:StrategyGroups");

            bool isToPDF = strategyGroupsSection?.GetSection("ToPdf")?.Get<string[]>()?.Contains(ext, StringComparer.OrdinalIgnoreCase) == true;
            bool isToXOD = strategyGroupsSection?.GetSection("ToXod")?.Get<string[]>()?.Contains(ext, StringComparer.OrdinalIgnoreCase) == true;
            bool isNative = strategyGroupsSection?.GetSection("Native")?.Get<string[]>()?.Contains(ext, StringComparer.OrdinalIgnoreCase) == true;
            bool isNoConversion = strategyGroupsSection?.GetSection("NoConversion")?.Get<string[]>()?.Contains(ext, StringComparer.OrdinalIgnoreCase) == true;
            bool isDownload = strategyGroupsSection?.GetSection("Download")?.Get<string[]>()?.Contains(ext, StringComparer.OrdinalIgnoreCase) == true;

            bool isMediaFile = false;
            string mediaType = string.Empty;

            var mediaTypesSection = config.GetSection("MediaTypes");
            if (mediaTypesSection.Exists())
            {
                foreach (MediaType type in Enum.GetValues(typeof(MediaType)))
                {
                    if (type == MediaType.Unknown) continue;

                    var extensionList = mediaTypesSection.GetSection(type.ToString()).Get<string[]>();
                    if (extensionList != null &&
                        extensionList.Any(e => string.Equals(e?.Trim()?.TrimStart('.'), ext.TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
                    {
                        isMediaFile = true;
                        mediaType = type.ToString();
                        break;
                    }
                }
            }

            var supportDownloadOnly = !isToPDF && !isToXOD && !isNative && !isNoConversion && isDownload && !isMediaFile;

            System.Enum.TryParse<DocumentPreviewStrategyGroup>(
                config?.GetValue<string>("DocumentPreview:DefaultStrategy") ?? "ToPdf",
                true,
                out var defaultStrategy
            );

            var detectedStrategy = DocumentPreviewStrategyGroup.Unknown;

            foreach (DocumentPreviewStrategyGroup strategy in Enum.GetValues(typeof(DocumentPreviewStrategyGroup)))
            {
                var extensions = strategyGroupsSection.GetSection(strategy.ToString())?.Get<string[]>();
                if (extensions != null && extensions.Contains(ext, StringComparer.OrdinalIgnoreCase))
                {
                    detectedStrategy = strategy;
                    break;
                }
            }

            var finalStrategy = detectedStrategy != DocumentPreviewStrategyGroup.Unknown
                ? detectedStrategy
                : defaultStrategy;

            if (finalStrategy == DocumentPreviewStrategyGroup.Unknown)
            {
                finalStrategy = defaultStrategy;
                Log.Info($"Extension '{ext}' not found in strategy groups. Falling back to default strategy: {defaultStrategy}.");
            }

            bool ApplyStrategy(DocumentPreviewStrategyGroup strategy)
            {
                switch (strategy)
                {
                    case DocumentPreviewStrategyGroup.ToPdf:
                        var converterName = config.GetValue<string>("DocumentPreview:ToPdfOptions:Converter");
                        if (string.IsNullOrWhiteSpace(converterName) || !converterName.Equals("LibreOffice", StringComparison.OrdinalIgnoreCase))
                        {
                            streamId = fsId;
                            docType = dmsInfo.ContentType;
                            return false;
                        }

                        var pdfConverter = new PdfConverter(config);
                        var pdfTmpFile = tmpId + ".pdf";
                        var outputFolder = GetServiceHelper.Value.LoginService.CommonSessionFolder;
                        var pdfPath = System.IO.Path.Combine(outputFolder, pdfTmpFile);
                        string errorMessage = string.Empty;
                        string convertedFile = null;

                        if (!File.Exists(pdfPath))
                        {
                            if (!pdfConverter.Convert(tmpFile, outputFolder, ref convertedFile, ref errorMessage))
                            {
                                Log.Error("LibreOffice conversion failed: " + errorMessage);
                                streamId = fsId;
                                docType = dmsInfo.ContentType;
                                supportDownloadOnly = true;
                                conversionFailed = true;
                                return false;
                            }

                            tmpFile = convertedFile;
                        }

                        streamId = pdfTmpFile;
                        docType = "pdf";
                        return true;

                    case DocumentPreviewStrategyGroup.ToXod:
                        var xodTmpFile = tmpId + ".xod";
                        var xodPath = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, xodTmpFile);

                        docType = "xod";
                        streamId = xodTmpFile;

                        if (!File.Exists(xodPath))
                        {
                            try
                            {
                                using (var dmsHelper = GetDmsHelper())
                                using (var showModalDoc = dmsHelper.GetDocument())
                                {
                                    showModalDoc?.ToXod(tmpFile, xodPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("XOD conversion failed: " + ex.Message, ex);
                                streamId = fsId;
                                docType = dmsInfo.ContentType;
                                supportDownloadOnly = true;
                                conversionFailed = true;
                                return false;
                            }
                        }

                        return true;

                    default:
                        streamId = fsId;
                        docType = dmsInfo.ContentType;
                        return true;
                }
            }

            bool conversionSucceeded = ApplyStrategy(finalStrategy);

            if (!conversionSucceeded && finalStrategy != defaultStrategy)
            {
                Log.Info($"Strategy {finalStrategy} failed. Retrying with default strategy {defaultStrategy}.");
                supportDownloadOnly = false;
                conversionFailed = false;
                ApplyStrategy(defaultStrategy);
            }

            return await Task.FromResult(new FileStreamInfo
            {
                StreamId = streamId,
                DocType = docType,
                PdftronServer = DmsConfigService.PdftronServer ?? string.Empty,
                SupportDownloadOnly = supportDownloadOnly,
                IsMediaFile = isMediaFile,
                MediaType = mediaType,
                IsContainsXFA = containsXFA,
                FileName = dmsInfo.FileName,
                ConversionFailed = conversionFailed
            });
        }

        public async Task<FileStreamInfo> PrepareFileStream(string tmpFile, DmsInfo dmsInfo,
            bool containsXFA, bool xfaChecked, string dosExt, string tmpId,
            string docType, string streamId, string fsId)
        {
            string[] NonXODConversionFileTypes = ConfigHelper().GetStringConfig("NonXODConversionFileTypes") != null ? ConfigHelper().GetStringConfig("NonXODConversionFileTypes").ToString().Split(';') : null;
            string[] MediaFileTypes = ConfigHelper().GetStringConfig("MediaFileTypes") != null ? ConfigHelper().GetStringConfig("MediaFileTypes").ToString().Split(';') : null;
            string[] SupportedXODConversionFileTypes = ConfigHelper().GetStringConfig("SupportedXODConversionFileTypes") != null ? ConfigHelper().GetStringConfig("SupportedXODConversionFileTypes").ToString().Split(';') : null;

            if (EqualsAny(new[] { dosExt }, SupportedXODConversionFileTypes, true, true, true) && !dmsInfo.DownloadOnly)
            {
                var xodTmpFile = tmpId + ".xod";
                var xodPath = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, xodTmpFile);

                docType = "xod";
                streamId = xodTmpFile;

                if (!File.Exists(xodPath))
                {
                    try
                    {
                        using (var dmsHelper = GetDmsHelper())
                        using (var showModalDoc = dmsHelper.GetDocument())
                        {
                            showModalDoc?.ToXod(tmpFile, xodPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        throw;
                    }
                }

            }
            else
            {
                streamId = fsId;
                docType = EqualsAny(new[] { dosExt }, NonXODConversionFileTypes, true, true, true) ? "pdf" : dmsInfo.ContentType;
            }

            var videoExtensions = GetConfiguration()?.GetSection("MediaTypes:Video").Get<string[]>();
            var audioExtensions = GetConfiguration()?.GetSection("MediaTypes:Audio").Get<string[]>();

            var isMediaFile = false;
            var mediaType = "";
            var fileExt = dosExt.StartsWith(".") ? dosExt : "." + dosExt;

            if (videoExtensions.Contains(fileExt))
            {
                mediaType = "Video";
                isMediaFile = true;
            }
            else if (audioExtensions.Contains(fileExt))
            {
                mediaType = "Audio";
                isMediaFile = true;
            }

            return await Task.FromResult(new FileStreamInfo
            {
                StreamId = streamId,
                DocType = docType,
                PdftronServer = DmsConfigService.PdftronServer ?? string.Empty,
                SupportDownloadOnly = dmsInfo.DownloadOnly || (!EqualsAny(new[] { dosExt }, NonXODConversionFileTypes.Union(MediaFileTypes).Union(SupportedXODConversionFileTypes).ToArray(), true, true, true)),
                IsMediaFile = isMediaFile,
                MediaType = mediaType,
                IsContainsXFA = containsXFA,
                FileName = dmsInfo.FileName
                
            });
        }

        public async Task<bool> UploadFileStream(DmsInfo dmsInfo, string data)
        {
            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
            WCF.DMS.Domain.DmsFolder dmsFolder;

            if (string.IsNullOrEmpty(dmsInfo.ReferencePath))
            {
                dmsFolder = DmsRepo.VolumeGetRootFolder(dmsVolume);
            }
            else
            {
                dmsFolder = DmsRepo.VolumeGetDmsFolder(dmsVolume, dmsInfo.ReferencePath);
            }
            var dataStr = dmsInfo.LocalFilePath;
            var base64StrIndex = dataStr.IndexOf(";base64,");
            var base64Str = base64StrIndex < 0 ? "" : dataStr.Substring(base64StrIndex + ";base64,".Length);

            using (Stream ms = new MemoryStream(Convert.FromBase64String(base64Str)))
            {
                try
                {
                    var rendition = DmsRepo.FolderCreateRenditionWithStream(dmsFolder, ms, dmsInfo.FileName, null, NextVersion.Current);
                    if (rendition == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                    return false;
                }
            }
        }

        public async Task<bool> TrashRestore(DmsInfo dmsInfo)
        {
            var file = GetRawFile(dmsInfo);
            try
            {

                var restored = DmsRepo.TrashRestore(file);

                if (restored)
                {
                    if (dmsInfo.ContentType == "File Folder")
                    {
                        var folderName = dmsInfo.FilePath.TrimEnd('\\').Substring(dmsInfo.FilePath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');
                        GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory((int)TrsProducts.TrsShell,
                             "AuditTrail.Folder.Restored", folderName, GetParentPathofFullFilePath(file.FullPath)));

                    }
                    else
                    {
                        var fileName = dmsInfo.FilePath.Substring(dmsInfo.FilePath.LastIndexOf(@"\")).Trim('\\');
                        GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory((int)TrsProducts.TrsShell,
                            "AuditTrail.File.Restored", fileName, GetParentPathofFullFilePath(file.FullPath)));
                    }
                }

                return await Task.FromResult(restored);
            }
            catch(Exception ex)
            {
                Log.Warn(ex);
                return await Task.FromResult(false);
            }
        }

        public async Task<bool> TrashErase(DmsInfo dmsInfo)
        {
            var file = GetRawFile(dmsInfo);
            try
            {
                var restored = DmsRepo.TrashErase(file);

                if (restored)
                {
                    if (dmsInfo.ContentType == "File Folder")
                    {
                        var folderName = dmsInfo.FilePath.TrimEnd('\\').Substring(dmsInfo.FilePath.TrimEnd('\\').LastIndexOf(@"\")).Trim('\\');
                        GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory((int)TrsProducts.TrsShell,
                            "AuditTrail.Folder.Erased", folderName));
                    }
                    else
                    {
                        var fileName = dmsInfo.FilePath.Substring(dmsInfo.FilePath.LastIndexOf(@"\")).Trim('\\');
                        GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory((int)TrsProducts.TrsShell,
                          "AuditTrail.File.Erased", fileName));
                    }
                }

                return await Task.FromResult(restored);
            }catch(Exception ex)
            {
                Log.Warn(ex);
                return await Task.FromResult(false);
            }
        }

        public DmsFile GetRawFile(DmsInfo dmsInfo)
        {
            if (dmsInfo == null)
                return null;

            DmsFile file = null;

            try
            {
                var volume = GetVolume(dmsInfo.Dms, dmsInfo.Volume, true).Result;

                file = new DmsFile
                {
                    InitialID = dmsInfo.InitialId,
                    FullPath = dmsInfo.FilePath,

                    Name = dmsInfo.FileName,
                    Volume = volume,
                    DmsRepositoryName = volume.DmsRepositoryName,
                    VersionLabel = dmsInfo.Version
                };
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                throw new Exception(string.Format("There was an error retrieving this folder/volume’s children.\n\nDetails: {0}", e.Message));
            }

            return file;
        }

        public string BuildXml(WCF.DMS.Domain.DmsFile xmlFile, out bool isXmlContent, string target = "", Func<XDocument, XDocument> callback = null)
        {
            string xsltPath = "";
            isXmlContent = false;

            var ext = "xml";
            if (string.IsNullOrEmpty(target))
            {
                target = Path.Combine(GetServiceHelper.Value.LoginService.SessionFolder, Guid.NewGuid().ToString());
                target = target + "." + ext;
            }

            DmsRepo.FileGetFileWithContentType(xmlFile, ext, target, null);

            var doc = XDocument.Load(target);
            if (callback != null)
                doc = callback?.Invoke(doc);

            IEnumerable<string> pis = doc.Nodes().Where(node =>
            {
                return node.NodeType == System.Xml.XmlNodeType.ProcessingInstruction;
            }).Select(n =>
            {
                var match = Regex.Match(((XProcessingInstruction)n).Data, "href=\"(?<url>.*?)\"");
                return match.Groups["url"].Value;
            });

            var transForm = string.Empty;
            if (pis.Count() > 0)
            {
                xsltPath = (pis.Where(x => !string.IsNullOrEmpty(x)))?.FirstOrDefault() ?? string.Empty;
                var isUrl = false;

                if (!xsltPath.StartsWith("http"))
                {
                    xsltPath = Path.Combine(Path.GetDirectoryName(target), xsltPath);
                }
                else
                    isUrl = true;

                try
                {
                    var outputXmlDoc = new XDocument();

                    // Render the transformation output into an in-memory document
                    using (System.Xml.XmlWriter writer = outputXmlDoc.CreateWriter())
                    {
                        var xmlReaderSettings = new System.Xml.XmlReaderSettings
                        {
                            DtdProcessing = System.Xml.DtdProcessing.Parse,
                            ConformanceLevel = System.Xml.ConformanceLevel.Auto,
                            XmlResolver = null
                        };
                        var transformObj = new System.Xml.Xsl.XslCompiledTransform();
                        // The stylesheet and its imports are read only from the document's own folder;
                        // remote addresses are refused and the document is shown as XML.
                        var resolver = new FolderXmlResolver(Path.GetDirectoryName(target));

                        // Embedded scripts and the document() function stay disabled for stylesheets
                        if (isUrl)
                        {
                            transformObj.Load(xsltPath, System.Xml.Xsl.XsltSettings.Default, resolver);
                        }
                        else
                        {
                            if (!resolver.Holds(xsltPath)) throw new System.Xml.XmlException("The stylesheet is outside the document's folder: " + xsltPath);
                            var xslXmlReader = System.Xml.XmlReader.Create(xsltPath, xmlReaderSettings);
                            transformObj.Load(xslXmlReader, System.Xml.Xsl.XsltSettings.Default, resolver);
                        }

                        transformObj.Transform(doc.CreateReader(), null, writer, resolver);
                    }
                    transForm = outputXmlDoc.ToString();

                    transForm = transForm.Replace("src=\"http://", "src=\"https://");
                    transForm = transForm.Replace("href=\"http://", "href=\"https://");

                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    isXmlContent = true;
                    if (doc.DocumentType != null)
                    {
                        doc.DocumentType.InternalSubset = null;
                    }
                    transForm = GetXMLWithDeclaration(doc);
                }
            }
            else
            {
                isXmlContent = true;
                if (doc.DocumentType != null)
                {
                    doc.DocumentType.InternalSubset = null;
                }
                transForm = GetXMLWithDeclaration(doc);
            }

            return transForm;
        }

        private string GetXMLWithDeclaration(XDocument doc)
        {
            bool declarationExits = !string.IsNullOrEmpty(doc.Declaration?.ToString());
            var settings = new System.Xml.XmlWriterSettings()
            {
                OmitXmlDeclaration = declarationExits,
                Indent = true,
                Encoding = Encoding.UTF8,

            };
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(memoryStream, settings))
                {
                    doc.WriteTo(writer);
                    writer.Flush();
                    memoryStream.Position = 0;

                    using (StreamReader reader = new StreamReader(memoryStream, Encoding.UTF8))
                    {
                        string transForm = reader.ReadToEnd();
                        return declarationExits ? doc.Declaration.ToString() + "\n" + transForm : transForm;
                    }
                }
            }
        }

        public async Task<IEnumerable<WCF.DMS.Domain.DmsFile>> GetAllFileVersions(WCF.DMS.Domain.DmsFile dmsFile, bool virtualDocOnly)
        {
            IEnumerable<WCF.DMS.Domain.DmsFile> versions = Enumerable.Empty<WCF.DMS.Domain.DmsFile>();

            try
            {
                versions = DmsRepo.FileGetAllFilesVersion(dmsFile);

                if (virtualDocOnly)
                    versions = versions.Where(x => x is DmsCompound);
            }
            catch (FaultException<DmsFault> f)
            {
                Log.Error(f);
                throw new DmsAccessDeniedException(DmsManager.GetDriverName(dmsFile.DmsRepositoryName), dmsFile.Volume.Name, dmsFile.FullPath);
            }

            return await Task.FromResult(versions);
        }

        public async Task<IEnumerable<CompoundDocumentListItemModel>> GetCompoundDocumentsForGrid(CompoundDocumentEntry compoundDocEntry, int level, bool allRenditons, string pdfContentType, CancellationToken cancelToken)
        {
            ConcurrentBag<CompoundDocumentListItemModel> list = new ConcurrentBag<CompoundDocumentListItemModel>();

            WCF.DMS.Domain.DmsFile dmsFile = compoundDocEntry.Tag;

            Func<WCF.DMS.Domain.DmsVersion, string, CompoundDocumentListItemModel> func = new Func<WCF.DMS.Domain.DmsVersion, string, CompoundDocumentListItemModel>((version, contentType) =>
            {
                var item = new CompoundDocumentListItemModel
                {
                    Name = version.Name,
                    Rendition = contentType,
                    Level = level + compoundDocEntry.LocalLevel,
                    PdfAvailable = version.ContentTypes.Any(x => x.Value.StartsWith(pdfContentType)),
                    IsPrimaryRendition = contentType == dmsFile.ContentType,
                    VersionLabel = version.VersionLabel,
                    ObjectId = !(string.IsNullOrEmpty(version.InitialID)) ? version.InitialID : version.ObjectID,
                    DmsFile = this.ToDmsFileModel(new DmsVolumeModel { Driver = "", Name = "" }, dmsFile),
                };

                return item;
            });

            if (cancelToken.IsCancellationRequested)
            {
                return Enumerable.Empty<CompoundDocumentListItemModel>();
            }

            if (dmsFile.HasContent)
            {
                foreach (var version in DmsRepo.FileGetAllVersions(dmsFile))
                {
                    if (version.HasContent && allRenditons)
                    {
                        foreach (var rendition in version.ContentTypes)
                        {
                            var itemRendition = func(version, rendition.Value);
                            list.Add(itemRendition);
                        }

                        continue;
                    }

                    var item = func(version, version.VersionLabel);
                    list.Add(item);

                }
            }

            foreach (var child in compoundDocEntry.Children)
            {
                var newItems = await GetCompoundDocumentsForGrid(child, level + 1, allRenditons, pdfContentType, cancelToken);

                foreach (var newItem in newItems)
                {
                    list.Add(newItem);
                }
            }

            return await Task.FromResult(list.Reverse());
        }

        public async Task<NeeSVDCModel> GetCompoundDocumentsForTreeNode(CompoundDocumentEntry parentCompound, NeeSVDCModel treeNode, int level)
        {

            var parent = new NeeSVDCModel();
            if (treeNode == null)
            {
                treeNode = new NeeSVDCModel();
                treeNode.Name = parentCompound.Tag.Name;
                treeNode.DmsFile = parentCompound.Tag;
                treeNode.Checked = true;
                treeNode.Level = level;
                treeNode.IsCompound = (parentCompound.Tag is WCF.DMS.Domain.DmsCompound);
                parent.children.Add(treeNode);
            }

            var childFolders = parentCompound.ChildrenFolders.ContainsKey(parentCompound.Tag) ? parentCompound.ChildrenFolders[parentCompound.Tag] : null;
            if (childFolders != null && childFolders.Count > 0)
            {
                foreach (var folder in childFolders)
                {
                    var n = new NeeSVDCModel();

                    n.Name = folder.Name;
                    n.DmsFile = parentCompound.Tag;
                    n.IsFolder = true;
                    n.IsCompound = (parentCompound.Tag is WCF.DMS.Domain.DmsCompound);
                    treeNode.children.Add(n);

                    GetFolderChildren(parentCompound, folder, n);
                }

            }

            foreach (CompoundDocumentEntry child in parentCompound.Children)
            {
                if (child.Parent == null)
                {
                    var subNode = new NeeSVDCModel();

                    subNode.Name = child.Tag.Name;
                    subNode.DmsFile = child.Tag;
                    subNode.Level = child.LocalLevel;
                    subNode.IsCompound = (child.Tag is WCF.DMS.Domain.DmsCompound);
                    treeNode.children.Add(subNode);
                    await GetCompoundDocumentsForTreeNode(child, subNode, level + 1);
                }    
            }

            return await Task.FromResult(parent);
        }


        public void GetFolderChildren(CompoundDocumentEntry parentCompound, DmsObject parentFolder, NeeSVDCModel treeNode)

        {
            var childFolders = parentCompound.ChildrenFolders.ContainsKey(parentFolder) ? parentCompound.ChildrenFolders[parentFolder] : null;

            if (childFolders != null && childFolders.Count > 0)
            {

                foreach (var folder in childFolders)
                {
                    var n = new NeeSVDCModel();

                    n.Name = folder.Name;
                    n.DmsFile = parentCompound.Tag;
                    n.IsFolder = true;
                    treeNode.children.Add(n);

                    GetFolderChildren(parentCompound, folder, n);
                }

            }
            this.GetFolderFiles(parentCompound, parentFolder, treeNode);

        }

        public void GetFolderFiles(CompoundDocumentEntry parentCompound, DmsObject parentFolder, NeeSVDCModel treeNode)
        {
            foreach (CompoundDocumentEntry child in parentCompound.Children)
            {
                var parentObj = child.Parent;

                if (parentObj != null)
                {
                    if (parentObj.NativeObjectID == parentFolder.NativeObjectID)
                    {
                        var subNode = new NeeSVDCModel();

                        subNode.Name = child.Tag.Name;
                        subNode.DmsFile = child.Tag;

                        treeNode.children.Add(subNode);
                    }
                }              
            }

        }

        public async Task<NeeSUploadCModel> GetAllCompoundDocuments(CompoundDocumentEntry compoundDocEntry, int level, bool allRenditons, string pdfContentType, CancellationToken cancelToken)
        {

            NeeSUploadCModel data = new NeeSUploadCModel();
            data.CompoundDocumentEntry = await this.GetCompoundDocumentsForGrid(compoundDocEntry, level, allRenditons, pdfContentType, cancelToken);
            data.NeeSVDCObject = await this.GetCompoundDocumentsForTreeNode(compoundDocEntry, null, level);

            return await Task.FromResult(data);
        }

        public async Task<IEnumerable<CompoundDocumentListItemModel>> GetCompoundDocuments(CompoundDocumentEntry compoundDocEntry, int level, bool allRenditons, string pdfContentType, CancellationToken cancelToken)
        {
            ConcurrentBag<CompoundDocumentListItemModel> list = new ConcurrentBag<CompoundDocumentListItemModel>();

            WCF.DMS.Domain.DmsFile dmsFile = compoundDocEntry.Tag;

            Func<WCF.DMS.Domain.DmsVersion, string, CompoundDocumentListItemModel> func = new Func<WCF.DMS.Domain.DmsVersion, string, CompoundDocumentListItemModel>((version, contentType) =>
            {
                var item = new CompoundDocumentListItemModel
                {
                    Name = version.Name,
                    Rendition = contentType,
                    Level = level + compoundDocEntry.LocalLevel,
                    PdfAvailable = version.ContentTypes.Any(x => x.Value.StartsWith(pdfContentType)),
                    IsPrimaryRendition = contentType == dmsFile.ContentType,
                    VersionLabel = version.VersionLabel,
                    ObjectId = !(string.IsNullOrEmpty(version.InitialID)) ? version.InitialID : version.ObjectID,
                };

                return item;
            });

            if (cancelToken.IsCancellationRequested)
            {
                return Enumerable.Empty<CompoundDocumentListItemModel>();
            }

            if (dmsFile.HasContent)
            {
                foreach (var version in DmsRepo.FileGetAllVersions(dmsFile))
                {
                    if (version.HasContent && allRenditons)
                    {
                        foreach (var rendition in version.ContentTypes)
                        {
                            var itemRendition = func(version, rendition.Value);
                            list.Add(itemRendition);
                        }

                        continue;
                    }

                    var item = func(version, version.VersionLabel);
                    list.Add(item);

                }
            }

            foreach (var child in compoundDocEntry.Children)
            {
                var newItems = await GetCompoundDocuments(child, level + 1, allRenditons, pdfContentType, cancelToken);

                foreach (var newItem in newItems)
                {
                    list.Add(newItem);
                }
            }

            return list.Reverse();
        }

        public Task<CompoundDocumentEntry> PopulateCompoundDocumentEntry(WCF.DMS.Domain.DmsFile dmsFile)
        {
            var entry = CreateCompoundDocumentEntry(dmsFile);
            entry.Populate();
            return Task.FromResult(entry);
        }

        public async Task<DmsContentModel> ToDmsContentModel(WCF.DMS.Domain.DmsContent dmsContent)
        {
            var volume = dmsContent.DmsFile.Volume;

            if (volume == null)
            {
                return await Task.FromResult((DmsContentModel)null);
            }

            var volumeModel = new DmsVolumeModel
            {
                Driver = DmsManager.GetDriverName(volume.DmsRepositoryName),
                Name = volume.Name
            };

            var dmsModel = ToDmsFileModel(volumeModel, dmsContent.DmsFile);

            return await Task.FromResult(new DmsContentModel
            {
                ContentType = dmsContent.ContentType,
                DmsFile = dmsModel
            });
        }

        public string GetCacheRepositoryPath()
        {
            return FileBaseCache.RepositoryPath;
        }

        public string GetWorkingCopyFileFromStreamId(string streamId)
        {
            string path = string.Empty;
            if (!string.IsNullOrEmpty(streamId))
                path = System.IO.Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, streamId);

            return path;
        }

        public async Task<bool> CheckFileValid(DmsContent srcContent, string fileName, string dosExtension)
        {
            return await Task.Run(() =>
            {
                return DmsValidation.IsValidContentType(srcContent, fileName, dosExtension);
            });
        }

        public async Task<FileStreamInfo> PrepareFileStreamFromCache(DmsInfo dmsInfo, string sessionId)
        {
            if (!(string.IsNullOrEmpty(dmsInfo.LocalFilePath)))
            {
                return await Task.FromResult(new FileStreamInfo
                {
                    StreamId = dmsInfo.LocalFilePath,
                    DocType = dmsInfo.ContentType,
                    PdftronServer = DmsConfigService.PdftronServer ?? string.Empty,
                    SupportDownloadOnly = false,
                    IsMediaFile = false
                });
            }
            var tempFile = new TempFile();
            string streamId = dmsInfo.StreamId;
            string docType = string.Empty;

            var fsId = Path.GetFileNameWithoutExtension(streamId);

            bool isXMLHavingXfa = false;
            bool xfaChecked = false;

            var ext = Path.GetExtension(dmsInfo.StreamId).TrimStart('.');

            var tmpFile = $"{fsId}.{ext}";

            var srcFilePath = Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, streamId);

            return await PrepareFileStreamRefactored(srcFilePath, dmsInfo, isXMLHavingXfa, xfaChecked, ext, fsId, docType, streamId, tmpFile);
        }

        private string CreateXptTmpFile(string dosExt, string tmpId, string sessionId = "")
        {
            string filename = tmpId + "." + dosExt;
            var tempFile = new TempFile();
            var folder = tempFile.GetTempFileName(sessionId);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, filename);
        }
        public DocumentPreviewStrategyResult GetDocumentPreviewStrategy(string extension)
        {
            var result = new DocumentPreviewStrategyResult
            {
                StrategyGroup = DocumentPreviewStrategyGroup.Unknown,
                PdfConverterType = PdfConverterType.Unknown,
                IsMediaFile = false,
                MediaType = MediaType.Unknown
            };

            if (string.IsNullOrWhiteSpace(extension))
                return result;

            extension = extension.Trim().TrimStart('.');

            var config = GetConfiguration();
            if (config == null)
                return result;

            var strategyGroupsSection = config.GetSection("DocumentPreview:StrategyGroups");
            if (strategyGroupsSection.Exists())
            {
                foreach (DocumentPreviewStrategyGroup group in Enum.GetValues(typeof(DocumentPreviewStrategyGroup)))
                {
                    var groupName = group.ToString();
                    var extensions = strategyGroupsSection.GetSection(groupName).Get<string[]>();

                    if (extensions != null && extensions.Length > 0 &&
                        extensions.Any(e => string.Equals(e?.Trim()?.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)))
                    {
                        result.StrategyGroup = group;
                        if (group == DocumentPreviewStrategyGroup.ToPdf)
                        {
                            var converterConfig = config.GetValue<string>("DocumentPreview:ToPdfOptions:Converter");
                            if (!string.IsNullOrWhiteSpace(converterConfig) &&
                                Enum.TryParse<PdfConverterType>(converterConfig, ignoreCase: true, out var converterType))
                            {
                                result.PdfConverterType = converterType;
                            }
                        }
                        break;
                    }
                }
            }

            var mediaTypesSection = config.GetSection("MediaTypes");
            if (mediaTypesSection.Exists())
            {
                foreach (MediaType type in Enum.GetValues(typeof(MediaType)))
                {
                    if (type == MediaType.Unknown) continue;

                    var extensionList = mediaTypesSection.GetSection(type.ToString()).Get<string[]>();
                    if (extensionList != null &&
                        extensionList.Any(e => string.Equals(e?.Trim()?.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)))
                    {
                        result.IsMediaFile = true;
                        result.MediaType = type;
                        break;
                    }
                }
            }

            return result;
        }

        public async Task<DmsInfo> PrepareMediaFileStream(DmsInfo dmsInfo)
        {
            // Determine if streamId is a mocked info
            var streamId = dmsInfo.StreamId;
            if (string.IsNullOrEmpty(streamId))
            {
                PathHelper helper = new PathHelper();
                var tmpId = Path.GetFileNameWithoutExtension(helper.GetStreamId(dmsInfo.InitialId, dmsInfo.Version));

                var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
                var dosExt = DmsRepo.VolumeContentType2DosExt(dmsVolume, dmsInfo.ContentType);
                var ext = !string.IsNullOrEmpty(dosExt) ? dosExt : dmsInfo.ContentType;
                var tmpFile = $"{tmpId}.{ext}";
                var srcFilePath = Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, tmpFile);

                // Get the DMS DmsFile by initial Id and preferred version
                var dmsFile = DmsRepo.VolumeGetDmsObjectFromLabel(dmsVolume, dmsInfo.InitialId, dmsInfo.Version) as DmsFile;
                var checksum = DmsRepo.FileGetChecksum(dmsFile, dmsFile.ContentType);
                DmsRepo.FileGetFileWithContentType(dmsFile, dmsInfo.ContentType, srcFilePath, checksum);

                dmsInfo.FileName = tmpFile;

                // Set streamId preferrably under the web_tmp folder
                dmsInfo.StreamId = tmpFile;
            }

            return dmsInfo;
        }

        public async Task<bool> UploadFileChunk(ChunkMetadataModel chunkData,
         IEnumerable<Microsoft.AspNetCore.Http.IFormFile> files)
        {
            bool result = true;

            DirectoryInfo tempFolder;
            try
            {
                // Get VELTATIA folder inside TEMP folder
                tempFolder = new DirectoryInfo(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine)).CreateSubdirectory("VELTATIA");
            }
            catch
            {
                // If we can't create in TEMP folder, use application directory
                string alternativeTempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                Directory.CreateDirectory(alternativeTempPath);
                tempFolder = new DirectoryInfo(alternativeTempPath);
            }

            // Create VELTATIA/<file_id> to store the chunk
            var uploadFolder = tempFolder.CreateSubdirectory(chunkData.FileUid);

            if (uploadFolder != null)
            {
                try
                {
                    // Combine the chunk path
                    var fullChunkPath = Path.Combine(uploadFolder.FullName, chunkData.ChunkIndex.ToString());
                    // Save the chunk file
                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            if (file != null)
                            {
                                using (var fileStream = new FileStream(fullChunkPath, FileMode.Create))
                                {
                                    await file.CopyToAsync(fileStream);
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                    return await Task.FromResult(false);
                }
            }

            return await Task.FromResult(result);
        }

        public async Task<bool> CombineFileChunks(CombineChunkModel combineModel)
        {
            bool result = true;

            var user = GetServiceHelper.Value.LoginService.User;
            // Define models
            var chunkData = combineModel.ChunkMetadata;
            var dmsInfo = combineModel.DmsInfo;

            DirectoryInfo tempFolder;
            try
            {
                // Get VELTATIA folder inside TEMP folder
                tempFolder = new DirectoryInfo(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine)).CreateSubdirectory("VELTATIA");
            }
            catch
            {
                // If we can't create in TEMP folder, use application directory
                string alternativeTempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                Directory.CreateDirectory(alternativeTempPath);
                tempFolder = new DirectoryInfo(alternativeTempPath);
            }

            // Locate the uploaded folder uid
            var rootFolder = tempFolder.Combine(chunkData.FileUid);
            if (!rootFolder.Exists)
            {
                return await Task.FromResult(false);
            }

            var fullFile = (FileInfo)rootFolder.Combine(chunkData.FileName, true);

            var progressCount = 0;
            for (var i = 0; i < chunkData.TotalChunks; i++)
            {
                try
                {
                    var file = (FileInfo)rootFolder.Combine(i.ToString(), true);

                    // Create an output stream (Copying all chunk parts into a single final file)
                    using (FileStream inputStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (FileStream outputStream = new FileStream(fullFile.FullName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            inputStream.CopyTo(outputStream);
                        }
                    }

                    // Delete the chunk after consolidation
                    if (file.Exists)
                    {
                        file.Delete();
                    }

                    progressCount++;
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                    if (rootFolder.Exists)
                    {
                        rootFolder.Delete(true);
                    }

                    result = false;
                    break;
                }
            }

            if (!result || progressCount != chunkData.TotalChunks)
            {
                if (rootFolder.Exists)
                {
                    DeleteDirectorySafely(rootFolder.FullName);
                }

                return await Task.FromResult(false);
            }

            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
            WCF.DMS.Domain.DmsFolder dmsFolder;
            if (string.IsNullOrEmpty(dmsInfo.ReferencePath))
            {
                dmsFolder = DmsRepo.VolumeGetRootFolder(dmsVolume);
            }
            else
            {
                dmsFolder = DmsRepo.VolumeGetDmsFolder(dmsVolume, dmsInfo.ReferencePath);
            }

            using (FileStream fileStream = new FileStream(fullFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    var uploadFileName = string.IsNullOrEmpty(chunkData.WebkitRelativePath) ? 
                        chunkData.FileName : chunkData.WebkitRelativePath;

                    var rendition = DmsRepo.FolderCreateRenditionWithStream(
                        dmsFolder, fileStream, uploadFileName, null, NextVersion.Current);

                    if (rendition == null)
                    {
                        result = false;
                    }

                    // Consolidation completed, time to remove chunk directory from tmp
                    new Thread(() =>
                    {
                        DeleteDirectorySafely(rootFolder.FullName);
                    }).Start();

                    GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(user.Name, user.ID, (int)TrsProducts.TrsShell,
                        "AuditTrail.File.Uploaded", uploadFileName.Replace("/", @"\"), combineModel.DmsInfo.ReferencePath??"",user.Name));

                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                    if (rootFolder.Exists)
                    {
                        DeleteDirectorySafely(rootFolder.FullName);
                    }

                    return await Task.FromResult(false);
                }
            }

            return await Task.FromResult(result);
        }

        public async Task<WCF.DMS.Domain.DmsFile> CombineFileChunksRendition(CombineChunkModel combineModel)
        {
            bool result = true;
            WCF.DMS.Domain.DmsFile copiedFile = null;
            var user = GetServiceHelper.Value.LoginService.User;
            // Define models
            var chunkData = combineModel.ChunkMetadata;
            var dmsInfo = combineModel.DmsInfo;

            DirectoryInfo tempFolder;
            try
            {
                // Get VELTATIA folder inside TEMP folder
                tempFolder = new DirectoryInfo(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine)).CreateSubdirectory("VELTATIA");
            }
            catch
            {
                // If we can't create in TEMP folder, use application directory
                string alternativeTempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempFiles");
                Directory.CreateDirectory(alternativeTempPath);
                tempFolder = new DirectoryInfo(alternativeTempPath);
            }

            // Locate the uploaded folder uid
            var rootFolder = tempFolder.Combine(chunkData.FileUid);
            if (!rootFolder.Exists)
            {
                return await Task.FromResult(copiedFile);
            }

            var fullFile = (FileInfo)rootFolder.Combine(chunkData.FileName, true);

            var progressCount = 0;
            for (var i = 0; i < chunkData.TotalChunks; i++)
            {
                try
                {
                    var file = (FileInfo)rootFolder.Combine(i.ToString(), true);

                    // Create an output stream (Copying all chunk parts into a single final file)
                    using (FileStream inputStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (FileStream outputStream = new FileStream(fullFile.FullName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            inputStream.CopyTo(outputStream);
                        }
                    }

                    // Delete the chunk after consolidation
                    if (file.Exists)
                    {
                        file.Delete();
                    }

                    progressCount++;
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                    if (rootFolder.Exists)
                    {
                        rootFolder.Delete(true);
                    }

                    result = false;
                    break;
                }
            }

            if (!result || progressCount != chunkData.TotalChunks)
            {
                if (rootFolder.Exists)
                {
                    DeleteDirectorySafely(rootFolder.FullName);
                }

                return await Task.FromResult(copiedFile);
            }

            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
            WCF.DMS.Domain.DmsFolder dmsFolder;

            if (string.IsNullOrEmpty(dmsInfo.ReferencePath))
            {
                dmsFolder = DmsRepo.VolumeGetRootFolder(dmsVolume);
            }
            else
            {
                if (DmsdriverNames.IsDocumentum(dmsInfo.Dms) || DmsdriverNames.IsFileSystem(dmsInfo.Dms))
                {
                    string driverName, volumeName, fullPath;
                    DmsRepo.SplitFullName(dmsInfo.ReferencePath, out driverName, out volumeName, out fullPath);
                    dmsInfo.ReferencePath = fullPath;
                }

                dmsFolder = DmsRepo.VolumeGetDmsFolder(dmsVolume, dmsInfo.ReferencePath);
            }

            using (FileStream fileStream = new FileStream(fullFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    var uploadFileName = string.IsNullOrEmpty(chunkData.WebkitRelativePath) ?
                        chunkData.FileName : chunkData.WebkitRelativePath;

                    var rendition = DmsRepo.FolderCreateRenditionWithStream(
                        dmsFolder, fileStream, uploadFileName, null, NextVersion.Current);

                    if (rendition != null)
                    {
                        copiedFile = DmsRepo.RenditionGetFile(rendition);
                    }

                    // Consolidation completed, time to remove chunk directory from tmp
                    new Thread(() =>
                    {
                        DeleteDirectorySafely(rootFolder.FullName);
                    }).Start();

                    GetServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(user.Name, user.ID, (int)TrsProducts.TrsTranslate,
                        "AuditTrail.File.Uploaded", uploadFileName.Replace("/", @"\"), combineModel.DmsInfo.ReferencePath ?? "", user.Name));

                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                    if (rootFolder.Exists)
                    {
                        DeleteDirectorySafely(rootFolder.FullName);
                    }

                    return await Task.FromResult(copiedFile);
                }
            }

            return await Task.FromResult(copiedFile);
        }

        public async Task<string> PrepareLogFile(string driver, string volumeName, string[] fileNames, string folderPath)
        {
            try
            {
                //define the privileges required
                var user = GetServiceHelper.Value.LoginService.User;
                var product = Products.GetProductByName("ISM");

                var userPrivileges = user.GetCombinedPrivileges("DEFAULT", "",
                        product.ID) as Privileges;

                if (userPrivileges == null)
                    return await Task.FromResult(string.Empty);

                var grantedCanDownload = userPrivileges.GetPrivilege(AdminPrivileges.CanDownloadLogs);

                if (!grantedCanDownload)
                    return await Task.FromResult(string.Empty);

                if (driver == "File System" && !volumeName.StartsWith("\\\\"))
                {
                    volumeName = "\\\\" + volumeName.TrimStart('\\');
                }

                var dmsVolume = await GetVolume(driver, volumeName, true);

                if (dmsVolume == null)
                    return await Task.FromResult(string.Empty);

                var dmsFolder = DmsRepo.VolumeGetDmsFolder(dmsVolume, folderPath);

                if (!string.IsNullOrEmpty(folderPath) && dmsFolder == null)
                    return await Task.FromResult(string.Empty);

                if (string.IsNullOrEmpty(folderPath))
                {
                    dmsFolder = new DmsFolder
                    {
                        Volume = dmsVolume,
                        InitialID = string.Empty,
                        DmsRepositoryName = dmsVolume.DmsRepositoryName,
                    };
                }

                var fileCollection = new Dictionary<string, string>();
                var invalidFileNameChars = Path.GetInvalidFileNameChars();
                foreach (var fileName in fileNames)
                {
                    //construct tempfilename as per old UI
                    if (driver == "File System")
                    {
                        fileCollection.Add(fileName, volumeName.TrimStart('\\') + "-" + string.Join("_", fileName.Split(invalidFileNameChars, StringSplitOptions.RemoveEmptyEntries)));
                    }
                    else
                    {
                        fileCollection.Add(fileName, fileName);
                    }
                }

                var downloadedFolder = DmsRepo.FolderDownloadFileCollection(dmsFolder, fileCollection);

                if (string.IsNullOrEmpty(downloadedFolder))
                    return await Task.FromResult(string.Empty);

                if (fileCollection.Count == 1)
                {
                    string tempFolder = System.IO.Path.GetTempPath();
                    string downloadedFile = fileCollection[fileNames[0]];

                    //Copy to physical temp folder
                    try
                    {
                        File.Copy(Path.Combine(downloadedFolder, downloadedFile), Path.Combine(tempFolder, downloadedFile));
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("PrepareLogFile throws an exception while copying downloaded log file " + downloadedFile + ": ", ex);
                    }

                    //Delete downloaded folder
                    Directory.Delete(downloadedFolder, true);

                    //Return path of log
                    if (File.Exists(tempFolder + downloadedFile))
                        return await Task.FromResult(tempFolder + downloadedFile);
                    else
                        return await Task.FromResult(string.Empty);
                }
                else if (fileCollection.Count > 1)
                {
                    try
                    {
                        string dir = System.IO.Path.GetTempPath();
                        string zipfilename = Guid.NewGuid().ToString() + ".zip";
                        string packageFile = dir + "\\" + zipfilename;
                        System.IO.Compression.ZipFile.CreateFromDirectory(downloadedFolder, packageFile);
                        Directory.Delete(downloadedFolder, true);

                        if (File.Exists(packageFile))
                            return await Task.FromResult(packageFile);
                        else
                            return await Task.FromResult(string.Empty);
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("PrepareLogFile throws an exception while compressing log files: ", ex);
                    }
                }

                return await Task.FromResult(string.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("PrepareLogFile threw an exception: ", ex);
                throw;
            }
        }

        private async Task<int> ExecuteCommandAsysnc(string fileName, params string[] arguments)
        {
            using (var process = new Process())
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                foreach (var argument in arguments)
                {
                    startInfo.ArgumentList.Add(argument);
                }
                process.StartInfo = startInfo;

                process.Start();

                var outputTask = process.StandardOutput.ReadToEndAsync();
                var errorTask = process.StandardError.ReadToEndAsync();

                await process.WaitForExitAsync();

                var output = await outputTask;
                var error = await errorTask;
                var exitCode = process.ExitCode;

                // Detailed logging for qpdf operations
                if (fileName.ToLowerInvariant().Contains("qpdf"))
                {
                    // Only log actual output, not empty strings
                    if (!string.IsNullOrEmpty(output))
                    {
                        Log.Debug($"qpdf output: {output}");
                    }

                    if (!string.IsNullOrEmpty(error))
                    {
                        if (exitCode == 3)
                        {
                            // qpdf exit code 3 = successful operation with warnings (normal for QDF files)
                            Log.Warn($"qpdf warnings (exit code 3): {error}");
                        }
                        else
                        {
                            Log.Error($"qpdf error (exit code {exitCode}): {error}");
                        }
                    }

                    if (exitCode != 0)
                    {
                        var exitCodeMeaning = GetQpdfExitCodeMessage(exitCode);
                        Log.Error($"qpdf failed with exit code {exitCode}: {exitCodeMeaning}");
                    }
                }
                else
                {
                    // For other commands, log all output
                    if (!string.IsNullOrEmpty(output))
                    {
                        Log.Debug($"PDFFormsFlattener output: {output}");
                    }
                    if (!string.IsNullOrEmpty(error))
                    {
                        Log.Warn($"PDFFormsFlattener error: {error}");
                    }
                    if (exitCode != 0)
                    {
                        Log.Error($"PDFFormsFlattener failed with exit code: {exitCode}");
                    }
                }

                return exitCode;
            }
        }

        private void DeleteDirectorySafely(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
                return;

            var maxRetries = 5;
            var delay = 100; // ms

            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    // Remove read-only attributes
                    RemoveReadOnlyAttributes(directoryPath);

                    // Force garbage collection to release any file handles
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    Directory.Delete(directoryPath, true);
                    Log.Debug($"Successfully deleted directory: {directoryPath}");
                    break;
                }
                catch (DirectoryNotFoundException)
                {
                    // Directory already deleted, consider it success
                    break;
                }
                catch (IOException ioEx) when (ioEx.Message.Contains("not empty") || ioEx.Message.Contains("being used"))
                {
                    if (i == maxRetries - 1)
                    {
                        Log.Warn($"Failed to delete directory after {maxRetries} attempts: {directoryPath}. Error: {ioEx.Message}");
                        break;
                    }

                    Log.Debug($"Directory deletion attempt {i + 1} failed, retrying in {delay}ms: {ioEx.Message}");
                    Thread.Sleep(delay);
                    delay *= 2; // Exponential backoff
                }
                catch (UnauthorizedAccessException unauthorizedEx)
                {
                    Log.Warn($"Access denied while deleting directory: {directoryPath}. Error: {unauthorizedEx.Message}");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Error($"Unexpected error while deleting directory: {directoryPath}", ex);
                    break;
                }
            }
        }

        private void RemoveReadOnlyAttributes(string directoryPath)
        {
            try
            {
                if (!Directory.Exists(directoryPath))
                    return;

                var directoryInfo = new System.IO.DirectoryInfo(directoryPath);
                if ((directoryInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    directoryInfo.Attributes &= ~FileAttributes.ReadOnly;
                }

                // Remove read-only from all files
                var files = Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    try
                    {
                        var fileInfo = new System.IO.FileInfo(file);
                        if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log but continue with other files
                        Log.Debug($"Failed to remove read-only attribute from file: {file}. Error: {ex.Message}");
                    }
                }

                // Remove read-only from all directories
                var directories = Directory.GetDirectories(directoryPath, "*", SearchOption.AllDirectories);
                foreach (var dir in directories)
                {
                    try
                    {
                        var dirInfo = new System.IO.DirectoryInfo(dir);
                        if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            dirInfo.Attributes &= ~FileAttributes.ReadOnly;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log but continue with other directories
                        Log.Debug($"Failed to remove read-only attribute from directory: {dir}. Error: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"Failed to remove read-only attributes from: {directoryPath}. Error: {ex.Message}");
            }
        }

        private string GetQpdfExitCodeMessage(int exitCode)
        {
            return exitCode switch
            {
                0 => "Success",
                2 => "Error - qpdf encountered a problem that prevented it from completing the operation",
                3 => "Warning - qpdf encountered issues but was able to complete the operation (often indicates recoverable PDF problems)",
                _ => $"Unknown qpdf exit code: {exitCode}"
            };
        }

        private string GetPDFFormFlattenerExitCodeMessage(int exitCode)
        {
            return exitCode switch
            {
                1001 => "Syntax error.",
                1002 => "The input PDF document was not found.",
                1003 => "The system could not create output PDF document.",
                1004 => "The operation was not performed because the input file is not a PDF file.",
                1005 => "The operation was not performed because the input file is not a PDF form file.",
                1006 => "The operation was not performed because the input file is not a PDF form file.",
                1007 => "The operation was not performed because the input file is not a PDF form file.",
                1008 => "The operation was not performed because the input file is not a PDF form file.",
                1009 => "The operation was not performed because the input file is not a PDF form file.",
                1010 => "The operation was not performed because the input file is not a PDF form file.",
                1011 => "The operation was not performed because the input file is not a PDF form file.",
                1012 => "The operation was not performed because the input file is not a PDF form file.",
                1013 => "The operation was not performed because the input file is not a PDF form file.",
                _ => "Unknown error."
            };
        }

        private bool IsContainsPdf(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            return value.Contains("pdf", StringComparison.InvariantCultureIgnoreCase);
        }

        public IList<string> GetAllImagesInXMl(XDocument xmlDoc)
        {
            XNamespace ns = "urn:hl7-org:v3";

            var mediaLocations = xmlDoc.Descendants(ns + "value")
            .Where(v => ((string)v.Attribute("mediaType"))?.StartsWith("image/") == true)
            .Select(v => v.Element(ns + "reference")?.Attribute("value")?.Value)
            .Where(val => !string.IsNullOrEmpty(val))
            .ToList();

            return mediaLocations;
        }
        public XDocument UpdateImagesInXML(ref XDocument xmlDoc, IDictionary<string, string> files)
        {
            var mediaLocations = new Dictionary<string, string>();
            XNamespace ns = "urn:hl7-org:v3";

            foreach (var file in files)
            {
                string dataUrl = GetDataURL(file.Value);
                mediaLocations[file.Key] = dataUrl; //storing Data Urls by their original names
            }

            //Update <value> for <text mediaType="image/...">
            foreach (var v in xmlDoc.Descendants(ns + "value")
            .Where(v => ((string)v.Attribute("mediaType"))?.StartsWith("image/") == true))
            {
                var refElem = v.Element(ns + "reference");
                var oldVal = refElem?.Attribute("value")?.Value;

                if (oldVal != null && mediaLocations.Any(file => file.Key.Equals(oldVal, StringComparison.OrdinalIgnoreCase)))
                {
                    refElem.SetAttributeValue("value", mediaLocations.FirstOrDefault(x => x.Key.Equals(oldVal, StringComparison.OrdinalIgnoreCase)).Value);
                }
            }
            return xmlDoc;
        }

        private string GetDataURL(string imgFile) => "data:image/" + Path.GetExtension(imgFile).Replace(".", "") + ";base64," + Convert.ToBase64String(File.ReadAllBytes(imgFile));
        private async Task<bool> IsQpdfAvailableAsync()
        {
            try
            {
                var exitCode = await ExecuteCommandAsysnc("qpdf", "--version");
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                Log.Debug($"qpdf availability check failed: {ex.Message}");
                return false;
            }
        }

        private async Task<bool> IsPDFFormsFlattenerAvailableAsync()
        {
            try
            {
                // Running the tool without arguments fails fast but confirms that it can be started
                await ExecuteCommandAsysnc("PDFFormsFlattener.exe");
                // If we get here without exception, the command exists (even if it returns an error code)
                return true;
            }
            catch (Exception ex)
            {
                Log.Debug($"PDFFormsFlattener availability check failed: {ex.Message}");
                return false;
            }
        }

        private async Task<string> SanitizeXfaRichTextMarginsAsync(string inputPdfPath)
        {
            try
            {
                // Check if qpdf is available before attempting to use it
                if (!await IsQpdfAvailableAsync())
                {
                    Log.Warn("qpdf command is not available on this system. XFA rich-text margin sanitization will be skipped. Please install qpdf to enable this feature: https://qpdf.sourceforge.io/");
                    return inputPdfPath; // Continue with original file
                }

                Log.Info($"Sanitizing XFA rich-text margins in PDF: {Path.GetFileName(inputPdfPath)}");

                var baseName = Path.GetFileNameWithoutExtension(inputPdfPath);
                var directory = Path.GetDirectoryName(inputPdfPath);
                var qdfPath = Path.Combine(directory, $"{baseName}_expanded.qdf.pdf");

                // Step 1: Expand PDF to QDF format for text editing
                var expandCommand = $@"qpdf --qdf --object-streams=disable ""{inputPdfPath}"" ""{qdfPath}""";
                Log.Debug($"Expanding PDF to QDF: {expandCommand}");

                var expandResult = await ExecuteCommandAsysnc("qpdf", "--qdf", "--object-streams=disable", inputPdfPath, qdfPath);
                if (expandResult != 0)
                {
                    Log.Warn($"Failed to expand PDF to QDF (exit code: {expandResult}). Using original file.");
                    return inputPdfPath;
                }

                // Step 2: Read and modify QDF content
                var qdfContent = File.ReadAllText(qdfPath, Encoding.Latin1);

                // Track whether we made any changes
                bool wasModified = false;
                int modificationCount = 0;

                // Regex to find and replace margin properties in style attributes
                var styleRegex = new System.Text.RegularExpressions.Regex(@"style\s*=\s*""([^""]*?)""", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                qdfContent = styleRegex.Replace(qdfContent, (match) =>
                {
                    var styleContent = match.Groups[1].Value;
                    var originalStyle = styleContent;

                    // Replace margin-top and margin-bottom with padding equivalents
                    styleContent = System.Text.RegularExpressions.Regex.Replace(
                        styleContent,
                        @"margin-top\s*:\s*([^;]+)",
                        "padding-top:$1",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    styleContent = System.Text.RegularExpressions.Regex.Replace(
                        styleContent,
                        @"margin-bottom\s*:\s*([^;]+)",
                        "padding-bottom:$1",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    if (styleContent != originalStyle)
                    {
                        wasModified = true;
                        modificationCount++;
                        Log.Debug($"Modified style #{modificationCount}: '{originalStyle}' -> '{styleContent}'");
                    }

                    return "style=\"" + styleContent + "\"";
                });

                if (wasModified)
                {
                    Log.Info($"Applied {modificationCount} margin-to-padding conversions in XFA rich-text styles.");

                    // Step 3: Write modified QDF back to file
                    File.WriteAllText(qdfPath, qdfContent, Encoding.Latin1);

                    // Step 4: Validate modified QDF
                    var checkCommand = $@"qpdf --check ""{qdfPath}""";
                    Log.Debug($"Validating modified QDF: {checkCommand}");

                    var checkResult = await ExecuteCommandAsysnc("qpdf", "--check", qdfPath);

                    // Treat qpdf exit codes: 0 = success, 3 = success with warnings (normal for QDF), others = errors
                    if (checkResult == 0 || checkResult == 3)
                    {
                        if (checkResult == 3)
                        {
                            Log.Info("Modified QDF has recoverable warnings (exit code 3) but is valid for processing - this is normal for QDF files after text modifications.");
                        }
                        else
                        {
                            Log.Debug("Modified QDF passed validation without warnings.");
                        }

                        // Step 5: Convert QDF back to PDF
                        var sanitizedPath = Path.Combine(directory, $"{baseName}_sanitized.pdf");

                        // First, convert QDF back to PDF (without linearization options initially)
                        var repackageCommand = $@"qpdf ""{qdfPath}"" ""{sanitizedPath}""";
                        Log.Debug($"Repackaging QDF to PDF: {repackageCommand}");

                        var repackageResult = await ExecuteCommandAsysnc("qpdf", qdfPath, sanitizedPath);

                        // Accept exit code 3 as success - it's normal for QDF content
                        if (repackageResult == 0 || repackageResult == 3)
                        {
                            // Optional: Try to linearize the final PDF (non-critical step)
                            try
                            {
                                var linearizedPath = Path.Combine(directory, $"{baseName}_sanitized_linear.pdf");
                                var linearizeResult = await ExecuteCommandAsysnc("qpdf", "--linearize", sanitizedPath, linearizedPath);

                                if (linearizeResult == 0)
                                {
                                    // Success! Use the linearized version
                                    File.Delete(sanitizedPath);
                                    File.Move(linearizedPath, sanitizedPath);
                                    Log.Debug("Successfully linearized sanitized PDF");
                                }
                                else
                                {
                                    // Linearization failed, but we still have a valid PDF
                                    Log.Debug("Linearization failed, keeping non-linearized version");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Debug($"Linearization step failed: {ex.Message}");
                                // Continue with non-linearized version since it's still valid
                            }

                            // Clean up QDF temp file
                            try { File.Delete(qdfPath); } catch { }

                            if (repackageResult == 3)
                            {
                                Log.Info($"Created sanitized PDF with warnings: {Path.GetFileName(sanitizedPath)} (qpdf exit code 3 is normal for modified QDF content)");
                            }
                            else
                            {
                                Log.Info($"Created sanitized PDF: {Path.GetFileName(sanitizedPath)}");
                            }
                            return sanitizedPath;
                        }
                        else
                        {
                            Log.Warn($"Failed to repackage QDF to PDF with serious errors (exit code: {repackageResult}). Using original file.");
                            try { File.Delete(qdfPath); } catch { }
                            return inputPdfPath;
                        }
                    }
                    else
                    {
                        Log.Warn($"Modified QDF failed validation with serious errors (exit code: {checkResult}). Using original file.");
                        try { File.Delete(qdfPath); } catch { }
                        return inputPdfPath;
                    }
                }
                else
                {
                    Log.Debug("No XFA margin sanitization needed - no margin-top/bottom found in styles");
                    try { File.Delete(qdfPath); } catch { }
                    return inputPdfPath;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to sanitize XFA margins: {ex.Message}", ex);
                // Return original file on any error
                return inputPdfPath;
            }
        }

        /// <summary>
        /// Downloads the requested rendition of a file into the common session folder.
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <returns>The name of the downloaded file.</returns>
        public async Task<string> DownloadTableStream(DmsInfo dmsInfo)
        {
            new Util().RemoveExpriedFile(GetServiceHelper.Value.LoginService.CommonSessionFolder);

            PathHelper helper = new PathHelper();
            var str = Path.GetFileNameWithoutExtension(helper.GetStreamId(dmsInfo.InitialId, dmsInfo.Version));
            var dmsVolume = await GetVolume(dmsInfo.Dms, dmsInfo.Volume, true);
            var dmsFile = DmsRepo.VolumeGetDmsObjectFromLabel(dmsVolume, dmsInfo.InitialId, dmsInfo.Version) as DmsFile;
            if (dmsFile != null && dmsFile.ContentTypes != null && dmsFile.ContentTypes.Contains(dmsInfo.ContentType))
            {
                dmsFile.ContentType = dmsInfo.ContentType;
            }
           
            var dosExt = DmsRepo.VolumeContentType2DosExt(dmsVolume, dmsInfo.ContentType);

            var tmpFile = $"{str}.{dosExt}";
            var srcFilePath = Path.Combine(GetServiceHelper.Value.LoginService.CommonSessionFolder, tmpFile);
            var checksum = string.Empty;

            DmsRepo.FileGetFileWithContentType(dmsFile, dmsInfo.ContentType, srcFilePath, checksum);

            return tmpFile;
        }
    }
}
