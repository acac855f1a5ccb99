using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// One extra browser column, stored as a single configuration value under
    /// DMS.Browser.CustomColumns whose text is five colon-separated fields.
    /// </summary>
    public class DmsCustomColumn : IDbObject
    {
        /// <summary>
        /// A Volume equal to this text, in any letter case, makes the column apply to every volume.
        /// </summary>
        public const string AllText = "[All]";
        public const string CommonColumn = "Name,Version,Rendition,Size,Date Modified,Full Path,Initial ID,Title,State,Document Type";

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        private long ID { get; set; }
        /// <summary>
        /// Gets or sets the column identifier.
        /// </summary>
        /// <value>
        /// The column identifier.
        /// </value>
        public string ColumnID { get; set; }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the dms.
        /// </summary>
        /// <value>
        /// The dms.
        /// </value>
        public string DMS { get; set; }
        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>
        /// The volume.
        /// </value>
        public string Volume { get; set; }

        private const string _configName = "DMS.Browser.CustomColumns";

        /// <summary>
        /// Gets or sets the create configuration.
        /// </summary>
        /// <value>
        /// The create configuration.
        /// </value>
        [Dependency]
        public Func<IConfig> CreateConfig { get; set; }
        /// <summary>
        /// Gets or sets the factory for custom columns.
        /// </summary>
        /// <value>
        /// The factory for custom columns.
        /// </value>
        [Dependency]
        public Func<DmsCustomColumn> CreateDmsCustomColumn { get; set; }

        private DocumentType _documentType;

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>
        /// The type of the document.
        /// </value>
        public string DocumentType {
            get {
                if (_documentType != null) return _documentType.Value;
                return string.Empty;
            }
            set
            {
                // Setting any value, including null or empty, replaces the wrapped DocumentType.
                _documentType = new DocumentType(value);
            }
        }
        public DocumentType DocumentType2 {
            get {
                return _documentType;
            }
        }
        /// <summary>
        /// Gets or sets the attribute.
        /// </summary>
        /// <value>
        /// The attribute.
        /// </value>
        public string Attribute { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is all volume.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is all volume; otherwise, <c>false</c>.
        /// </value>
        public bool IsAllVolume {
            get {
                // Case-insensitive, so "[all]" also counts as every volume.
                return string.Compare(Volume, AllText, true) == 0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DmsCustomColumn" /> class.
        /// </summary>
        public DmsCustomColumn()
        {
        }

        /// <summary>
        /// Sets the data configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        public void SetDataConfig(IConfig config)
        {
            if (config != null)
            {
                this.ID = config.ID;
                this.ColumnID = config.ValueName;
                // With no stored text only ID and ColumnID are set; Title, DMS, Volume,
                // DocumentType and Attribute keep their previous values.
                if (String.IsNullOrEmpty(config.StringValue))
                {
                    return;
                }

                // Fields are split on ':', so a colon inside any field gives more than five parts
                // and the whole value is ignored, e.g. "Cost:Main:[All]:Invoice:Net:Amount" has
                // six parts.
                string[] valuestring = config.StringValue.Split(':');
                if (valuestring.Length != 5) 
                    return;

                // Field order is Title, DMS, Volume, DocumentType, Attribute and must match the
                // order GetConfig writes.
                this.Title = valuestring[0];
                this.DMS = valuestring[1];
                this.Volume = valuestring[2];
                this.DocumentType = valuestring[3];
                this.Attribute = valuestring[4];
            }
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <returns></returns>
        public IConfig GetConfig()
        {
            IConfig config = CreateConfig();
            config.ID = ID;
            config.Name = _configName;
            config.ValueName = ColumnID;
            // Written in the same order SetDataConfig reads, e.g.
            // "Cost:Main:[All]:Invoice:Amount"; an empty DocumentType is written as an empty
            // field.
            config.StringValue = Title + ":" + DMS + ":" + Volume + ":" + DocumentType + ":" + Attribute;
            return config;
        }

        /// <summary>
        /// Determines whether this instance can visible the specified dms.
        /// </summary>
        /// <param name="dms">The dms.</param>
        /// <param name="volume">The volume.</param>
        /// <returns>
        ///   <c>true</c> if this instance can visible the specified dms; otherwise, <c>false</c>.
        /// </returns>
        public bool CanVisible(string dms, string volume)
        {
            // The repository must match case-insensitively; a null volume matches any Volume, as
            // does a Volume of "[All]".
            return string.Compare(this.DMS, dms, true) == 0 && (IsAllVolume || volume == null ||  string.Compare(this.Volume, volume, true) == 0);
        }

        /// <summary>
        /// Gets the custom columns.
        /// </summary>
        /// <returns></returns>
        public IList<DmsCustomColumn> GetCustomColumns()
        {
            List<DmsCustomColumn> ls = new List<DmsCustomColumn>();
            // Each call builds a new list of freshly created columns from every stored entry;
            // entries that fail to parse still appear, with only their ID and ColumnID set.
            foreach (IConfig config in CreateConfig().GetConfigList(_configName))
            {
                DmsCustomColumn cc = CreateDmsCustomColumn();
                cc.SetDataConfig(config);
                ls.Add(cc);
            }
            return ls;
        }

        /// <summary>
        /// Dbs the row to object.
        /// </summary>
        /// <param name="row">The row.</param>
        public void Db2Object(DataRow row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Objects to database.
        /// </summary>
        /// <returns></returns>
        public Hashtable Object2Db()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates the database.
        /// </summary>
        public void UpdateDb()
        {
            // Saving, inserting and deleting all go through the configuration entry built by
            // GetConfig, so ID and ColumnID decide which entry is affected.
            this.GetConfig().UpdateDb();
        }

        /// <summary>
        /// Inserts the database.
        /// </summary>
        public void InsertDb()
        {
            this.GetConfig().InsertDb();
        }

        /// <summary>
        /// Deletes the database.
        /// </summary>
        public void DeleteDb()
        {
            this.GetConfig().DeleteDb();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Title, ColumnID);
        }
    }
}
