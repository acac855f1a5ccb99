/*
 * Resolves an eCTD leaf to a file and rendition in a DMS volume, prepares local working folders
 * for XML leaf types, and writes a ".lmi" sidecar that describes where a fetched document came
 * from. GetDocument picks a volume, either from the submission's compiled output or from the
 * leaf's DMS file object, and logs into it. It then finds the DmsFile by version label and
 * rendition, stores it in DmsFile and adjusts the target path's extension. GetXmlDocument uses
 * GetDocument through the folder-copy helpers: it copies sibling documents into a per-type session
 * folder, then template files or web-downloaded files. Messages collects user-facing errors across
 * calls, and the service helper and default version label are cached after first use.
 */
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using XmlDocument = System.Xml.XmlDocument;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;
using Unity;

namespace VELTATIA.TRS.eCTD.Framework.Logic
{
    /// <summary>
    /// Dependencies arrive through Unity property injection, so GetServiceHelper and GetConfig must
    /// be set before any member that uses ServiceHelper or DefaultVersionLabel runs.
    /// </summary>
    public class DocViewDocument : IDocViewDocument
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string VersionLabelConfig = "VersionLabel";
        private const string DefaultVersionLabelConfig = "DefaultVersionLabel";
        private IServiceHelper _serviceHelper;
        private string _defaultVersionLabel = null;
        /// <summary>
        /// Gets user-facing error text from GetDocument and GetDocumentToLocalFolder; nothing in
        /// this class clears it, so entries pile up across calls.
        /// </summary>
        public IList<string> Messages { get; set; } = new List<string>();

