/*
 * Represents one metadata entry (name, value, sort order, hidden flag and source file) and reads
 * lists of metadata values from two sources: the metadata master table through a repository, and
 * regional XML files on disk. Every entry property reads and writes DataModel, so replacing
 * DataModel (Data2Object, UpdateWith) changes all of them at once, ID included. XML lookups go
 * through SelectMetaDataNodes. It turns a metadata name into an element name and searches the
 * merged document built by GetMetaDataXmlDocument. ReadDescriptiveMetaData turns the matches into
 * DescriptiveObject lists, which the GetDescriptiveMetaData overloads then filter by version. The
 * repository and factory delegates are injected as properties and must be set before any database
 * or creation method runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetaData : IdObject, IMetaData
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetaData));

        [InjectionConstructor]
        public MetaData()
        {
        }

        /// <summary>Metadata of the node group with the name, value and sort order.</summary>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order)
            : this()
        {
            // DataModel's property initializer has already run before any constructor body, so
            // SetProperties can write straight into it here.
            SetProperties(nodeGroup, key, value, order);
        }

        /// <summary>As above, from the metadata file (a regional XML file such as eu-regional.xml).</summary>
        public MetaData(INodeGroup nodeGroup, string key, string value, long order, string fileName)
            : this(nodeGroup, key, value, order)
        {
            MetaDataFile = fileName;
        }

        /// <summary>
        /// The key is the record's MetadataKey; InsertDb writes the generated key back through this
        /// setter.
        /// </summary>
        public override long ID
        {
            get { return DataModel.MetadataKey; }
            set { DataModel.MetadataKey = value; }
        }

        /// <summary>
        /// The delegate is invoked on every database call; no repository instance is kept on the
        /// object.
        /// </summary>
        [Dependency]
        public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }

        [Dependency]
        public Func<IMetaData> CreateMetaDataService { get; set; }

        [Dependency]
        public Func<IDBMetaDataMasterRepository> GetDBMetaDataMasterRepository { get; set; }

        /// <summary>
        /// New entries come from the injected factory rather than the constructor, so they carry
        /// the same delegate properties this class depends on.
        /// </summary>
        protected IMetaData CreateMetaData()
        {
            return CreateMetaDataService();
        }

        /// <summary>Metadata variables of the region; set by the region's metadata class.</summary>
        public virtual Lazy<IMetadataVariable> MetadataVariableObj { get; set; }

        public virtual string Name
        {
            get { return DataModel.MetadataName; }
            set { DataModel.MetadataName = value; }
        }
        public virtual long Order
        {
            // A record with no sort order reads as 0.
            get { return (long)(DataModel.SortOrder ?? 0); }
            set { DataModel.SortOrder = value; }
        }
        public virtual INodeGroup NodeGroup { get; set; }
        public virtual bool IsHidden
        {
            // The flag is stored as a number: null or 0 reads as false and any other value as
            // true; writing stores 1 or 0.
            get { return (DataModel.IsHidden ?? 0) != 0; }
            set { DataModel.IsHidden = value ? 1 : 0; }
        }
        public virtual string MetaDataFile
        {
            get { return DataModel.MetadataFile; }
            set { DataModel.MetadataFile = value; }
        }
        public virtual string UntrimmedEscapedValue
        {
            // Unlike EscapedValue, leading and trailing whitespace is kept.
            get { return Escape(Value, false); }
        }
        public virtual string AttributeName
        {
            // Only the text after the first '@' is returned: "cover@lang" gives "lang" and "a@b@c"
            // gives "b@c"; a name without an attribute part gives null.
            get { return IsAttribute() ? Name.Substring(Name.IndexOf('@') + 1) : null; }
        }
        /// <summary>
        /// Builds an entry in memory only; nothing is stored until InsertDb is called on it.
        /// </summary>
        public virtual IMetaData CreateMetaData4Param(INodeGroup nodeGroup, string mdName, string mdValue, long sortOrder)
        {
            IMetaData metaData = CreateMetaData();
            metaData.SetProperties(nodeGroup, mdName, mdValue, sortOrder);
            return metaData;
        }
        public virtual CollectionBase GetMetadataCollection(string metaDataName)
        {
            // The values kept for the metadata name in the metadata master table.
            MetaDataCollection values = new MetaDataCollection();
            // A missing result or a data set without tables gives an empty collection; only the
            // first table is read.
            DataSet ds = GetDBMetaDataMasterRepository().RetrieveMetadatabyName(metaDataName);
            if (ds == null || ds.Tables.Count == 0)
                return values;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Each row becomes a new entry with the master key as its ID; Order and
                // MetaDataFile are not set, so they keep the model's defaults.
                MetadataMaster master = ObjectExtension.ConvertToModel<MetadataMaster>(row);
                IMetaData value = CreateMetaData();
                value.ID = master.MetaDataKey;
                value.Name = master.MetaDataName;
                value.Value = master.MetaDataValue;
                // A null hidden value counts as visible.
                value.IsHidden = (master.IsHidden ?? 0) != 0;
                values.Add(value);
            }
            return values;
        }
        public virtual CollectionBase GetMetadataCollection(string metaDataName, string fileName)
        {
            // The elements of the name in the file: the value is the text, sortorder and ishidden come from attributes.
            MetaDataCollection values = new MetaDataCollection();
            // Every matching element at any depth of the named file or files is taken, in document
            // order.
            foreach (XmlNode node in SelectMetaDataNodes(metaDataName, fileName))
            {
                IMetaData value = CreateMetaData();
                value.Name = node.Name;
                value.Value = node.InnerText;
                // The attribute is read as a number and truncated: sortorder="2.7" gives 2, and a
                // missing or unparsable value gives 0.
                value.Order = (long)ReadNumber(node, "sortorder");
                // ishidden="1" hides the entry; "0", a missing attribute or text that is not a
                // number leaves it visible.
                value.IsHidden = ReadNumber(node, "ishidden") != 0;
                value.MetaDataFile = fileName;
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Returns name/value pairs as anonymous objects, taking the name attribute when present
        /// and the element name otherwise.
        /// </summary>
        public virtual List<object> GetEAEUXMLMetadata(string metaDataName, string fileName)
        {
            List<object> values = new List<object>();
            foreach (XmlNode node in SelectMetaDataNodes(metaDataName, fileName))
                values.Add(new { name = node.Attributes?["name"]?.Value ?? node.Name, value = node.InnerText });
            return values;
        }

        /// <summary>Folder of the metadata files named without a path.</summary>
        protected const string MetaDataFolder = "MetaData";

        /// <summary>
        /// A rooted path is used as given; any other name is resolved under the MetaData folder of
        /// the application base directory, e.g. "eu-md-3.0.4.xml" becomes
        /// BaseDirectory\MetaData\eu-md-3.0.4.xml.
        /// </summary>
        protected virtual string GetMetaDataFilePath(string fileName)
        {
            return System.IO.Path.IsPathRooted(fileName) ? fileName : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MetaDataFolder, fileName);
        }

        /// <summary>The elements of a metadata name: "Submission Type" is the element submission-type.</summary>
        protected virtual XmlNode[] SelectMetaDataNodes(string metaDataName, string fileName)
        {
            // A null or blank name returns no nodes without loading any file.
            if (string.IsNullOrWhiteSpace(metaDataName))
                return new XmlNode[0];
            // Only spaces become hyphens and case is folded, so "Submission Type" and "submission
            // type" both look for submission-type; tabs or other characters are left as they are.
            string elementName = metaDataName.Trim().ToLowerInvariant().Replace(' ', '-');
            try
            {
                // A result that is not a valid XML name (e.g. one starting with a digit) throws
                // here and yields no nodes, so no XPath expression is built from it.
                XmlConvert.VerifyName(elementName);
            }
            catch (XmlException)
            {
                return new XmlNode[0];
            }
            XmlNodeList nodes = GetMetaDataXmlDocument(fileName).SelectNodes("//" + elementName);
            return nodes == null ? new XmlNode[0] : nodes.Cast<XmlNode>().ToArray();
        }

        /// <summary>
        /// Uses the invariant culture so "1.5" parses the same on any server culture; a missing
        /// attribute gives null text, which fails to parse and returns 0.
        /// </summary>
        private static double ReadNumber(XmlNode node, string attribute)
        {
            double number;
            string text = node.Attributes?[attribute]?.Value;
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>
        /// The entries of a descriptive metadata: the code in the value attribute, the text shown in the
        /// title attribute (else the element text), with the version and old-type attributes. The element is
        /// kept in Tag.
        /// </summary>
        protected virtual List<DescriptiveObject> ReadDescriptiveMetaData(string metadataName, string fileName)
        {
            List<DescriptiveObject> entries = new List<DescriptiveObject>();
            foreach (XmlNode node in SelectMetaDataNodes(metadataName, fileName))
            {
                // The trimmed element text is the fallback for both the code and the shown text.
                string text = node.InnerText.Trim();
                // For <x value="A1" title="First">text</x>, Name is "A1" and Description "First";
                // without the value attribute, the name attribute and then the text are used.
                entries.Add(new DescriptiveObject
                {
                    Name = node.Attributes?["value"]?.Value ?? node.Attributes?["name"]?.Value ?? text,
                    Description = node.Attributes?["title"]?.Value ?? text,
                    Version = node.Attributes?["version"]?.Value,
                    OldType = node.Attributes?["old-type"]?.Value,
                    Tag = node
                });
            }
            return entries;
        }

        /// <summary>Compares versions by their numbers ("1.10" after "1.9"), others as text.</summary>
        protected static int CompareVersions(string left, string right)
        {
            // Both versions must be non-empty and in the helper's version format before the
            // numeric comparison is used.
            VELTATIA.TRS.Common.Utility.Helper.VersionNumberHelper helper = new VELTATIA.TRS.Common.Utility.Helper.VersionNumberHelper();
            if (!string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(right) && helper.IsVersionNumberFormat(left) && helper.IsVersionNumberFormat(right))
                return helper.Compare(left, right);
            // Otherwise the comparison is ordinal with null counting as empty, so "1.10" sorts
            // before "1.9" here because '1' < '9'.
            return string.CompareOrdinal(left ?? string.Empty, right ?? string.Empty);
        }

        /// <summary>
        /// Returns null when no entry has a version; among equal versions the first one seen is
        /// kept.
        /// </summary>
        private static string LatestVersion(IEnumerable<DescriptiveObject> entries)
        {
            string latest = null;
            foreach (DescriptiveObject entry in entries)
            {
                if (!string.IsNullOrEmpty(entry.Version) && (latest == null || CompareVersions(entry.Version, latest) > 0))
                    latest = entry.Version;
            }
            return latest;
        }
        public virtual bool IsAttribute()
        {
            return IsAttribute(Name);
        }
        public virtual bool IsAttribute(string value)
        {
            // An attribute of a node is named "element@attribute".
            return value != null && value.IndexOf('@') > 0;
        }
        public virtual bool ValueEquals(string value, bool ignoreCase)
        {
            // Two nulls count as equal.
            return string.Equals(Value, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
        public virtual bool ValueEquals(string value)
        {
            return ValueEquals(value, false);
        }
        public virtual bool ValueEquals(IEscaped escaped)
        {
            // A null argument is never equal, even when this entry's value is null.
            return escaped != null && ValueEquals(escaped.Value);
        }
        /// <summary>
        /// Only fills the model in memory; with a null group the stored node group key is left as
        /// it was.
        /// </summary>
        public virtual void SetProperties(INodeGroup nodeGroup, string key, string value, long order)
        {
            NodeGroup = nodeGroup;
            if (nodeGroup != null)
                DataModel.NodeGroupKey = nodeGroup.ID;
            Name = key;
            Value = value;
            Order = order;
        }
        public virtual XmlDocument GetMetaDataXmlDocument(string fileName)
        {
            // Several files may be named, separated by ';': their entries are read as one document.
            XmlDocument document = new XmlDocument { XmlResolver = null };
            // E.g. "eu-md-3.0.4.xml; eu-regional.xml" reads two files; a null or empty name reads
            // none.
            foreach (string name in (fileName ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string path = GetMetaDataFilePath(name.Trim());
                if (!System.IO.File.Exists(path))
                {
                    // A missing file is logged and skipped; the other files are still read.
                    Log.Warn("Metadata file not found: " + path);
                    continue;
                }
                XmlDocument part = new XmlDocument { XmlResolver = null };
                // A file that is not well-formed XML makes Load throw, and the exception leaves
                // this method.
                part.Load(path);
                if (part.DocumentElement == null)
                    continue;
                // The first file with a root element becomes the result as it is, keeping its root
                // name and attributes; later files add only the children of their roots.
                if (document.DocumentElement == null)
                {
                    document = part;
                    continue;
                }
                foreach (XmlNode child in part.DocumentElement.ChildNodes)
                    document.DocumentElement.AppendChild(document.ImportNode(child, true));
            }
            // Guarantees a root element, so SelectNodes always has a document to search and no
            // files gives "<metadata/>".
            if (document.DocumentElement == null)
                document.AppendChild(document.CreateElement("metadata"));
            return document;
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName)
        {
            // Reads from this entry's own MetaDataFile.
            return GetDescriptiveMetaData(metadataName, MetaDataFile);
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName)
        {
            return GetDescriptiveMetaData(metadataName, fileName, true);
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName, bool latestVersion)
        {
            // Entries without a version belong to every version; the latest keeps only those of the highest one.
            List<DescriptiveObject> entries = ReadDescriptiveMetaData(metadataName, fileName);
            // Versions "3.0" and "3.1" plus an unversioned entry: latest is "3.1", so the "3.1"
            // and unversioned entries remain. With latestVersion false, latest stays null and
            // every entry is returned.
            string latest = latestVersion ? LatestVersion(entries) : null;
            return new ArrayList(entries.Where(e => latest == null || string.IsNullOrEmpty(e.Version) || e.Version == latest).ToArray());
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName, string attrVersion)
        {
            // An empty version behaves like asking for the latest one.
            if (string.IsNullOrEmpty(attrVersion))
                return GetDescriptiveMetaData(metadataName, fileName, true);
            // Versions must match as exact text, so "3.1" does not select entries marked "3.1.0".
            return new ArrayList(ReadDescriptiveMetaData(metadataName, fileName).Where(e => string.IsNullOrEmpty(e.Version) || e.Version == attrVersion).ToArray());
        }
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName, bool latestVersion, string[] parmeters)
        {
            // With parameters: the entries of those codes, each saying whether it is enabled (attribute enabled, default true).
            ArrayList entries = GetDescriptiveMetaData(metadataName, fileName, latestVersion);
            if (parmeters == null || parmeters.Length == 0)
                return entries;
            ArrayList result = new ArrayList();
            // Results follow the order of the codes given; a code with no entry adds nothing, and
            // every entry with a matching code is added.
            foreach (string code in parmeters)
            {
                foreach (DescriptiveObject entry in entries)
                {
                    if (!string.Equals(entry.Name, code, StringComparison.Ordinal))
                        continue;
                    bool enabled;
                    // The flag is read from the element kept in Tag; bool.TryParse accepts
                    // "true"/"false" in any case, and a missing or unparsable flag counts as
                    // enabled.
                    string flag = (entry.Tag as XmlNode)?.Attributes?["enabled"]?.Value;
                    result.Add(new EnabledDescriptiveObject(entry.Name, entry.Description, !bool.TryParse(flag, out enabled) || enabled) { Version = entry.Version, OldType = entry.OldType });
                }
            }
            return result;
        }
        public virtual List<Dictionary<string, object>> GetSequenceTypeForMatrix(string region, string version, bool latestVersion)
        {
            // One row a sequence type of the region's metadata file: its code, text, version and the other attributes.
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            // E.g. region "EU" with version "3.0.4" reads eu-md-3.0.4.xml.
            foreach (DescriptiveObject entry in GetDescriptiveMetaData("sequence-type", GetMetaDataFile(region, version), latestVersion))
            {
                Dictionary<string, object> row = new Dictionary<string, object> { { "name", entry.Name }, { "description", entry.Description }, { "version", entry.Version } };
                // Attributes are added under their own names, except value and title, which
                // already fill name and description. No attribute overwrites a key already in the
                // row, so an attribute called name is not copied.
                foreach (XmlAttribute attribute in (entry.Tag as XmlNode)?.Attributes?.Cast<XmlAttribute>() ?? new XmlAttribute[0])
                {
                    if (!row.ContainsKey(attribute.Name) && attribute.Name != "value" && attribute.Name != "title")
                        row[attribute.Name] = attribute.Value;
                }
                rows.Add(row);
            }
            return rows;
        }
        public virtual string GetMetaDataFile(string region, string version)
        {
            // For example eu-md-3.0.4.xml.
            return string.Format("{0}-md-{1}.xml", (region ?? string.Empty).ToLowerInvariant(), version);
        }
        /// <summary>
        /// E.g. region "EU" and version "1.0" give "eu-eaeu-md-1.0.xml"; a null version leaves an
        /// empty place, "eu-eaeu-md-.xml".
        /// </summary>
        public virtual string GetEAEUMetaDataFile(string region, string version)
        {
            return string.Format("{0}-eaeu-md-{1}.xml", (region ?? string.Empty).ToLowerInvariant(), version);
        }
        public virtual StringCollection GetMetaDataList(string metadataName)
        {
            StringCollection values = new StringCollection();
            // A null list from the repository gives an empty collection.
            foreach (string value in GetDBEctdMetaDataRepository().GetMetaDataList(metadataName) ?? new List<string>())
                values.Add(value);
            return values;
        }
        public virtual string GetMetaDataXml(string fileName)
        {
            // The merged document of all named files, or "<metadata/>" when none could be read.
            return GetMetaDataXmlDocument(fileName).OuterXml;
        }
        public virtual string Escape(string value, bool trim)
        {
            if (value == null)
                return null;
            // SecurityElement.Escape replaces <, >, &, " and ' with their XML entities; null stays
            // null.
            return System.Security.SecurityElement.Escape(trim ? value.Trim() : value);
        }
        /// <summary>
        /// Reads all entries whatever their version; entries without a version are ignored by
        /// LatestVersion, so a value found only in those gives an empty string.
        /// </summary>
        public virtual string GetLastVersionOfMetaData(string metadataName, string metadataValue, string metadataFile)
        {
            // The highest version listing the value (as code or as text); empty when none does.
            return LatestVersion(ReadDescriptiveMetaData(metadataName, metadataFile)
                .Where(e => string.Equals(e.Name, metadataValue, StringComparison.Ordinal) || string.Equals(e.Description, metadataValue, StringComparison.Ordinal))) ?? string.Empty;
        }
        public virtual bool IsCustomized(string value)
        {
            // One of the metadata (folder names and the like) whose values the user enters freely, as
            // InitialCustomizedMetadata lists them.
            return !string.IsNullOrEmpty(value) && CustomizedMetadata.Contains(value);
        }
        public virtual void InitialCustomizedMetadata()
        {
            // The core metadata has no customized names; the ICH metadata lists its folder names.
        }
        public virtual void InitialMapsMetadata()
        {
            // The core metadata maps no names to attributes; the ICH metadata does.
        }
        /// <summary>
        /// Writes straight to the master table by key; this entry's DataModel is not changed.
        /// </summary>
        public virtual void UpdateMetadataValueById(bool isHidden, string metadataValue, long metadataKey)
        {
            GetDBMetaDataMasterRepository().UpdateMetadataById(isHidden, metadataValue, metadataKey);
        }
        public virtual void DeleteMetadataValue(long metadataKey)
        {
            GetDBMetaDataMasterRepository().Delete(metadataKey);
        }
        public virtual long? AddNewMetadataValue(MetadataMaster newMetadataMaster)
        {
            return GetDBMetaDataMasterRepository().AddNew(newMetadataMaster);
        }
        public virtual MetadataMaster GetMetadataValueById(long id)
        {
            return GetDBMetaDataMasterRepository().Find(id);
        }
        public virtual string ExtractMetdataDataFromTitle(string title, string metadataConst)
        {
            // "Product: Tablets" with the key "product" gives "Tablets".
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(metadataConst))
                return string.Empty;
            // Takes the first case-insensitive occurrence anywhere in the title, also inside a
            // longer word.
            int start = title.IndexOf(metadataConst, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                return string.Empty;
            string rest = title.Substring(start + metadataConst.Length).TrimStart();
            // At most one colon is dropped; "Product Tablets" without a colon also gives
            // "Tablets".
            if (rest.StartsWith(":", StringComparison.Ordinal))
                rest = rest.Substring(1);
            return rest.Trim();
        }
        public virtual void UpdateWith(IMetaData sibling)
        {
            // Takes over the sibling's stored state; applying the same sibling again changes nothing.
            if (sibling == null || ReferenceEquals(sibling, this))
                return;
            DataModel = sibling.DataModel;
        }
        public virtual int InternalGetHashCode()
        {
            return base.GetHashCode();
        }
        public virtual EctdMetadata DataModel { get; set; } = new EctdMetadata();
        public virtual void InsertDb()
        {
            // The repository returns a nullable key; null is stored as ID 0.
            ID = GetDBEctdMetaDataRepository().AddNew(DataModel).GetValueOrDefault();
        }
        public virtual void UpdateDb()
        {
            GetDBEctdMetaDataRepository().Update(DataModel);
        }
        public virtual void DeleteDb()
        {
            GetDBEctdMetaDataRepository().Delete(ID);
        }
        public virtual EctdMetadata Data2Object(DataRow row)
        {
            // Replaces the whole model from the row; NodeGroup is not set by this call.
            DataModel = ObjectExtension.ConvertToModel<EctdMetadata>(row);
            return DataModel;
        }
        public virtual string Value
        {
            get { return DataModel.MetadataValue; }
            set { DataModel.MetadataValue = value; }
        }
        public virtual string EscapedValue
        {
            // Trims before escaping, unlike UntrimmedEscapedValue.
            get { return Escape(Value, true); }
        }
            /// <summary>
        /// Metadata names and the attribute names they are written as; InitialMapsMetadata of a
        /// package's metadata fills it.
        /// </summary>
        protected Dictionary<string, string> Maps { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Names of the metadata folders whose values the user may enter freely; InitialCustomizedMetadata
        /// of a package's metadata fills it.
        /// </summary>
        protected StringCollection CustomizedMetadata { get; } = new StringCollection();
    }
}
