using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;
using LogManager = log4net.LogManager;

using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Logic of the application explorer for the regional (m1) part of a submission: copy folders
    /// and files, language code, EAEU and validation properties of the regional leaves, and the
    /// lookups the explorer makes in the regional backbone. A region overrides what it does its own
    /// way (countries, admin nodes, drag and drop).
    /// </summary>
    public abstract class ApplicationExplorerLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        /// <summary>
        /// Leaf property names, as the import and the compiler read them.
        /// </summary>
        private const string XmlLangPropertyValueName = "XmlLang";
        private const string ManuallyValidatedProperty = "ManuallyValidated";
        private const string EmptyValue = "[Empty]";
        private const string CopyFolderConfig = "Copy Folder";
        private const string AllowDragAndDropSetting = "AllowDragAndDrop";

        private const string FileIndProperty = "FileInd";
        private const string RegDocCodeProperty = "RegDocCode";
        private const string RegDocNameProperty = "RegDocName";
        private const string RegFileCodeProperty = "RegFileCode";
        private const string RegFileNameProperty = "RegFileName";
        private const string ValidityDateProperty = "ValidityDate";
        private const string CreationDateProperty = "CreationDate";
        private const string BusEntityNameProperty = "BusEntityName";
        private const string AnyDetailsProperty = "AnyDetails";
        private const string AttEnumTextProperty = "AttEnumText";
        private const string DocIdProperty = "DocId";
        private const string DocNameProperty = "DocName";
        private const string ActiveSubstanceNameProperty = "ActiveSubstanceName";
        private const string AuxiliarySubstanceNameProperty = "AuxiliarySubstanceName";
        private const string DrugProductNameProperty = "DrugProductName";
        private const string IndicationTextProperty = "IndicationText";
        private const string ManufacturerNameProperty = "ManufacturerName";

        /// <summary>
        /// A metadata placeholder in a folder title, e.g. "$Country$".
        /// </summary>
        private static readonly Regex MetadataPlaceholder = new Regex(@"\$([^$]+)\$");

        #endregion

        #region Fields

        private ILeafObject _leafObjectLogic;
        private FrameworkCommon _frameworkCommon;

        #endregion

        #region Public Properties

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<IConfig> GetConfig { get; set; }

        [Dependency]
        public Func<IDmsRendition> DmsRenditionInstance { get; set; }

        [Dependency]
        public Func<Common.Core.Logic.Property> GetPropertyCommon { get; set; }

        [Dependency]
        public Func<ILeafProperty> GetLeafProperty { get; set; }

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// Creates a new regional leaf object.
        /// </summary>
        [Dependency]
        public Func<ILeafObject> GetLeafObject { get; set; }

        /// <summary>
        /// One regional leaf object, created on first read; null while no factory was injected.
        /// </summary>
        public ILeafObject LeafObjectLogic
        {
            get
            {
                if (_leafObjectLogic == null && GetLeafObject != null)
                {
                    _leafObjectLogic = GetLeafObject();
                }
                return _leafObjectLogic;
            }
        }

        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommon == null && GetFrameworkCommon != null)
                {
                    _frameworkCommon = GetFrameworkCommon();
                }
                return _frameworkCommon;
            }
        }

        #endregion

        #region Region specific

        /// <summary>
        /// True when the region keeps its module 1 folders per country, so that the explorer shows
        /// the country of each one. The base region has a single country.
        /// </summary>
        public virtual bool SupportedRegion()
        {
            return false;
        }

        /// <summary>
        /// Name of the metadata that holds the country of a module 1 folder; null where the region
        /// has no countries.
        /// </summary>
        public virtual string GetMetadataCountryName()
        {
            return null;
        }

        /// <summary>
        /// Gives the template node id of the regional top node that carries the countries, and the
        /// name of its country metadata. Both stay as given where the region has no countries.
        /// </summary>
        public virtual void SetTemplateandCountry(ref string tocTemplateID, ref string regionInfoTag)
        {
        }

        /// <summary>
        /// True when the leaf sits in a node of the administrative part that takes no lifecycle.
        /// The base region has no such node.
        /// </summary>
        public virtual bool IsAdminTargetNode(ILeafObject targetLeaf, IFolderObject targetFolder)
        {
            return false;
        }

        /// <summary>
        /// Drag and drop into the submission is allowed unless the region configuration turns it
        /// off (AllowDragAndDrop = false).
        /// </summary>
        public virtual bool IsAllowDragAndDrop(ISubmission submission)
        {
            var value = submission?.RegionConfiguration?.AppSettings.Settings[AllowDragAndDropSetting]?.Value;
            bool allowed;
            return !bool.TryParse(value, out allowed) || allowed;
        }

        /// <summary>
        /// The id the compiled backbone, and so the validation report, gives the leaf.
        /// </summary>
        public virtual string GetIdForLeaf(ILeafObject leaf)
        {
            return leaf?.LeafID;
        }

        #endregion

        #region Folders

        /// <summary>
        /// True when the folder's status in the store is no longer the one shown, e.g. another
        /// user locked it meanwhile.
        /// </summary>
        public virtual bool IsFolderStatusChanged(IFolderObject folder, ISubmission submission)
        {
            var current = folder.GetCurrentFolder(submission) ?? folder;
            var stored = current.GetFolderObject(current.ID);
            return stored == null || stored.FolderNodeStatus != current.FolderNodeStatus;
        }

        /// <summary>
        /// The folder title with each metadata placeholder ($name$) replaced by the value of that
        /// metadata in the folder's node group or above; an unknown name stays as it is.
        /// </summary>
        public virtual string FormatMetadata(IFolderObject folder)
        {
            var title = folder.Title ?? string.Empty;
            var metadata = folder.NodeGroup?.RecursiveProperties ?? new IMetaData[0];
            return MetadataPlaceholder.Replace(title, match =>
            {
                var found = metadata.FirstOrDefault(md => StringHelper.Equals(md.Name, match.Groups[1].Value, true, true, true));
                return found == null ? match.Value : found.Value;
            });
        }

        /// <summary>
        /// Puts "/" and the title of each folder above the given one in front of the title, up to
        /// the root: "/x" under m1/eu gives "/m1/eu/x".
        /// </summary>
        public virtual StringBuilder GetParentFolderTitle(IFolderObject folder, StringBuilder title)
        {
            for (var parent = folder.ParentFolder; parent != null; parent = parent.ParentFolder)
            {
                var parentTitle = parent.Title ?? string.Empty;
                title.Insert(0, "/" + (parentTitle.IndexOf("$") >= 0 ? FormatMetadata(parent) : parentTitle));
            }
            return title;
        }

        /// <summary>
        /// The lifecycle folder, at or below the given one, that holds a version with the folder id.
        /// </summary>
        public virtual ILifeCycleFolder GetLCFolderByFolderID(ILifeCycleFolder folder, long folderId)
        {
            if (folder == null)
            {
                return null;
            }

            if (folder.FolderVersions.Cast<IFolderObject>().Any(version => version.ID == folderId))
            {
                return folder;
            }

            foreach (ILifeCycleFolder child in folder.SubFolders)
            {
                var result = GetLCFolderByFolderID(child, folderId);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// The template node id a lifecycle is looked up with: the folder's own, or where it has
        /// none (a node extension) that of the nearest folder above that has one.
        /// </summary>
        public virtual string GetTemplateNodeIdForLifeCycle(IFolderObject folder)
        {
            for (var current = folder; current != null; current = current.ParentFolder)
            {
                if (!StringHelper.IsNullOrEmpty(current.TemplateNodeID, true))
                {
                    return current.TemplateNodeID;
                }
            }
            return null;
        }

        /// <summary>
        /// The folders of the submission in the module with the leaf path (compared without case).
        /// </summary>
        public virtual FolderObjectCollection GetFolders(Modules module, string leafPath, ISubmission submission)
        {
            var folders = new FolderObjectCollection();
            if (submission?.Folders == null)
            {
                return folders;
            }

            var pending = new Stack<IFolderObject>(submission.Folders.Cast<IFolderObject>());
            var visited = new HashSet<IFolderObject>();
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                if (!visited.Add(folder))
                {
                    continue;
                }
                if (folder.Module == module && StringHelper.Equals(folder.LeafPath, leafPath, true, true, true))
                {
                    folders.Add(folder);
                }
                foreach (IFolderObject subFolder in folder.SubFolders)
                {
                    pending.Push(subFolder);
                }
            }
            return folders;
        }

        /// <summary>
        /// The hrefs of the folder's leaves, lower case with forward slashes ("m1/eu/cover.pdf").
        /// </summary>
        public virtual ArrayList GetFolderXlinkHrefs(IFolderObject folder)
        {
            var hrefs = new ArrayList();
            if (folder == null)
            {
                return hrefs;
            }

            foreach (ILeafObject leaf in folder.GetLeafNodes())
            {
                if (!string.IsNullOrEmpty(leaf.HRef))
                {
                    hrefs.Add(NormaliseHref(leaf.HRef));
                }
            }
            return hrefs;
        }

        /// <summary>
        /// True when a leaf of the folder, in the submission, already points at the file name.
        /// </summary>
        public virtual bool FileExistsInFolder(string fileName, IFolderObject folder, ISubmission submission)
        {
            var current = folder.GetCurrentFolder(submission) ?? folder;
            return GetFolderXlinkHrefs(current).Contains(NormaliseHref(Path.Combine(folder.LeafPath ?? string.Empty, fileName)));
        }

        /// <summary>
        /// True when a leaf of the folder already has the href (compared as stored).
        /// </summary>
        public virtual bool IsXlinkHrefExists(IFolderObject folder, string href)
        {
            using (LogTimerFactory.DMSTimer(Log, "IsXlinkHrefExists"))
            {
                return folder.GetLeafNodes().Cast<ILeafObject>().Any(leaf => !string.IsNullOrEmpty(leaf.HRef) && leaf.HRef.CompareTo(href) == 0);
            }
        }

        /// <summary>
        /// Of the files in the folder that are the file name cut to maxLength with a numbered
        /// suffix ("name-001.pdf"), the one with the highest number; the file name itself when there
        /// is none.
        /// </summary>
        public virtual string RecentlyAddedFileName(IFolderObject folder, string fileName, int maxLength, ISubmission submission)
        {
            var extension = Path.GetExtension(fileName) ?? string.Empty;
            var stemLength = maxLength - 4 - extension.Length;
            if (stemLength <= 0 || fileName.Length < stemLength)
            {
                return fileName;
            }

            var pattern = new Regex("^" + Regex.Escape(fileName.Substring(0, stemLength)) + @"-(\d{3})" + Regex.Escape(extension) + "$", RegexOptions.IgnoreCase);
            var current = folder.GetCurrentFolder(submission) ?? folder;
            string recent = fileName;
            var highest = -1;
            foreach (string href in GetFolderXlinkHrefs(current))
            {
                var name = Path.GetFileName(href);
                var match = pattern.Match(name);
                var number = match.Success ? int.Parse(match.Groups[1].Value) : -1;
                if (number > highest)
                {
                    highest = number;
                    recent = name;
                }
            }
            return recent;
        }

        #endregion

        #region Copy folder and files

        /// <summary>
        /// The configured copy folder ("Copy Folder" list) the leaf's file comes from: the longest
        /// one its reference path starts with (without case); empty when none does.
        /// </summary>
        public virtual string GetCopyFolder(ILeafObject leaf)
        {
            var path = leaf.FileObject?.ReferencePath?.ToLower() ?? string.Empty;
            var selected = string.Empty;
            foreach (Config config in (ConfigCollection)GetConfig().GetConfigList(CopyFolderConfig))
            {
                if (path.StartsWith(config.StringValue.ToLower()) && selected.Length < config.StringValue.Length)
                {
                    selected = config.StringValue;
                }
            }
            return selected;
        }

        /// <summary>
        /// The DMS folder at the full path (driver, volume and path), created when missing; null
        /// when no volume serves the path.
        /// </summary>
        public virtual DmsFolder CopyFolder(string fullPath)
        {
            using (LogTimerFactory.DMSTimer(Log, "CopyFolder (" + fullPath + ")"))
            {
                string relativePath;
                var volume = ServiceHelper().DmsManager.GetDmsVolumeFromFullPath(fullPath, out relativePath);
                if (volume == null)
                {
                    Log.Warn($"No DMS volume serves the copy folder '{fullPath}'");
                    return null;
                }

                using (IDmsMetaRepository repository = ServiceHelper().GetDmsMetaRepository())
                {
                    return repository.VolumeGetDmsFolder(volume, relativePath)
                        ?? repository.VolumeCreateFolderCascade(volume, relativePath, true, string.Empty);
                }
            }
        }

        /// <summary>
        /// True when the folder holds a file of that name; a file stored without extension is
        /// compared with its content type as extension. Case is ignored.
        /// </summary>
        public virtual bool FileExistsInOutputFolder(string fileName, DmsFolder folder)
        {
            IList<DmsObject> children;
            using (IDmsMetaRepository repository = ServiceHelper().GetDmsMetaRepository())
            {
                children = repository.FolderGetChildren(folder);
            }

            return children.OfType<DmsFile>().Any(file =>
                StringHelper.Equals(file.Name.IndexOf(".") != -1 ? file.Name : file.Name + "." + file.ContentType, fileName, true, true, true));
        }

        /// <summary>
        /// Copies the source content into the folder under the file name, as the content type.
        /// </summary>
        public virtual DmsFile CopyFilesToDestination(DmsFolder destination, DmsContent source, string fileName, string contentType)
        {
            return ServiceHelper().DmsManager.Copy(source, destination, fileName, contentType);
        }

        /// <summary>
        /// The rendition of the source content as the content type, in the bound version (the
        /// content's own version when none is given).
        /// </summary>
        public virtual IDmsRendition CreateDmsRendition(DmsContent source, string bindVersion, string contentType)
        {
            var content = new DmsContent(source.DmsFile, contentType ?? source.ContentType, source.PreferredTitle);
            return StringHelper.IsNullOrEmpty(bindVersion, true)
                ? DmsRenditionInstance().GetByDmsContent(content)
                : DmsRenditionInstance().GetByDmsContent(content, bindVersion);
        }

        /// <summary>
        /// The leaves of the submission that already use the source document in the version.
        /// </summary>
        public virtual StringCollection GetExistingSourceDocuments(DmsContent source, string bindVersion, ISubmission submission)
        {
            var file = source.DmsFile;
            return LeafObjectLogic.GetExistingSourceDocuments(file.Volume.Name, file.InitialID, bindVersion, source.ContentType, submission.ID, false);
        }

        /// <summary>
        /// Folder key and leaf key of each leaf of the study in the application.
        /// </summary>
        public virtual IList<KeyValuePair<long, long>> GetLeafandFolderKeyCollection(string studyID, long applicationId)
        {
            var keys = new List<KeyValuePair<long, long>>();
            DataSet dataSet = GetDBLeafNodeRepository().GetLeafandFolderKey(studyID, applicationId);
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return keys;
            }

            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                keys.Add(new KeyValuePair<long, long>(Convert.ToInt64(row[1]), Convert.ToInt64(row[0])));
            }
            return keys;
        }

        #endregion

        #region Leaf properties

        /// <summary>
        /// The leaf's language code (xml:lang); empty for a stored empty code, null when the leaf
        /// has none.
        /// </summary>
        public virtual string GetLanguageCode(ILeafObject leaf)
        {
            var value = leaf?.Property?.GetValue(XmlLangPropertyValueName)?.ToString();
            return value == EmptyValue ? string.Empty : value;
        }

        /// <summary>
        /// Stores the language code on the leaf; an empty code is kept as "[Empty]". A code the
        /// region does not list among its languages (SupportLanguageCode) is not stored.
        /// </summary>
        public virtual ILeafObject SetLanguageCode(ILeafObject leaf, string languageCode)
        {
            if (languageCode == null)
            {
                return leaf;
            }

            var languages = FrameworkCommonLogic?.GetSupportLanguageCode(leaf.Submission?.RegionConfiguration);
            if (languageCode != string.Empty && languages != null && languages.Count > 0 && !languages.Any(language => language.Code == languageCode))
            {
                return leaf;
            }

            SaveLeafProperty(leaf, l => l.Property.SetValue(XmlLangPropertyValueName, languageCode == string.Empty ? EmptyValue : languageCode));
            return leaf;
        }

        /// <summary>
        /// Marks the leaf as validated by hand (or not); the compiler writes the flag.
        /// </summary>
        public virtual void SetManuallyVaidated(ILeafObject leaf, bool manuallyValidated)
        {
            SaveLeafProperty(leaf, l => l.Property.SetValue(ManuallyValidatedProperty, manuallyValidated));
        }

        /// <summary>
        /// The EAEU header of the leaf, as the import stored it; null when the leaf has no
        /// properties.
        /// </summary>
        public virtual EAEUProperties GetEAEUProperties(ILeafObject leaf)
        {
            var property = leaf?.Property;
            if (property == null)
            {
                return null;
            }

            Func<string, string> value = name => property.GetValue(name)?.ToString();
            return new EAEUProperties
            {
                FileIndicator = value(FileIndProperty),
                RegDocCode = value(RegDocCodeProperty),
                RegDocName = value(RegDocNameProperty),
                RegFileCode = value(RegFileCodeProperty),
                RegFileName = value(RegFileNameProperty),
                ValidityDate = value(ValidityDateProperty),
                CreationDate = value(CreationDateProperty),
                EntityName = value(BusEntityNameProperty),
                Details = value(AnyDetailsProperty),
                AttEnumText = value(AttEnumTextProperty),
                DocId = value(DocIdProperty),
                DocName = value(DocNameProperty),
                ActiveSubstanceName = value(ActiveSubstanceNameProperty),
                AuxiliarySubstanceName = value(AuxiliarySubstanceNameProperty),
                DrugProductName = value(DrugProductNameProperty),
                IndicationText = value(IndicationTextProperty),
                ManufacturerName = value(ManufacturerNameProperty),
                DocumentDescriptions = GetLeafProperty().GetDocumentDetail(property).Cast<EAEUProperties>().ToList()
            };
        }

        /// <summary>
        /// Stores the EAEU header on the leaf under the names the import uses; a field left null is
        /// not written.
        /// </summary>
        public virtual ILeafObject SetEAEUProperties(ILeafObject leaf, EAEUProperties properties)
        {
            var values = new Dictionary<string, string>
            {
                [FileIndProperty] = properties.FileIndicator,
                [RegDocCodeProperty] = properties.RegDocCode,
                [RegDocNameProperty] = properties.RegDocName,
                [RegFileCodeProperty] = properties.RegFileCode,
                [RegFileNameProperty] = properties.RegFileName,
                [ValidityDateProperty] = properties.ValidityDate,
                [CreationDateProperty] = properties.CreationDate,
                [BusEntityNameProperty] = properties.EntityName,
                [AnyDetailsProperty] = properties.Details,
                [AttEnumTextProperty] = properties.AttEnumText,
                [DocIdProperty] = properties.DocId,
                [DocNameProperty] = properties.DocName,
                [ActiveSubstanceNameProperty] = properties.ActiveSubstanceName,
                [AuxiliarySubstanceNameProperty] = properties.AuxiliarySubstanceName,
                [DrugProductNameProperty] = properties.DrugProductName,
                [IndicationTextProperty] = properties.IndicationText,
                [ManufacturerNameProperty] = properties.ManufacturerName
            };

            SaveLeafProperty(leaf, l =>
            {
                foreach (var entry in values.Where(entry => entry.Value != null))
                {
                    l.Property.SetValue(entry.Key, entry.Value);
                }
                if (properties.DocumentDescriptions != null)
                {
                    GetLeafProperty().SaveDocumentDetail(l.Property, properties.DocumentDescriptions.Cast<object>().ToList());
                }
            });
            return leaf;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets values on the leaf's properties and saves them; a leaf without properties gets new
        /// ones, and its row is updated to point at them.
        /// </summary>
        private void SaveLeafProperty(ILeafObject leaf, Action<ILeafObject> setValues)
        {
            var created = leaf.Property == null;
            if (created)
            {
                leaf.Property = GetPropertyCommon().Create(ServiceHelper().LoginService.Service);
            }

            setValues(leaf);
            leaf.Property.Save();
            if (created)
            {
                leaf.UpdateDb();
            }
        }

        private static string NormaliseHref(string href)
        {
            return href.ToLower().Replace('\\', '/');
        }

        #endregion
    }
}