        /// <summary>
        /// Assigned only when GetDocument succeeds, so after a failed call it still holds the file
        /// from the last successful one.
        /// </summary>
        public DmsFile DmsFile { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Builds the helper on first access and caches it; while GetServiceHelper is unset it
        /// returns null and tries again on the next access.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                    _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Configuration.Interface.IConfig> GetConfig { get; set; }
        /// <summary>
        /// Read once through GetConfig using both label constants and then cached; a null
        /// StringValue leaves the cache empty, so the next access reads the config again.
        /// </summary>
        public string DefaultVersionLabel
        {
            get
            {
                if (_defaultVersionLabel == null)
                {
                    ILoginService loginService = ServiceHelper.LoginService;
                    VELTATIA.TRS.Common.Configuration.Interface.IConfig config = GetConfig.Value.GetConfig(DefaultVersionLabelConfig, VersionLabelConfig);
                    _defaultVersionLabel = config.StringValue;
                }
                return _defaultVersionLabel;
            }
        }

        public DocViewDocument()
        {
        }

        //
        // Use this procedure to preprocess the target file
        // The sTarget should be with content type extension.
        // the leaf is feed to let preprocess know something about the leaf context
        //
        public virtual void ProcessForXmlLeaves(ILeafObject leaf, string sessionFolder, ref string sTarget)
        {
        }

        /// <summary>
        /// The session subfolder is named after xType, e.g. sessionFolder "C:\s" with ViewXL gives
        /// "C:\s\ViewXL", and targetLocation becomes a fresh GUID path inside it. Returns false
        /// only when copying sibling documents fails; the web-download result is not checked.
        /// </summary>
        protected virtual bool GetXmlDocument(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf, VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType xType, string sessionFolder, ref string targetLocation)
        {
            string typeString = Enum.GetName(typeof(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType), xType);
            IFolderObject parent = leaf.ParentFolder;

            string tempFolder = Path.Combine(sessionFolder, typeString);
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            // Only a path is produced here; no file is created at targetLocation.
            targetLocation = Path.Combine(tempFolder, Guid.NewGuid().ToString());

            if (!CopyFilesToLocalFolder(leaf, tempFolder, VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.DefineXml)) return false;

            // Web download is tried only when no Templates folder exists for the type beside the
            // assembly.
            if (!CopyUtilFilesToLocalFolder(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.DefineXml, tempFolder))
            {
                DownloadFilesFromWebClient(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.DefineXml, tempFolder);
            }
            return true;
        }
        /// <summary>
        /// Looks for "Templates\&lt;type name&gt;" beside the assembly of the runtime type, so a
        /// subclass in another assembly reads its own templates; returns false if that folder is
        /// absent.
        /// </summary>
        protected virtual bool CopyUtilFilesToLocalFolder(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType enumType, string targetFolder)
        {
            string typeString = Enum.GetName(typeof(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType), enumType);

            string strAssemblyLocation = Path.GetDirectoryName(this.GetType().Assembly.Location);
            string tempFolder = Path.Combine(strAssemblyLocation, "Templates", typeString);

            if (Directory.Exists(tempFolder))
            {
                CopyFolder(tempFolder, targetFolder);
                return true;
            }

            return false;
        }
        /// <summary>
        /// For a define-type leaf that has a file object, resolves the leaf's own document first
        /// and reads the files its XML references; a null list (lookup or load failure, or no
        /// references) means siblings are not filtered by name.
        /// </summary>
        protected virtual bool CopyFilesToLocalFolder(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf, string tempFolder, VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType type)
        {
            ArrayList fileList = null;
            if (leaf.FileObject != null && type == VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.DefineXml)
            {
                string sTarget = Path.Combine(tempFolder, leaf.FileObject.Name);
                // GetDocument may append the rendition's extension to sTarget, so the XML is read
                // from the adjusted path.
                VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult res = GetDocument(leaf, ref sTarget);
                if (res == VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult.Successed)
                {
                    fileList = GetFilesRelatedToDefineXML(sTarget);
                }
            }

            return CopyFilesToLocalFolder(leaf, tempFolder, type, fileList);
        }
        /// <summary>
        /// Expects the folder listing to hold "file" elements, at any depth, with "url" and "name"
        /// attributes; returns false when there are none, otherwise saves each file under its name
        /// using the process's default credentials.
        /// </summary>
        protected virtual bool DownloadFilesFromWebClient(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType xmlType, string tempFolder)
        {
            string typeString = Enum.GetName(typeof(VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType), xmlType);
            string xmlString = GetFolderInfoXml(typeString);

            XmlDocument folderXml = new XmlDocument();
            folderXml.LoadXml(xmlString);

            XmlNodeList nodes = folderXml.DocumentElement.SelectNodes("//file");
            if (nodes.Count <= 0)
            {
                return false;
            }

            using (WebClient webclient = new WebClient())
            {
                webclient.Credentials = CredentialCache.DefaultCredentials;

                foreach (XmlNode node in nodes)
                {
                    string sourceLocation = node.Attributes["url"].Value;
                    string fileName = node.Attributes["name"].Value;

                    webclient.DownloadFile(sourceLocation, Path.Combine(tempFolder, fileName));
                }
            }
            return true;
        }
        /// <summary>
        /// A sibling is copied only if it has a named file object, appears in fileList (when that
        /// list is non-empty), is not the leaf itself, and sits in the same HRef directory,
        /// compared ignoring case. Stops and returns false at the first failed copy.
        /// </summary>
        protected virtual bool CopyFilesToLocalFolder(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf, string tempFolder, VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType type, ArrayList fileList)
        {
            IFolderObject parentLeaf = leaf.ParentFolder;

            foreach (ILeafObject childLeaf in parentLeaf.Leaves)
            {
                IDmsDocument document = childLeaf.FileObject;

                if (document == null || StringHelper.IsNullOrEmpty(document.Name, true))
                {
                    continue;
                }
                // Both sides are lowercased, so a reference "ae.xpt" matches a document named
                // "AE.xpt"; a reference that carries a path does not match a bare name.
                if (fileList != null && fileList.Count > 0 && fileList.Contains(document.Name.ToLower()) == false)
                {
                    continue;
                }
                if (leaf.ID == childLeaf.ID)
                {
                    continue;
                }
                if (!String.Equals(Path.GetDirectoryName(leaf.HRef), Path.GetDirectoryName(childLeaf.HRef), StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                switch (type)
                {
                    // ViewXL copies only Archive leaves; XmlDocType values without a case here
                    // copy nothing.
                    case VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.ViewXL:
                        if (childLeaf.LeafType == LeafType.Archive)
                        {
                            if (!GetDocumentToLocalFolder(childLeaf, tempFolder))
                            {
                                return false;
                            }
                        }
                        break;
                    case VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.Unknown:
                    case VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.ConfigXml:
                    case VELTATIA.TRS.eCTD.Core.Interface.Enums.XmlDocType.DefineXml:
                        if (!GetDocumentToLocalFolder(childLeaf, tempFolder))
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Failed adds a message and returns false, Cancelled returns false silently; NoRendition,
        /// Successed and a leaf without a file object all count as success.
        /// </summary>
        protected virtual bool GetDocumentToLocalFolder(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf, string tempFolder)
        {
            string sTarget = string.Empty;
            string fileName = string.Empty;

            if (leaf.FileObject != null)
            {
                sTarget = Path.Combine(tempFolder, leaf.FileObject.Name);
                GetDocumentResult res = GetDocument(leaf, ref sTarget);

                if (res == GetDocumentResult.Failed)
                {
                    Messages.Add("Error getting related documents.");
                    return false;
                }
                if (res == GetDocumentResult.Cancelled)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Copies recursively, overwriting existing files, and creates each destination folder as
        /// needed.
        /// </summary>
        protected virtual void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            string[] path = Directory.GetFiles(sourceFolder);
            foreach (string filePath in path)
            {
                string sourceName = new PathHelper().GetFileName(filePath);

                string destPath = Path.Combine(destFolder, sourceName);
                File.Copy(filePath, destPath, true);
            }

            string[] pathfolder = Directory.GetDirectories(sourceFolder);
            foreach (string folderpath in pathfolder)
            {
                string sourceName = Path.GetFileName(folderpath);

                string destPath = Path.Combine(destFolder, sourceName);
                CopyFolder(folderpath, destPath);
            }
        }
        /// <summary>
        /// Runs in two timed blocks, each with its own repository. The first finds and logs into
        /// the volume; the second resolves the DmsFile and rendition, sets the extension on sTarget
        /// and stores the file in DmsFile. Returns Failed when no compiled path, volume, login or
        /// file is found, and NoRendition when no suitable version has the leaf's content type.
        /// </summary>
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult GetDocument(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf, ref string sTarget)
        {
            bool isCompiled = false;
            string compiledPath = null;

            IProperty property = leaf?.Property;
            string regDocCodeProperty = property?.GetValue(IndexR022XmlDocument.RegDocCodeProperty, string.Empty)?.ToString();
            bool hasRegDocCodeProperty = !string.IsNullOrEmpty(regDocCodeProperty);

            // Compiled leaves are resolved from the submission's compiled output unless the leaf
            // carries a non-empty RegDocCode property, in which case the DMS file object is used.
            if (leaf.IsCompiled && !hasRegDocCodeProperty)
            {
                isCompiled = true;
                compiledPath = GetCompiledPath(leaf);

                if (StringHelper.IsNullOrEmpty(compiledPath, true))
                {
                    return VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult.Failed;
                }
            }

            string volumeName = string.Empty;
            DmsVolume volume = null;
            using (LogTimerFactory.DMSTimer(Log, "GetDocument"))
            {
                using (var dmsMetaRepos = ServiceHelper.GetDmsMetaRepository())
                {
                    if (isCompiled)
                    {
                        try
                        {
                            // A lookup failure here is only logged; the null volume then gives
                            // Failed below.
                            volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(leaf.Submission.Destination);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The endpoint comes from the file object's DMS; a failure adds an
                            // "Unable to connect" message naming the volume.
                            volume = dmsMetaRepos.GetVolume(ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms), leaf.FileObject.Volume);
                        }
                        catch (Exception ex)
                        {
                            Messages.Add("Unable to connect to " + leaf.FileObject.Volume);
                            Log.Error("Open file error", ex);
                        }
                    }
                    if (volume == null)
                    {
                        return GetDocumentResult.Failed;
                    }
                    volumeName = volume.Name;

                    string dmsObjId = null;
                    if (ServiceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName).Equals("File System"))
                    {
                        if (isCompiled)
                        {
                            dmsObjId = compiledPath;
                            int index = dmsObjId.IndexOf("#");
                            if (index > 0)
                            {
                                dmsObjId = dmsObjId.Substring(0, index);
                            }
                        }
                        else
                            dmsObjId = leaf.FileObject.Volume + leaf.FileObject.InitialID;
                    }

                    // A negative login result counts as failure.
                    bool loginSuccess = dmsMetaRepos.VolumeTryLogin(dmsMetaRepos.LoggedOnUser, volume, null) >= 0;
                    if (!loginSuccess) return VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult.Failed;
                }
            }

            using (LogTimerFactory.DMSTimer(Log, "GetDocument"))
            {
                using (var dmsMetaRepos = ServiceHelper.GetDmsMetaRepository())
                {
                    DmsFile dmsFile = null;
                    string contentType = string.Empty;
                    string ext = string.Empty;

                    if (isCompiled)
                    {
                        // The content type is the first one the volume maps to the compiled file's
                        // extension.
                        ext = System.IO.Path.GetExtension(compiledPath).TrimStart('.');
                        contentType = dmsMetaRepos.VolumeDosExt2ContentType(volume, ext)[0];
                        // Both paths are normalised to backslashes and lowercased only to locate
                        // the volume prefix, e.g. volume "D:\Vol" in "D:\Vol\0001\m1\a.pdf" is
                        // found at index 0, so Substring(0 + 6) leaves "\0001\m1\a.pdf" relative
                        // to the volume.
                        String sComVolumeName = volumeName.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).ToLower();
                        String sTempComVolumeName = compiledPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).ToLower();
                        int index = sTempComVolumeName.IndexOf(sComVolumeName);
                        compiledPath = compiledPath.Substring(index + volumeName.Length);
                        dmsFile = dmsMetaRepos.VolumeGetDmsFileFromPath(volume, compiledPath, contentType);

                        if (dmsFile == null)
                        {
                            return GetDocumentResult.Failed;
                        }
                    }
                    else
                    {
                        // Lookup order is the leaf's bound version label first, then the
                        // configured default label; an exception at either step is treated as not
                        // found.
                        string versionLabel = DefaultVersionLabel;
                        try
                        {
                            dmsFile = dmsMetaRepos.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, leaf.BindVersion) as DmsFile;
                        }
                        catch
                        {
                            dmsFile = null;
                        }
                        if (dmsFile == null)
                        {
                            try
                            {
                                dmsFile = dmsMetaRepos.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, versionLabel) as DmsFile;
                            }
                            catch
                            {
                                dmsFile = null;
                            }
                        }
                        if (dmsFile == null)
                        {
                            return GetDocumentResult.Failed;
                        }

                        contentType = leaf.DmsRendition.ContentType;
                        ext = dmsMetaRepos.VolumeContentType2DosExt(volume, contentType);

                        // Without the wanted rendition, a CURRENT bound or default label, or a
                        // LATEST default label, triggers a search of the version history for the
                        // current (checked first) or latest version that has it; any other label
                        // gives NoRendition.
                        if (!HasRendition(dmsFile, contentType))
                        {
                            bool isCurrent = (StringHelper.Equals(leaf.BindVersion, "CURRENT", true, true, true) || StringHelper.Equals(versionLabel, "CURRENT", true, true, true));
                            bool isLatest = StringHelper.Equals(versionLabel, "LATEST", true, true, true);
                            if ((isCurrent || isLatest))
                            {
                                IList<DmsFile> versionHistories = dmsMetaRepos.FileGetAllFilesVersion(dmsFile);
                                dmsFile = null;
                                foreach (DmsFile file in versionHistories)
                                {
                                    if (isCurrent)
                                    {
                                        if (file.IsCurrent && HasRendition(file, contentType))
                                        {
                                            dmsFile = file;
                                            break;
                                        }
                                    }
                                    else if (isLatest)
                                    {
                                        if (file.IsLatest && HasRendition(file, contentType))
                                        {
                                            dmsFile = file;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                dmsFile = null;
                            }

                            if (dmsFile == null)
                            {
                                return GetDocumentResult.NoRendition;
                            }
                        }
                        else
                        {
                            // The matched content type is stamped on the file so later content
                            // retrieval uses the leaf's rendition.
                            dmsFile.ContentType = contentType;
                        }
                    }
                    //If the format of file is not ot XML, add extension
                    if (!ext.StartsWith("."))
                    {
                        // E.g. sTarget "C:\t\ae" with ext "pdf" becomes "C:\t\ae.pdf", while
                        // "C:\t\ae.pdf" stays as is; an ext that already starts with a dot is
                        // appended unconditionally.
                        if (!sTarget.EndsWith("." + ext)) sTarget = sTarget + "." + ext;
                    }
                    else
                    {
                        sTarget = sTarget + ext;
                    }
                    DmsFile = dmsFile;
                    return VELTATIA.TRS.eCTD.Core.Interface.Enums.GetDocumentResult.Successed;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when ApplicationUrl is not configured; otherwise requests
        /// "&lt;ApplicationUrl&gt;/BrowseFolder.aspx?FolderName=&lt;name&gt;" through the default
        /// proxy with default credentials and returns the body decoded as UTF-8.
        /// </summary>
        public virtual string GetFolderInfoXml(string folderName)
        {
            String strUrl = ConfigurationManager.AppSettings.Get("ApplicationUrl");
            if (StringHelper.IsNullOrEmpty(strUrl, true)) return string.Empty;
            strUrl += string.Format("/BrowseFolder.aspx?FolderName={0}", folderName);

            Uri uri = new Uri(strUrl);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.CreateDefault(uri);
            System.Net.IWebProxy proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultCredentials;
            httpWebRequest.Proxy = proxy;

            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
            StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream(), enc);
            string result = sr.ReadToEnd();
            sr.Close();
            httpWebResponse.Close();

            return result;
        }

        /// <summary>
        /// Matches through EqualContentType, so a stored type that begins with the leaf's type
        /// counts as the rendition.
        /// </summary>
        protected virtual bool HasRendition(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, string leafContentType)
        {
            foreach (string contentType in dmsFile.ContentTypes)
            {
                if (EqualContentType(contentType, leafContentType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes "&lt;localPath&gt;.lmi" as UTF-16 text, replacing any earlier file, with a
        /// [Source] section describing the DMS origin and, when a leaf is given, its application,
        /// submission and rendition details; always returns true.
        /// </summary>
        public virtual bool GetContentProcedure(VELTATIA.TRS.WCF.DMS.Domain.DmsFile dmsFile, string contentType, string localPath, VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf)
        {
            bool hasDeletePrivilege = false;
            bool isCompiled = false;
            string versionLabel = string.Empty;

            if (leaf != null)
            {
                // Delete access needs a Native leaf in a submission and the Modify privilege for
                // the leaf's module; modules other than M1 to M5 and all other leaves get Read.
                if (leaf.LeafNodeStatus == LeafStatus.Native && leaf.Submission != null)
                {
                    IPrivileges privileges = leaf.Submission.Privileges;
                    switch (leaf.Module)
                    {
                        case Modules.M1:
                            hasDeletePrivilege = privileges.GetPrivilege(AccessPrivileges.ModifyM1);
                            break;
                        case Modules.M2:
                            hasDeletePrivilege = privileges.GetPrivilege(AccessPrivileges.ModifyM2);
                            break;
                        case Modules.M3:
                            hasDeletePrivilege = privileges.GetPrivilege(AccessPrivileges.ModifyM3);
                            break;
                        case Modules.M4:
                            hasDeletePrivilege = privileges.GetPrivilege(AccessPrivileges.ModifyM4);
                            break;
                        case Modules.M5:
                            hasDeletePrivilege = privileges.GetPrivilege(AccessPrivileges.ModifyM5);
                            break;
                    }
                }

                if (leaf.IsCompiled == true)
                {
                    isCompiled = true;
                }
                else
                {
                    // A non-compiled leaf's rendition version label, when present, overrides the
                    // file's own label in the versionlabel line.
                    if (leaf.DmsRendition != null && leaf.DmsRendition.Version != null)
                        versionLabel = leaf.DmsRendition.Version.VersionLabel;
                }
            }

            using (StreamWriter sw = new StreamWriter(localPath + ".lmi", false, Encoding.Unicode))
            {
                sw.WriteLine("[Source]");
                sw.WriteLine("dms={0}", ServiceHelper.DmsManager.GetDriverName(dmsFile.DmsRepositoryName));
                sw.WriteLine("volume={0}", dmsFile.Volume.Name);
                string fileId = dmsFile.NativeObjectID;
                sw.WriteLine("fileid={0}", fileId);
                string initialId = dmsFile.InitialID;
                sw.WriteLine("initialid={0}", initialId);
                sw.WriteLine("versionlabel={0}", versionLabel != string.Empty ? versionLabel : dmsFile.VersionLabel);
                sw.WriteLine("content={0}", contentType);
                sw.WriteLine("cachepath={0}", localPath);

                sw.WriteLine("filename={0}", dmsFile.FullPath);

                if (leaf != null)
                {
                    sw.WriteLine("applicationkey={0}", leaf.Submission.Application.ID);
                    sw.WriteLine("applicationname={0}", leaf.Submission.Application.Name);
                    sw.WriteLine("submissionkey={0}", leaf.Submission.ID);
                    sw.WriteLine("submissionnumber={0}", leaf.Submission.Name);

                    sw.WriteLine("leafnodekey={0}", leaf.ID);
                    // Missing creation or update dates are written as the current time.
                    sw.WriteLine("CreatedDate={0}", leaf.FileObject.CreationDate.HasValue ? leaf.FileObject.CreationDate.Value : DateTime.Now);
                    var version = leaf.DmsRendition.Version;
                    sw.WriteLine("ModifiedDate={0}", version.UpdatedDate.HasValue ? version.UpdatedDate.Value : DateTime.Now);
                    // Check leaf contentType exist in dms repository or not
                    IDmsRendition rendition = null;
                    // The leaf's own rendition is used when it names a content type; otherwise the
                    // version's rendition for the requested content type is looked up.
                    if (!StringHelper.IsNullOrEmpty(leaf.DmsRendition.ContentType, true))
                    {
                        rendition = leaf.DmsRendition;
                    }
                    else
                    {
                        rendition = ((DmsRenditionCollection)version.DmsRenditions)[contentType];
                    }
                    sw.WriteLine("IsPrimaryRendition={0}", Convert.ToInt32(rendition.IsPrimaryRendition));
                    // Negative page counts are written as 0.
                    sw.WriteLine("PageCount={0}", (rendition.PageCount > 0 ? rendition.PageCount : 0));

                    sw.WriteLine("Name={0}", leaf.FileObject.Name);
                }

                if (hasDeletePrivilege)
                {
                    sw.WriteLine("Access=Delete");
                }
                else
                {
                    sw.WriteLine("Access=Read");
                }

                if (isCompiled)
                {
                    sw.WriteLine("Compiled=TRUE");
                }
                else
                {
                    sw.WriteLine("Compiled=FALSE");
                }

                sw.Flush();
                sw.Close();
            }
            return true;
        }
        /// <summary>
        /// Loads the XML with XmlResolver null, so no external DTDs or entities are fetched, and
        /// returns every non-blank xlink:href value lowercased; returns null when loading fails or
        /// no element has the attribute.
        /// </summary>
        protected virtual ArrayList GetFilesRelatedToDefineXML(string xmlPath)
        {
            var doc = new XmlDocument { XmlResolver = null };

            try
            {
                doc.Load(xmlPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return null;
            }

            var nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            var selector = "//*[@xlink:href]";
            XmlNodeList node = doc.SelectNodes(selector, nsMgr);

            if (node == null || node.Count == 0) return null;

            ArrayList arryRelatedFiles = new ArrayList();
            foreach (XmlNode xmlNode in node)
            {
                string sFile = xmlNode.Attributes["xlink:href"].Value;
                if (!StringHelper.IsNullOrEmpty(sFile, true))
                    arryRelatedFiles.Add(sFile.ToLower());
            }
            return arryRelatedFiles;
        }
        /// <summary>
        /// Joins the submission's compiled root with the leaf's HRef and canonicalises the result;
        /// returns null when there is no root.
        /// </summary>
        public virtual string GetCompiledPath(ILeafObject leaf)
        {
            string result = GetSubmissionCompiledPath(leaf.Submission);

            if (string.IsNullOrWhiteSpace(result))
            {
                return null;
            }

            return new PathHelper().Canonicalize(Path.Combine(result, leaf.HRef), false);
        }

        /// <summary>
        /// Non-primary members of a group submission use the primary's compiled path. Otherwise a
        /// Destination ending in "\index.xml" has that part removed, e.g. "D:\out\0001\index.xml"
        /// gives "D:\out\0001", and any other Destination gets the application name and submission
        /// name appended as folders.
        /// </summary>
        public virtual string GetSubmissionCompiledPath(ISubmission submission)
        {
            if (submission.IsBelongToGroupSubmission && submission.IsNonPrimarySubmission())
            {
                return submission.PrimarySubmissionCompiledPath;
            }
            else
            {
                string result = submission.Destination;

                if (string.IsNullOrWhiteSpace(result))
                {
                    return null;
                }

                int indexOfIndex = result.ToLower().LastIndexOf(@"\index.xml");

                if (indexOfIndex != -1)
                {
                    result = result.Remove(indexOfIndex, @"\index.xml".Length);
                }
                else
                {
                    // built from directories
                    result = Path.Combine(result, submission.Application.Name);
                    result = Path.Combine(result, submission.Name);
                }

                return result;
            }
        }

        /// <summary>
        /// Equal strings, ignoring case, match (including two nulls); otherwise an empty side never
        /// matches, and a stored type matches when it starts with the leaf's type, e.g. "pdfa"
        /// against "pdf".
        /// </summary>
        private bool EqualContentType(string dmsContentType, string leafContentType)
        {
            if (string.Equals(dmsContentType, leafContentType, StringComparison.OrdinalIgnoreCase))
                return true;
            else if (string.IsNullOrEmpty(dmsContentType) || string.IsNullOrEmpty(leafContentType))
                return false;
            else
                return dmsContentType.StartsWith(leafContentType, StringComparison.OrdinalIgnoreCase);
        }
    }
}
