using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The publishing options of a publication, kept in ipub_publication.options as one PubOptions
    /// element with one child per option (the name of the property). The property lists are
    /// Property children (Key attribute, value as text), the module ranges ModuleRange children.
    /// </summary>
    public class PubOptions : IPubOptions
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CollectionBase _moduleRanges;

        [Dependency]
        public Func<IModuleRange> CreateModuleRange { get; set; }

        #region Properties

        public string ImportType { get; set; }
        public bool AutoReturnModuleTOC { get; set; }
        public bool AddRootBookmark { get; set; }
        public bool AutoReturnOverallTOC { get; set; }
        public BookmarkOptions BookmarkOptions { get; set; }
        public BookmarkOptions TableBookmarkOptions { get; set; }
        public BookmarkType BookmarkType { get; set; }
        public int CollapseBookmarksOnOutput { get; set; }
        public bool CountTablePage { get; set; }
        public string DocBookmarkFormat { get; set; }
        public string DTDVersion { get; set; }
        public bool GenerateTableBookmarks { get; set; }
        public bool IncludePublisherVLMLinks { get; set; }
        public bool IncludeStandaloneVLMLinks { get; set; }
        public bool MaintainOnlyBookmarksWithinSplit { get; set; }
        public bool NeesOverallTOC { get; set; }
        public bool NodeCoversAdoptNextDocPagination { get; set; }
        public string NoValueStamp { get; set; }
        public OutputType OutputType { get; set; }
        public string PdfInitialMagnification { get; set; }
        public string PdfInitialPageLayout { get; set; }
        public string PdfInitialShow { get; set; }
        public string PdfLinkMagnification { get; set; }
        public string PdfLinkTextColor { get; set; }
        public string PdfOutputVersion { get; set; }
        public bool PdfRemovePageThumbnails { get; set; }
        public bool PdfWebOptimization { get; set; }
        public string PlaceHolderBookmarkText { get; set; }
        public bool PortraitOnLandscape { get; set; }
        public string Region { get; set; }
        public bool ScaleDown { get; set; }
        public bool SectionNodesAdoptNextDocPagination { get; set; }
        public bool SupressFirstTable { get; set; }
        public string TabFormat { get; set; }
        public SortedList TableDMSProperties { get; set; } = new SortedList();
        public SortedList TablePDFProperties { get; set; } = new SortedList();
        public SortedList VolDMSProperties { get; set; } = new SortedList();
        public SortedList VolPDFProperties { get; set; } = new SortedList();
        public long TemplateID { get; set; }
        public int Threshold { get; set; }
        public bool UsePubStructForBookmarks { get; set; }
        public string VolumeFormat { get; set; }
        public bool XRefAddSuperScript { get; set; }
        public bool XRefNoStampIfInSameVol { get; set; }
        public string OutputLocationVariable { get; set; }
        public string IchVersion { get; set; }
        public bool AutoCreatePdfRendition { get; set; }
        public bool CreatePdfRenditionWhenFileIsAdded { get; set; }
        public bool AutoCreateTOC { get; set; }
        public bool IsDisablePubICHMetadata { get; set; }
        public bool IsDisableRegionalMetadata { get; set; }

        /// <summary>
        /// The ranges of modules 1 to 5, made on first use.
        /// </summary>
        public CollectionBase ModuleRanges
        {
            get
            {
                if (_moduleRanges == null && CreateModuleRange != null)
                    _moduleRanges = CreateModuleRange().CreateModuleRanges();
                return _moduleRanges;
            }
            set { _moduleRanges = value; }
        }

        #endregion

        /// <summary>
        /// The options written as single values: every readable and writable property of a plain
        /// type (string, bool, number, enum).
        /// </summary>
        private static PropertyInfo[] ValueProperties
        {
            get
            {
                return typeof(PubOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                        && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType.IsEnum))
                    .ToArray();
            }
        }

        public SortedList GetPropertyList(PropertyType propertyType)
        {
            return propertyType == PropertyType.DMS ? TableDMSProperties : TablePDFProperties;
        }

        public string GetOptionsXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("PubOptions");
            doc.AppendChild(root);

            foreach (PropertyInfo property in ValueProperties)
            {
                object value = property.GetValue(this);
                if (value == null)
                    continue;
                XmlElement element = doc.CreateElement(property.Name);
                element.InnerText = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                root.AppendChild(element);
            }

            WriteList(root, "TableDMSProperties", TableDMSProperties);
            WriteList(root, "TablePDFProperties", TablePDFProperties);
            WriteList(root, "VolDMSProperties", VolDMSProperties);
            WriteList(root, "VolPDFProperties", VolPDFProperties);

            if (_moduleRanges != null)
            {
                XmlElement ranges = doc.CreateElement("ModuleRanges");
                foreach (IModuleRange range in _moduleRanges)
                {
                    if (range.Module == null)
                        continue;
                    XmlElement element = doc.CreateElement("ModuleRange");
                    element.SetAttribute("Module", range.Module.Number.ToString());
                    element.SetAttribute("UseAll", range.UseAll.ToString());
                    element.SetAttribute("UseModules", range.UseModules == null ? string.Empty : range.GetUseModules());
                    ranges.AppendChild(element);
                }
                root.AppendChild(ranges);
            }

            return doc.OuterXml;
        }

        /// <summary>
        /// Reads the options from their XML; an empty text leaves them as they are, an option that
        /// is missing or cannot be read keeps its value.
        /// </summary>
        public void InitializeOptions(string strOptionsXml)
        {
            if (string.IsNullOrEmpty(strOptionsXml))
                return;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strOptionsXml);
            XmlElement root = doc.DocumentElement;

            foreach (PropertyInfo property in ValueProperties)
            {
                XmlNode node = root[property.Name];
                if (node == null)
                    continue;
                try
                {
                    object value = property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, node.InnerText, true)
                        : Convert.ChangeType(node.InnerText, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                    property.SetValue(this, value);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    Log.Warn(string.Format("Option {0} has an unreadable value [{1}]", property.Name, node.InnerText));
                }
            }

            TableDMSProperties = ReadList(root, "TableDMSProperties") ?? TableDMSProperties;
            TablePDFProperties = ReadList(root, "TablePDFProperties") ?? TablePDFProperties;
            VolDMSProperties = ReadList(root, "VolDMSProperties") ?? VolDMSProperties;
            VolPDFProperties = ReadList(root, "VolPDFProperties") ?? VolPDFProperties;

            XmlNode ranges = root["ModuleRanges"];
            if (ranges != null && ModuleRanges is ModuleRangeCollection collection)
            {
                foreach (XmlElement element in ranges.SelectNodes("ModuleRange"))
                {
                    IModuleRange range = collection.GetModuleRange(Convert.ToInt32(element.GetAttribute("Module")));
                    if (range == null)
                        continue;
                    range.UseAll = string.Equals(element.GetAttribute("UseAll"), bool.TrueString, StringComparison.OrdinalIgnoreCase);
                    ModuleCollection modules = new ModuleCollection();
                    foreach (string number in element.GetAttribute("UseModules").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (range is ModuleRange moduleRange)
                            modules.Add(moduleRange.CreateModule(Convert.ToInt32(number)));
                    }
                    range.UseModules = modules;
                }
            }
        }

        private static void WriteList(XmlElement root, string name, SortedList list)
        {
            if (list == null)
                return;
            XmlElement element = root.OwnerDocument.CreateElement(name);
            foreach (DictionaryEntry entry in list)
            {
                XmlElement property = root.OwnerDocument.CreateElement("Property");
                property.SetAttribute("Key", Convert.ToString(entry.Key));
                property.InnerText = Convert.ToString(entry.Value);
                element.AppendChild(property);
            }
            root.AppendChild(element);
        }

        private static SortedList ReadList(XmlElement root, string name)
        {
            XmlNode element = root[name];
            if (element == null)
                return null;
            SortedList list = new SortedList();
            foreach (XmlElement property in element.SelectNodes("Property"))
            {
                list[property.GetAttribute("Key")] = property.InnerText;
            }
            return list;
        }
    }
}
