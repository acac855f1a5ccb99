using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DB.Interface.Tables;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <Summary>
    /// Summary description for MetadataName.
    /// </Summary>
    public class MetadataName : NameObject, IMetadataName, IWCFObject<VelvovoMetadataname>
    {
        private IDBMetaDataNameRepository _dbMetaDataNameRepository;

        [global::Unity.Dependency]
        public Func<IDBMetaDataNameRepository> GetDBMetaDataNameRepository { get; set; }
        protected IDBMetaDataNameRepository DBMetaDataNameRepository
        {
            get
            {
                if (_dbMetaDataNameRepository == null && GetDBMetaDataNameRepository != null)
                {
                    _dbMetaDataNameRepository = GetDBMetaDataNameRepository();
                }
                return _dbMetaDataNameRepository;
            }
        }

        /// <summary>
        /// Holds the last row passed to Data2Object. It stays null for objects built only from a
        /// data model, as in FindByName.
        /// </summary>
        private DataRow _dataRow;




        [global::Unity.Dependency]
        public Func<IMetadataName> CreateMetadataName { get; set; }

        //**********************************
        //* PUBLIC PROPERTIES              *
        //******************************
        public DataRow DataRow
        {
            get { return _dataRow; }
        }
        public long? MetadataNameKey
        {
            get { return DataModel.MetadataNameKey; }
            // Assigning null stores 0 as the key.
            set { DataModel.MetadataNameKey = value.GetValueOrDefault(); }
        }

        public override string Name
        {
            get { return DataModel.Name; }
            set { DataModel.Name = value; }
        }

        /// <Summary>
        /// return the display name of metadataname
        /// </Summary>
        public string DisplayName
        {
            get
            {
                // Case-insensitive match. Only this one name is relabelled; every other name
                // displays as stored. ToString returns this, so bound lists show the relabelled
                // text.
                if (string.Compare(Name, "Submission Status", true) == 0)
                {
                    return "Publication/Submission Status";
                }
                else
                    return Name;
            }
        }
        public bool? ExplorerUse
        {
            // The flags are stored as integers and read back through Convert.ToBoolean, so any
            // non-zero value reads as true. Setting null stores 0, the same as false.
            get { return Convert.ToBoolean(DataModel.ExplorerUse); }
            set { DataModel.ExplorerUse = Convert.ToInt32(value); }
        }
        public bool? SystemUse
        {
            get { return Convert.ToBoolean(DataModel.SystemUse); }
            set { DataModel.SystemUse = Convert.ToInt32(value); }
        }

        public VelvovoMetadataname DataModel { get; set; } = new VelvovoMetadataname();

        /// <Summary>
        /// Default constructor needed for Unity
        /// </Summary>
        public MetadataName()
        {
        }
        // Overriding the ToString method of the Object class has the benefit that this function (which will produce a corresponding output for every
        // object in the system) is now being called in .NET automatically when calling the string conversion function CStr or when data binding,
        // otherwise we would have to call obj.Tostring explicitly.
        public override string ToString()
        {
            return DisplayName;
        }

        public int CountAll()
        {
            return DBMetaDataNameRepository.CountAll();
        }

        public CollectionBase GetAllExplorerUse()
        {
            DataSet allMetadataSet = DBMetaDataNameRepository.SelectAllExplorerUse();
            return DataSet2Collection(allMetadataSet);
        }

        public CollectionBase GetAllSystemUse()
        {
            DataSet allMetadataSet = DBMetaDataNameRepository.SelectAllSystemUse();
            return DataSet2Collection(allMetadataSet);
        }

        public CollectionBase GetAll()
        {
            DataSet allMetadataSet = DBMetaDataNameRepository.RetrieveAll();
            return DataSet2Collection(allMetadataSet);
        }

        public IMetadataName FindByName(string name)
        {
            // Returns null when no name matches. A match comes back as a new factory object, and
            // this instance is unchanged.
            var metadatadataModel = DBMetaDataNameRepository.GetMetadatasbyName(name);
            if (metadatadataModel != null)
            {
                IMetadataName result = CreateMetadataName();
                result.DataModel = metadatadataModel;
                return result;
            }
            return null;
        }
        /// <summary>
        /// Reads only the first table. Each row goes through a fresh object's Data2Object, so that
        /// object keeps its own row in DataRow.
        /// </summary>
        private CollectionBase DataSet2Collection(DataSet ds)
        {
            MetadataNameCollection coll = new MetadataNameCollection();
            // Walk the datarows and create the corresponding MetadataName object and stick it in the collection
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IMetadataName metadataName = CreateMetadataName();
                metadataName.DataModel = metadataName.Data2Object(row);
                coll.Add(metadataName);
            }
            return coll;
        }

        // Insert the object to the DB
        public void InsertDb()
        {
            // AddNew's nullable key throws on .Value if none is returned. The key is copied into
            // DataModel as well, because UpdateDb and DeleteDb work from DataModel and not from
            // ID.
            this.ID = DBMetaDataNameRepository.AddNew(DataModel).Value; // insert the new object to the DB
            DataModel.MetadataNameKey = this.ID;
        }

        // Update the object in the DB
        public void UpdateDb()
        {
            DBMetaDataNameRepository.Update(DataModel);
        }

        // Delete the object in the DB
        public void DeleteDb()
        {
            DBMetaDataNameRepository.Delete(DataModel.MetadataNameKey);
        }

        public VelvovoMetadataname Data2Object(DataRow row)
        {
            _dataRow = row;
            return row.ConvertToModel<VelvovoMetadataname>();
        }
    }
}
