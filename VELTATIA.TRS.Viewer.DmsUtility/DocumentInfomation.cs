/*
 * Wraps a DMS file and its attribute list as a document record, turning driver-specific attributes
 * into description, version and modifier values. The constructor copies flags from the file and
 * computes those three values straight away. Their getters recompute only while the stored value
 * is empty, and their setters ignore input. Attribute names depend on the driver string
 * (Documentum, Cara or SharePoint2013), matched case-insensitively. Source location and size are
 * fetched only on first read.
 */
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    public class DocumentInfomation
    {
        WCF.DMS.Domain.DmsFile _dmsFile;
        List<Property> _properties;
        DmsCredential _dmsCredential;
        string _driver;
        private double _size = -1.0;
        /// <summary>
        /// Returns a blank DmsCredential instead of null, so the provider in GetProperties always
        /// receives an object; SourceLocation passes the raw field instead.
        /// </summary>
        private DmsCredential DmsCredential
        {
            get
            {
                var dmsCredential = new DmsCredential();
                if (_dmsCredential != null)
                {
                    dmsCredential = _dmsCredential;
                }
                return dmsCredential;
            }
        }
        private string _sourceLocation = string.Empty;
        string _description;
        /// <summary>
        /// The constructor already fills this value, so the getter recomputes only when the result
        /// was empty, and then does so on every read.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_description))
                {
                    _description = GetDescription();
                }
                return _description;
            }
            set { }
        }

        public string DocumentName
        {
            get
            {
                return Path.GetFileName(_dmsFile.FullPath);
            }
            set { }
        }
        public string InitialID { get; set; }
        public string DriverType { get; set; }
        public string ContentType { get; set; }
        public string DossierType { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsLatest { get; set; }
        public DateTime Modified
        {
            get
            {
                return _dmsFile.LastWriteTime;
            }
            // Writes through to the wrapped DmsFile rather than to a copy held here.
            set { _dmsFile.LastWriteTime = value; }
        }
        string _modifiedBy;
        public string ModifiedBy
        {
            get
            {
                if (string.IsNullOrEmpty(_modifiedBy))
                {
                    _modifiedBy = GetModifiedBy();
                }
                return _modifiedBy;
            }
            set { }
        }
        public string NativeObjectID { get; set; }
        public string VersionLabel { get; set; }
        string _version;
        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(_version))
                {
                    _version = GetVersion();
                }
                return _version;
            }
            set { }
        }
        public IList<object> Versions { get; set; }
        /// <summary>
        /// The constructor seeds this with the file's FullPath. The provider lookup therefore runs
        /// only when that path was null or empty, or after an empty value is set.
        /// </summary>
        public string SourceLocation
        {
            get
            {
                if (string.IsNullOrEmpty(_sourceLocation))                
                {
                    _sourceLocation = DmsAccessUtil.GetFullPathByDmsProvider(_dmsFile, _driver,
                                                                        _dmsCredential);
                }
                return _sourceLocation;
            }

            set
            {
                _sourceLocation = value;
            }
        }

        public string Url { get; set; }
        /// <summary>
        /// A value of -1 marks the size as not yet read. The first read copies the file's size, and
        /// every read formats it with convertFileSizeDMS followed by " MB".
        /// </summary>
        public string Size
        {
            get
            {
                if(_size<0)
                {
                    _size = _dmsFile.Size;
                }
                return $"{DmsAccessUtil.convertFileSizeDMS(_size)} MB".ToString();
            }
        }
        /// <summary>
        /// A null list reads as a new empty list, so callers never get null, but anything added to
        /// that list is lost.
        /// </summary>
        public List<Property> Properties
        {
            get
            {
                return _properties != null ? _properties : new List<Property>();
            }
        }
        /// <summary>
        /// Order matters here: VersionLabel, IsCurrent, IsLatest, _driver and _properties must all
        /// be set before the Get* calls below, because those calls read them.
        /// </summary>
        public DocumentInfomation(WCF.DMS.Domain.DmsFile dmsFile, DmsCredential dmsCredential, string dmsDriver, List<Property> properties)
        {
            this.InitialID = dmsFile.InitialID;
            VersionLabel = dmsFile.VersionLabel;
            IsCurrent = dmsFile.IsCurrent;
            IsLatest = dmsFile.IsLatest;
            SourceLocation = dmsFile.FullPath;
            NativeObjectID = dmsFile.NativeObjectID;
            DriverType = dmsDriver;
            ContentType = dmsFile.ContentType;            
            _dmsFile = dmsFile;
            _dmsCredential = dmsCredential;
            _driver = dmsDriver;
            _properties = properties;
            _description = GetDescription();
            _version = GetVersion();
            _modifiedBy = GetModifiedBy();
        }
        /// <summary>
        /// Documentum reads log_entry, Cara reads "Version comment" and SharePoint2013 reads
        /// _CheckinComment. Any other driver, or an empty property list, gives an empty string.
        /// </summary>
        private string GetDescription()
        {
            var logEntry = string.Empty;
            if (Properties != null && Properties.Count > 0)
            {
                if (string.Equals(_driver, "Documentum", StringComparison.InvariantCultureIgnoreCase))
                {
                    logEntry = GetAttributeValue("log_entry");
                }
                if (string.Equals(_driver, "Cara", StringComparison.InvariantCultureIgnoreCase))
                {
                    logEntry = GetAttributeValue("Version comment");
                }
                else if (string.Equals(_driver, "SharePoint2013", StringComparison.InvariantCultureIgnoreCase))
                {
                    logEntry = GetAttributeValue("_CheckinComment");
                }
            }
            return logEntry;
        }
        /// <summary>
        /// Documentum uses r_version_label. When that is empty, or the driver differs, the label is
        /// built from VersionLabel: "1.2" with IsCurrent and IsLatest both true gives
        /// "1.2,CURRENT,LATEST". With no properties the result is empty, even when VersionLabel is
        /// set.
        /// </summary>
        private string GetVersion()
        {
            var version = string.Empty;
            if (Properties != null && Properties.Count > 0)
            {
                if (string.Equals(_driver, "Documentum", StringComparison.InvariantCultureIgnoreCase))
                {
                    version = GetAttributeValue("r_version_label");
                }
                if (string.IsNullOrEmpty(version))
                {
                    version = VersionLabel;
                    if (IsCurrent)
                        version += ",CURRENT";
                    if (IsLatest)
                        version += ",LATEST";
                }
            }
            return version;
        }
        /// <summary>
        /// Uses the same driver switch as GetDescription, reading r_modifier, Modifier or Editor.
        /// </summary>
        private string GetModifiedBy()
        {
            var modifiedBy = string.Empty;
            if (Properties != null && Properties.Count > 0)
            {
                if (string.Equals(_driver, "Documentum", StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiedBy = GetAttributeValue("r_modifier");
                }
                if (string.Equals(_driver, "Cara", StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiedBy = GetAttributeValue("Modifier");
                }
                else if (string.Equals(_driver, "SharePoint2013", StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiedBy = GetAttributeValue("Editor");
                }
            }
            return modifiedBy;
        }
        /// <summary>
        /// Takes the first property whose Attribute equals the name case-insensitively; no match
        /// gives an empty string.
        /// </summary>
        private string GetAttributeValue(string attributeName)
        {
            var attributeValue = string.Empty;
            Property property = null;
            if (Properties != null && Properties.Count > 0)
            {
                property = Properties.Where(p => string.Equals(p.Attribute, attributeName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            }
            return property != null ? property.Value : string.Empty;
        }
        /// <summary>
        /// Builds one Property per attribute from its name and values, passing "," as the third
        /// argument; null or empty input gives an empty list.
        /// </summary>
        private List<Property> GetFileProperties(List<DmsAttribute> dmsAttributes)
        {
            var properties = new List<Property>();
            if (dmsAttributes != null && dmsAttributes.Count > 0)
            {
                foreach (var dmsAttribute in dmsAttributes)
                {
                    properties.Add(new Property(dmsAttribute.Name, dmsAttribute.Values, ","));
                }
            }
            return properties;
        }
        /// <summary>
        /// Opens a provider for the current driver and credential, reads the file's attributes, and
        /// disposes the provider before converting them.
        /// </summary>
        private List<Property> GetProperties(WCF.DMS.Domain.DmsFile dmsFile)
        {
            var properties = new List<Property>();
            var dmsAttributes = new List<DmsAttribute>();

            using (var provider = DmsAccessUtil.GetDmsAccessProviderInstance(_driver, DmsCredential))
            {
                dmsAttributes = provider.DmsMetaRepository.FileGetAttributes(dmsFile).ToList();
            }
            return dmsAttributes != null ? GetFileProperties(dmsAttributes) : properties;
        }
        /// <summary>
        /// Searches raw DmsAttribute objects rather than Properties and returns the first value as
        /// text, or an empty string when no attribute has that name.
        /// </summary>
        private string GetAttributevalue(List<DmsAttribute> dmsAttributes, string attributeName)
        {
            var dmsAttr = dmsAttributes.Where(a => string.Equals(a.Name, attributeName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            return dmsAttr != null ? dmsAttr.FirstValue.ToString() : string.Empty;
        }
    }
}
