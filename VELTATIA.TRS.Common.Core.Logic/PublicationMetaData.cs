/*
 * Wraps one IpubMetadata record (name, value, sort order, entry key and hidden flag) and stores it
 * in the pub-metadata table. When the name appears in MetadataVariableObj.AutoCompleteMetadata,
 * the name/value pair is also mirrored into a master table. Repositories come from injected Func
 * factories, each called on first use and then cached in a field. Read methods fetch a DataSet,
 * sort its rows, then create a fresh instance per row through CreatePublicationMetadata and fill
 * it with Data2Object. Option lookups merge values from a metadata XML file with database values,
 * skipping duplicates, and Escape and ValueEquals compare values in raw and XML-escaped form.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Xml;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    [Serializable]
    public class PublicationMetaData : NameObject, IPublicationMetaData
    {
        #region Fields

        /// <summary>
        /// Data Access Objects
        /// </summary>
        private IDBPubMetaDataRepository _dbPubMetaDataRepository;

        /// <summary>
        /// Cached result of GetXmlMetadataRepository, set on the first read of
        /// XmlMetadataRepository and not reset afterwards.
        /// </summary>
        private IXmlMetadataRepository _xmlMetadataRepository;

        /// <summary>
        /// Cached master-table repository, filled by DBMetaDataMasterRepository in the same lazy
        /// way.
        /// </summary>
        private IDBMetaDataMasterRepository _dbMetaDataMasterRepository;
        #endregion Fields


        #region Constructors

        /// Constructors
        [InjectionConstructor]
        public PublicationMetaData()
        {
            // Starts with an empty value rather than null so Value and EscapedValue can be read
            // before any row is loaded; the other fields keep their defaults until Data2Object or
            // a setter changes them.
            DataModel = new IpubMetadata {
                Metadatavalue = ""
            };
        }

        #endregion

        #region IOC

        

        /// <summary>
        /// Set by Unity; DBPubMetaDataRepository calls it once, on first access, and keeps the
        /// result. While the factory is unset, the property returns null.
        /// </summary>
        [Dependency]
        public Func<IDBPubMetaDataRepository> GetDBPubMetaDataRepository { get; set; }
        protected IDBPubMetaDataRepository DBPubMetaDataRepository
        {
            get
            {
                if (_dbPubMetaDataRepository == null && null != GetDBPubMetaDataRepository)
                {
                    _dbPubMetaDataRepository = GetDBPubMetaDataRepository();
                }
                return _dbPubMetaDataRepository;
            }
        }
        [Dependency]
        public Func<IXmlMetadataRepository> GetXmlMetadataRepository { get; set; }
        protected IXmlMetadataRepository XmlMetadataRepository
        {
            get
            {
                if (_xmlMetadataRepository == null && null != GetXmlMetadataRepository)
                {
                    _xmlMetadataRepository = GetXmlMetadataRepository();
                }
                return _xmlMetadataRepository;
            }
        }
        /// <summary>
        /// Makes the separate instances that the read methods fill, one per row, so each result
        /// owns its own DataModel.
        /// </summary>
        [Dependency]
        public Func<IPublicationMetaData> CreatePublicationMetadata { get; set; }
        #endregion IOC


        #region Virtual Properties

        /// <summary>
        /// Created once per instance. Its AutoCompleteMetadata names, matched ignoring case, decide
        /// which metadata is mirrored into and read from the master table; a null object or list
        /// turns that path off.
        /// </summary>
        public virtual IMetadataVariable MetadataVariableObj { get; } = new MetadataVariable();

        /// <summary>
        /// Called anew on every XML lookup; the result is not cached here.
        /// </summary>
        [Dependency]
        public Func<MetaData> GetCommonMetaData
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Same lazy pattern as the other repositories: resolved on the first read of
        /// DBMetaDataMasterRepository and kept.
        /// </summary>
        [Dependency]
        public Func<IDBMetaDataMasterRepository> GetDBMetaDataMasterRepository {
            get;
            set;
        }

        protected IDBMetaDataMasterRepository DBMetaDataMasterRepository  
        {
            get 
            {
                if (_dbMetaDataMasterRepository == null && (null != GetDBMetaDataMasterRepository)) 
                {
                    _dbMetaDataMasterRepository = GetDBMetaDataMasterRepository(); 
                }
                return _dbMetaDataMasterRepository; 
            }
        }

        /// <summary>
        /// Adds DataModel as a new row and stores the returned key; Convert.ToInt64 turns a null
        /// result into 0, which skips the master step. Example: name "industry" with "Industry" in
        /// the autocomplete list and a new key of 42 also adds ("industry", value) to the master
        /// table. A name not in the list adds only the first row.
        /// </summary>
        public void InsertDb()
        {            
            DataModel.Metadatakey = Convert.ToInt64(DBPubMetaDataRepository.AddNew(DataModel));
                
            var matchingMetadata = MetadataVariableObj?.AutoCompleteMetadata?.ToList();
            if(matchingMetadata != null && this.DataModel.Metadatakey > 0 ) 
            {
                foreach(string m in matchingMetadata)
                {
                    if (string.Equals(m, this.DataModel.Metadataname, StringComparison.OrdinalIgnoreCase)) {
                        //insert duplicate row to MetadataMaster DB
                        MetadataMaster MM = new MetadataMaster(this.DataModel.Metadataname,this.DataModel.Metadatavalue);
                        // A null id from the master insert is treated as failure and throws.
                        if (!DBMetaDataMasterRepository.AddNew(MM).HasValue)
                        {
                            throw new Exception("Insert MetaDataMaster was unsuccessful");
                        }
                        // Stops at the first match so a name listed twice is mirrored only once.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored value before the delete, because DataModel may hold an edited value and
        /// the row is gone afterwards. That stored value, not DataModel.Metadatavalue, is what gets
        /// passed to DeleteIfNotExists.
        /// </summary>
        public void DeleteDb()
        {
            string valueToDelete = DBPubMetaDataRepository.Find(DataModel.Metadatakey)?.Metadatavalue;

            DBPubMetaDataRepository.Delete(DataModel.Metadatakey);

            // Skipped when no row was found for the key or the name is null; unlike InsertDb, this
            // does not check the autocomplete list.
            if (valueToDelete != null && DataModel.Metadataname != null)
            {
                DBMetaDataMasterRepository.DeleteIfNotExists(new MetadataMaster(DataModel.Metadataname, valueToDelete));
            }
        }        

        /// <summary>
        /// Captures the value held in the database before Update overwrites it, so the master table
        /// can drop the old pair and take the new one. A null or zero result from Update skips the
        /// master step. Example: changing "Steel" to "Iron" for an autocomplete name calls
        /// DeleteIfNotExists with "Steel", then adds "Iron".
        /// </summary>
        public void UpdateDb()
        {
            string oldValue = DBPubMetaDataRepository.Find(DataModel.Metadatakey)?.Metadatavalue;
            if ((DBPubMetaDataRepository.Update(DataModel) ?? 0) != 0)
            {
                var matchingMetadata = MetadataVariableObj?.AutoCompleteMetadata?.ToList();
                if (matchingMetadata != null)
                {
                    foreach (string m in matchingMetadata)
                    {
                        if (string.Equals(m, this.DataModel.Metadataname, StringComparison.OrdinalIgnoreCase))
                        {
                            //delete the old metdatavalue from the Metadata Master DB
                            DBMetaDataMasterRepository.DeleteIfNotExists(new MetadataMaster(DataModel.Metadataname, oldValue));

                            //insert new metadatavalue to MetaDataMaster DB
                            MetadataMaster MM = new MetadataMaster(this.DataModel.Metadataname, this.DataModel.Metadatavalue);
                            // As in InsertDb, a null id throws, but only after the old master pair
                            // has already been passed to DeleteIfNotExists.
                            if (!DBMetaDataMasterRepository.AddNew(MM).HasValue)
                            {
                                throw new Exception("Insert MetaDataMaster was unsuccessful");
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a row from either a repository DataSet or NodeList2DataSet. The MetaDataName and
        /// MetaDataValue columns must exist, and Convert.ToString turns DBNull into an empty
        /// string. A DBNull key becomes -1; SortOrder and MetaDataEntryKey become -1 and IsHidden 0
        /// when their column is missing or DBNull. String cells such as "5" from the XML table are
        /// parsed by Convert.ToInt64.
        /// </summary>
        public IpubMetadata Data2Object(DataRow row)
        {
            IpubMetadata dataModel = new IpubMetadata
            {
                Metadatakey = row["MetaDataKey"] == DBNull.Value ? -1 : Convert.ToInt64(row["MetaDataKey"]),
                Metadataname = Convert.ToString(row["MetaDataName"]),
                Metadatavalue = Convert.ToString(row["MetaDataValue"]),
                Sortorder = (row.Table.Columns.Contains("SortOrder") && row["SortOrder"] != DBNull.Value) ? Convert.ToInt64(row["SortOrder"]) : -1,
                Metadataentrykey = ((row.Table.Columns.Contains("MetaDataEntryKey") && row["MetaDataEntryKey"] != DBNull.Value) ? Convert.ToInt64(row["MetaDataEntryKey"]) : -1),
                IsHidden = (row.Table.Columns.Contains("IsHidden") && row["IsHidden"] != DBNull.Value ? Convert.ToInt32(row["IsHidden"]) : 0)
            };

            // Overwrites this instance's model, so ID, Name, Value and the other properties now
            // reflect the row; the returned object is that same model.
            DataModel = dataModel;
            return dataModel;
        }        
        #endregion


        #region Properties

        public IpubMetadata DataModel { get; set; }

        /// <summary>
        /// ID, Name and Value read and write straight through DataModel, so they change whenever
        /// Data2Object replaces it.
        /// </summary>
        public override long ID 
        { 
            get { return DataModel.Metadatakey; } 
            set { DataModel.Metadatakey = value; } 
        }

        public string Value 
        { 
            get { return DataModel.Metadatavalue; } 
            set { DataModel.Metadatavalue = value; } 
        }

        /// <summary>
        /// Computed on each read: the value trimmed and XML-escaped via Escape, or an empty string
        /// when StringHelper.IsNullOrEmpty(value, true) holds.
        /// </summary>
        public string EscapedValue 
        { 
            get { return this.Escape(Value); } 
        }

        IMetaDataEntry _metaDataEntry;
        /// <summary>
        /// Setting an entry also copies its ID into DataModel.Metadataentrykey, so the link is
        /// written by the next InsertDb or UpdateDb. The entry must be non-null because its ID is
        /// read.
        /// </summary>
        public IMetaDataEntry MetaDataEntry
        {
            get { return _metaDataEntry; }
            set {
                _metaDataEntry = value; 
                DataModel.Metadataentrykey = _metaDataEntry.ID; 
            }
        }

        public double SortOrder
        { 
            get { return Convert.ToDouble(DataModel.Sortorder); } 
            set { DataModel.Sortorder = value; } 
        }

        public override string Name 
        { 
            get { return DataModel.Metadataname; } 
            set { DataModel.Metadataname = value; } 
        }

        /// <summary>
        /// Stored as an int, and only 1 reads as true, so any other stored number reads as false;
        /// the setter writes 1 or 0.
        /// </summary>
        public bool IsHidden { 
            get { return DataModel.IsHidden == 1; } 
            set { int v = value ? 1 : 0; DataModel.IsHidden = v; } 
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Calls the GetCommonMetaData factory on every call and passes true as the third argument.
        /// </summary>
        public virtual ArrayList GetDescriptiveMetaData(string metadataName, string fileName)
        {
            //currently, the assumption is that there will only be a clean value lookup used for AutoComplete Industry Specific Metadata. 
            //So the validation that is typically done within GetCleanMetaData is not done.
            return GetCommonMetaData().GetDescriptiveMetaData(metadataName, fileName, true);            
        }

        public virtual string GetMetaDataXml(string fileName)
        {
            return GetCommonMetaData().GetMetaDataXml(fileName);
        }

        /// <summary>
        /// Builds the choices for one metadata name: values found in the metadata XML file, plus
        /// database values not already there. Example: "Industry Type" queries "//industry-type",
        /// and a database row ("Industry Type", "Steel") is dropped if the file already holds an
        /// industry-type element with text "Steel". All rows are then sorted by value and turned
        /// into new instances.
        /// </summary>
        public virtual IList<IPublicationMetaData> GetMetadataValueOptionsCollection (string metaDataName, string fileName )
        {
            // XML element names are the lowercased metadata name with spaces replaced by hyphens.
            XmlNodeList xnl = GetCommonMetaData().GetMetaDataXmlDocument(fileName).SelectNodes("//" + metaDataName.ToLower().Replace(' ', '-'));
            DataSet fileMetadata = NodeList2DataSet(xnl);

            DataSet ds = null;
            var matchingMetadata = MetadataVariableObj?.AutoCompleteMetadata?.ToList();
            if (matchingMetadata != null) 
            { 
                foreach(string m in matchingMetadata)
                {
                    if (string.Equals(m, metaDataName, StringComparison.OrdinalIgnoreCase)) 
                    {
                        // Autocomplete names are read from the master table; all other names fall
                        // back to the pub-metadata table below.
                        ds = DBMetaDataMasterRepository.RetrieveMetadatabyName(metaDataName);
                        break;
                    }
                }
            }
            
            if (ds == null)
            {
                ds = DBPubMetaDataRepository.GetMetaDataByName(metaDataName);
            }

            // Each database row is checked against every file row, so the cost grows with both
            // counts.
            foreach (DataRow row in ds.Tables[0].Rows) {

                bool found = false;
                foreach (DataRow dr in fileMetadata.Tables[0].Rows) {
                    // Database names get the same space-to-hyphen change so they line up with XML
                    // element names. Names are compared with the flag true, and values with the
                    // two-argument StringHelper.Equals.
                    if (StringHelper.Equals(row["MetaDataName"].ToString().Replace(' ', '-'), dr["MetaDataName"] as string, true)
                        && StringHelper.Equals(row["MetaDataValue"] as string, dr["MetaDataValue"] as string)) {
                        found = true;
                        break;
                    }
                }

                if (!found) {
                    // Only rows not matched in the file table are added, so a value present in
                    // both appears once.
                    fileMetadata.Tables[0].ImportRow(row);
                }
            }

            var collection = new List<IPublicationMetaData>();
            // The file table's columns are all strings, so this sort is textual: "10" comes before
            // "9".
            DataRow[] sortedRows =  fileMetadata.Tables[0].Select("","metadatavalue asc");
            foreach (DataRow row in sortedRows)
            {
                IPublicationMetaData savedMetaData = CreatePublicationMetadata();
                savedMetaData.Data2Object(row);
                collection.Add(savedMetaData);
            }
            return collection;

        }

        /// <summary>
        /// Turns XML nodes into a one-table DataSet whose six columns, added without a type, all
        /// hold strings. The name is the element name and the value its inner text.
        /// MetaDataEntryKey is never set and stays DBNull, which Data2Object reads as -1.
        /// </summary>
        private DataSet NodeList2DataSet(XmlNodeList nodes)
        {
            DataSet ds = new DataSet();
            DataTable dtValues = new DataTable();

            dtValues.Columns.Add("MetaDataKey");
            dtValues.Columns.Add("MetaDataValue");
            dtValues.Columns.Add("MetaDataName");
            dtValues.Columns.Add("SortOrder");
            dtValues.Columns.Add("MetaDataEntryKey");
            dtValues.Columns.Add("IsHidden");

            foreach (System.Xml.XmlNode xn in nodes)
            {
                DataRow row = dtValues.NewRow();
                if (xn.Attributes != null)
                {
                    // A missing metadatakey or sortorder attribute becomes "0", which Data2Object
                    // parses as 0, not -1.
                    row["MetaDataKey"] = xn.Attributes == null || xn.Attributes["metadatakey"] == null ? "0" : xn.Attributes["metadatakey"].Value;
                    row["SortOrder"] = xn.Attributes["sortorder"] == null ? "0" : xn.Attributes["sortorder"].Value;
                }
                row["MetaDataName"] = xn.Name;
                row["MetaDataValue"] = xn.InnerText;

                if (xn.Attributes["ishidden"] != null)
                {
                    // Any nonzero integer is stored as 1, so ishidden="2" reads as hidden; a
                    // non-numeric value makes Convert.ToInt32 throw.
                    row["IsHidden"] = Convert.ToInt32(xn.Attributes["ishidden"].Value) != 0 ? 1 : 0;
                }
                else
                {
                    row["IsHidden"] = 0;
                }

                dtValues.Rows.Add(row);
            }
            ds.Tables.Add(dtValues);

            return ds;
        }
        /// <summary>
        /// Get's a collection of Metadata from the database by entry key
        /// </summary>
        /// <param name="metadataEntryKey"></param>
        /// <returns></returns>
        public IList<IPublicationMetaData> GetMetadataCollection(long metadataEntryKey)
        {
            // An empty result gives an empty list; otherwise rows are ordered by sortorder before
            // each is mapped into a new instance.
            DataSet ds = DBPubMetaDataRepository.GetMetaDataByEntryKey(metadataEntryKey);                             
            IList<IPublicationMetaData> collection = new List <IPublicationMetaData>();
            if (ds.Tables[0].Rows.Count != 0)
            {
                DataRow[] sortedRows =  ds.Tables[0].Select("","sortorder asc");
                foreach (DataRow row in sortedRows)
                {
                    IPublicationMetaData savedMetaData = CreatePublicationMetadata();
                    savedMetaData.Data2Object(row);
                    collection.Add(savedMetaData);
                }              
            }
            return collection;
        }

        /// <summary>
        /// Uses the same choice of table as GetMetadataValueOptionsCollection, but without the XML
        /// merge, and orders the rows by value.
        /// </summary>
        public virtual IList<IPublicationMetaData> GetMetadataValueCollection(string metaDataName)
        {
            DataSet ds = null;
            var matchingMetadata = MetadataVariableObj?.AutoCompleteMetadata?.ToList();
            if (matchingMetadata != null) {
                foreach(string m in matchingMetadata)
                {
                    if (string.Equals(m, metaDataName, StringComparison.OrdinalIgnoreCase)) 
                    {
                        ds = DBMetaDataMasterRepository.RetrieveMetadatabyName(metaDataName);
                        break;
                    }
                }
            }           
            if (ds == null)
            {
                ds = DBPubMetaDataRepository.GetMetaDataByName(metaDataName);
            }
            var collection = new List<IPublicationMetaData>();
            DataRow[] sortedRows =  ds.Tables[0].Select("","metadatavalue asc");
            foreach (DataRow row in sortedRows)
            {
                IPublicationMetaData savedMetaData = CreatePublicationMetadata();
                savedMetaData.Data2Object(row);
                collection.Add(savedMetaData);
            }
            return collection;
        }

        /// <summary>
        /// The one-argument form always trims.
        /// </summary>
        string Escape(string value) => Escape(value, true);

        string Escape(string value, bool trim)
        {
            if (StringHelper.IsNullOrEmpty(value, true)) return string.Empty;
            if (trim) value = value.Trim();
            // Passes Name so an override can escape by metadata name; the base version ignores it.
            return Escape(Name, value);
        }

        /// <summary>
        /// SecurityElement.Escape replaces &lt;, &gt;, &amp;, quotes and apostrophes with XML
        /// entities, e.g. "A&amp;B" becomes "A&amp;amp;B".
        /// </summary>
        public virtual string Escape(string name, string value)
        {
            return SecurityElement.Escape(value);
        }

        public virtual bool ValueEquals(string value) => ValueEquals(value, false);

        /// <summary>
        /// Exactly one null makes the values unequal, and otherwise a direct match wins. Failing
        /// that, both sides are trimmed and escaped, then compared with the two-argument
        /// StringHelper.Equals, which ignores ignoreCase. Example: stored "a&amp;b" matches "
        /// a&amp;b " in the escaped step because trimming removes the spaces.
        /// </summary>
        public virtual bool ValueEquals(string value, bool ignoreCase)
        {
            if ((value == null) ^ (Value == null))
                return false;
            if (StringHelper.Equals(value, Value, ignoreCase))
                return true;
            string escapedValue = Escape(value);
            return StringHelper.Equals(escapedValue, EscapedValue);
        }

        /// <summary>
        /// A null argument is treated as an empty string; otherwise either its raw or its escaped
        /// form may match this value.
        /// </summary>
        public virtual bool ValueEquals(IEscaped escaped)
        {
            if (escaped == null)
                return ValueEquals(string.Empty);
            return ValueEquals(escaped.Value) || ValueEquals(escaped.EscapedValue);
        }
        #endregion
    }
}
