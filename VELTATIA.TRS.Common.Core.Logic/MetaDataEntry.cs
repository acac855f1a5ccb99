/*
 * Represents a publication's metadata entry backed by an IpubMetadataentRy data model, with
 * Unity-injected factories supplying the repository, metadata loaders and new entries. Most
 * properties read and write straight through to DataModel, so it must be set before they are used.
 * GetMetaDataEntry builds a separate entry from the repository, and ParentEntry uses it to fetch a
 * parent lazily by key. InsertDb writes the entry before its metadata items. DeleteEntry removes
 * child entries recursively, then metadata items, then the entry itself.
 */
using System.Collections.Generic;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System.Linq;
using VELTATIA.TRS.Common.Data.Logic;
using System.Data;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    [Serializable()]
    public class MetaDataEntry : NameObject, IMetaDataEntry
    {
        private IPublication _publication;
        private IMetaDataEntry _parentEntry;
        private IDBMetaDataEntriesRepository _dbMetaDataEntriesRepository;

        /// <summary>
        /// Holds the list of meta data entries
        /// </summary>
        private IList<IPublicationMetaData> _metaDataCollection = new List<IPublicationMetaData>();

        private IList<IMetaDataEntry> _childEntries = new List<IMetaDataEntry>();

        #region Constructors

        [InjectionConstructor]
        public MetaDataEntry()
        {
            // A parent key of 0 marks a root entry; ParentEntry only loads a parent when the key
            // is greater than 0.
            DataModel = new IpubMetadataentRy() { Parententrykey = 0 };
        }

        #endregion

        #region Data Interface

        /// <summary>
        /// Fills a new instance from the CreateMetaDataEntry factory rather than this one; the
        /// repository record is loaded first because its key selects which metadata collection is
        /// fetched.
        /// </summary>
        public IMetaDataEntry GetMetaDataEntry(long mdEntryId)
        {
                IMetaDataEntry mdEntry = CreateMetaDataEntry();
                mdEntry.DataModel = DBMetaDataEntriesRepository.Find(mdEntryId);
                mdEntry.MetaDataCollection = GetPublicationMetaData().GetMetadataCollection(mdEntry.DataModel.Metadataentrykey);
            return mdEntry;
        }

        public override long ID
        {
            get { return DataModel.Metadataentrykey; }
            set { DataModel.Metadataentrykey = value; }
        }

        public override string Name
        {
            get { return DataModel.Metadataentryname; }
            set { DataModel.Metadataentryname = value; }
        }

        /// <summary>
        /// Setting the publication also copies its ID into DataModel.Publicationkey, so a later
        /// InsertDb or UpdateDb stores the link.
        /// </summary>
        public IPublication Publication { get => _publication; set { _publication = value; DataModel.Publicationkey = _publication.ID; } }
        public double SortOrder { get => Convert.ToDouble(DataModel.Sortorder); set => DataModel.Sortorder = value; }
        /// <summary>
        /// The parent is loaded on first read and cached; setting null resets the stored key to 0,
        /// which turns this into a root entry.
        /// </summary>
        public IMetaDataEntry ParentEntry { get { if (_parentEntry == null && DataModel.Parententrykey > 0) _parentEntry = GetMetaDataEntry((long)DataModel.Parententrykey); return _parentEntry; } set { _parentEntry = value; if (_parentEntry != null) DataModel.Parententrykey = _parentEntry.ID; else DataModel.Parententrykey = 0; } }
        public IList<IPublicationMetaData> MetaDataCollection { get => _metaDataCollection; set => _metaDataCollection = value; }
        public IList<IMetaDataEntry> ChildEntries { get => _childEntries; set => _childEntries = value; }
        /// <summary>
        /// The category is stored as the enum member's name; parsing ignores case, and an empty or
        /// unknown stored value makes Enum.Parse throw.
        /// </summary>
        public PublicationMetadataCategory Category { get => (PublicationMetadataCategory)Enum.Parse(typeof(PublicationMetadataCategory), DataModel.Category, true); set => DataModel.Category = Convert.ToString(value); }

        #endregion



        [Dependency]
        public Func<IDBMetaDataEntriesRepository> GetDBMetaDataEntriesRepository { get; set; }
        /// <summary>
        /// The repository is resolved once from the injected factory and cached, and it stays null
        /// while no factory has been injected.
        /// </summary>
        protected IDBMetaDataEntriesRepository DBMetaDataEntriesRepository
        {
            get
            {
                if (_dbMetaDataEntriesRepository == null && GetDBMetaDataEntriesRepository != null)
                {
                    _dbMetaDataEntriesRepository = GetDBMetaDataEntriesRepository();
                }
                return _dbMetaDataEntriesRepository;
            }
        }

        [Dependency]
        public Func<IPublicationMetaData> GetPublicationMetaData { get; set; }

        [Dependency]
        public Func<IMetaDataEntry> CreateMetaDataEntry { get; set; }

        #region Implement IWCFObject<IpubMetadataentRy> interface


        public IpubMetadataentRy DataModel { get; set; }

        /// <summary>
        /// The new key is written back before the items are inserted, so each item is linked to an
        /// entry that already holds its database key.
        /// </summary>
        public void InsertDb()
        {
            DataModel.Metadataentrykey = Convert.ToInt64(DBMetaDataEntriesRepository.AddNew(DataModel));

            if (this.MetaDataCollection != null && this.MetaDataCollection.Count > 0)
            {
                foreach (IPublicationMetaData item in this.MetaDataCollection)
                {
                    item.MetaDataEntry = this;
                    item.InsertDb();
                }                
            }

            
        }

        public void DeleteDb()
        {
            DBMetaDataEntriesRepository.Delete(DataModel.Metadataentrykey);
        }

        public void UpdateDb()
        {
            DBMetaDataEntriesRepository.Update(DataModel);
        }

        /// <summary>
        /// Maps a row to a new data model and also replaces this instance's DataModel with it. A
        /// null MetaDataEntryKey or SortOrder becomes -1 and a null ParentEntryKey stays null,
        /// while PublicationKey is always parsed.
        /// </summary>
        public IpubMetadataentRy Data2Object(DataRow row)
        {
            IpubMetadataentRy me = new IpubMetadataentRy
            {
                Metadataentrykey = row["MetaDataEntryKey"] == DBNull.Value ? -1 : long.Parse(row["MetaDataEntryKey"].ToString()),
                Metadataentryname = row.Field<string>("MetaDataEntryName"),
                Sortorder = row["SortOrder"] == DBNull.Value ? -1 : double.Parse(row["SortOrder"].ToString()),
                Parententrykey = row["ParentEntryKey"] == DBNull.Value ? (long?)null : long.Parse(row["ParentEntryKey"].ToString()),
                Category = row.Field<string>("Category"),
                Publicationkey = long.Parse(row["PublicationKey"].ToString())
            };

            return DataModel = me;
        }


        #endregion

        public string[] GetMetadataValue()
        {
            return MetaDataCollection.Select(x => x.Value).ToArray();
        }

        public string[] GetMetadataValue(string metaname)
        {
            return MetaDataCollection.Where(x => string.Equals(x.Name, metaname)).Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Matches the first child by exact, case-sensitive name; when no child matches, the result
        /// is an empty array rather than null.
        /// </summary>
        public string[] GetChildMetadataValue(string entryName)
        {
            return ChildEntries.FirstOrDefault(x => string.Equals(x.Name, entryName))?.GetMetadataValue() ?? new string[] { };
        }

        public string[] GetChildMetadataValue(string entryName, string metaname)
        {
            return ChildEntries.FirstOrDefault(x => string.Equals(x.Name, entryName))?.GetMetadataValue(metaname) ?? new string[] { };
        }

        /// <summary>
        /// Deletes depth first: child entries recurse before this entry's metadata items and its
        /// own row. Each in-memory list is replaced with an empty one after its contents are
        /// deleted.
        /// </summary>
        public void DeleteEntry()
        {
            if (ChildEntries.Any())
            {
                ChildEntries.ForEach(x => x.DeleteEntry());
                ChildEntries = new List<IMetaDataEntry>();
            }

            MetaDataCollection.ForEach(x => x.DeleteDb());
            MetaDataCollection = new List<IPublicationMetaData>();

            DeleteDb();
        }
    }
}
