/*
 * Holds one metadata value row as a VelvovoMetadatavalue model and saves, updates and deletes it
 * through a repository that the dependency container supplies as a factory. Nullable properties
 * map onto the model, and a null written to them is stored as the type's default. Rows from a name
 * query are turned into new instances, each through Data2Object. A delete hides values that carry
 * a product hint instead of removing the row.
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    using System;
    using System.Data;
    using System.Text;
    using System.Collections;

    using VELTATIA.TRS.Common.Utility.Helper.Extensions;
    using Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using DB.Interface.Tables;
    using VELTATIA.TRS.WCF.DB.Interface;
    using Common.Region.Core.Base.Interface;
    using VELTATIA.TRS.Common.Security.Interface;
    using VELTATIA.TRS.WCF.DB.Repository.Interface;
    using System.Collections.Generic;

    /// <summary>
    /// Wraps an VelvovoMetadatavalue data model; every property reads and writes that model directly,
    /// so replacing DataModel replaces all state.
    /// </summary>
    public class MetadataValue : IMetadataValue, IWCFObject<Data.Domain.VelvovoMetadatavalue>
    {
        /// <summary>
        /// This caches the repository the first time DBMetadataValueRepository is read, so the
        /// factory runs at most once per instance.
        /// </summary>
        private IDBMetaDataValueRepository _dbMetadataValueRepository;

        public const string DatabaseTablename = "VELVOVO_MetadataValue";

        public Data.Domain.VelvovoMetadatavalue DataModel { get; set; } = new Data.Domain.VelvovoMetadatavalue();

        [global::Unity.Dependency]
        public Func<IMetadataValue> CreateMetadataValue { get; set; }

        [global::Unity.Dependency]
        public Func<IDBMetaDataValueRepository> GetDBMetadataValueRepository { get; set; }

        protected IDBMetaDataValueRepository DBMetadataValueRepository
        {
            get
            {
                // If the factory was not injected, this stays null and any Db method fails when it
                // dereferences the repository.
                if (_dbMetadataValueRepository == null && GetDBMetadataValueRepository != null)
                {
                    _dbMetadataValueRepository = GetDBMetadataValueRepository();
                }
                return _dbMetadataValueRepository;
            }
        }


        /// <summary>
        /// This type keeps no DataRow, so the property always returns null.
        /// </summary>
        public System.Data.DataRow DataRow 
        {
            get 
            {
                return null;
            }
        }

        /// <summary>
        /// In this and the other nullable key setters, GetValueOrDefault turns a null into 0 before
        /// it is stored, so a cleared key reads back as 0, not null.
        /// </summary>
        public long? MetadataValueKey
        {
            get => DataModel.MetadataValueKey;
            set => DataModel.MetadataValueKey = value.GetValueOrDefault();
        }

        public long? MetadataNameKey
        {
            get => DataModel.MetadataNameKey;
            set => DataModel.MetadataNameKey = value.GetValueOrDefault();
        }

        public long? SubPubMappingKey
        {
            get => DataModel.SubPubMappingKey;
            set => DataModel.SubPubMappingKey = value.GetValueOrDefault();
        }

        public string Value
        {
            get => DataModel.Value;
            set => DataModel.Value = value;
        }

        public long? HintProductKey
        {
            get => DataModel.HintProductKey;
            set => DataModel.HintProductKey = value.GetValueOrDefault();
        }

        public long? HintSourceKey
        {
            get => DataModel.HintSourceKey;
            set => DataModel.HintSourceKey = value.GetValueOrDefault();
        }

        /// <summary>
        /// The model stores the flag as an integer, so true is written as 1 and false or null as 0.
        /// On read, a nonzero value becomes true.
        /// </summary>
        public bool? IsHidden
        {
            get => Convert.ToBoolean(DataModel.IsHidden);
            set => DataModel.IsHidden = Convert.ToInt32(value);
        }

        public DateTime LastUpdated
        {
            get => DataModel.LastUpdated;
            set => DataModel.LastUpdated = value;
        }

        /// <summary>
        /// Equality depends only on MetadataValueKey, so two unsaved values whose keys are both
        /// null compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IMetadataValue)
            {
                return MetadataValueKey == (obj as IMetadataValue).MetadataValueKey;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The repository returns the new key, which is copied back into the model. Calling .Value
        /// throws if the repository returns null.
        /// </summary>
        public void InsertDb()
        {
            MetadataValueKey = DBMetadataValueRepository.AddNew(DataModel).Value;
        }

        /// <summary>
        /// Values that carry a HintProductKey are soft-deleted: IsHidden is set to 1 and the row is
        /// updated. Any other value has its row removed by key.
        /// </summary>
        public void DeleteDb()
        {
            if (HintProductKey.HasValue)
            {
                IsHidden = true;
                UpdateDb();
            }
            else
            {
                // This needs MetadataValueKey to be set; on a null key, .Value throws.
                DBMetadataValueRepository.Delete(MetadataValueKey.Value);
            }
        }

        public void UpdateDb()
        {
            DBMetadataValueRepository.Update(DataModel);
        }

        /// <summary>
        /// Converts the row, assigns the result to DataModel and returns it.
        /// </summary>
        public Data.Domain.VelvovoMetadatavalue Data2Object(DataRow row)
        {
            DataModel = row.ConvertToModel<Data.Domain.VelvovoMetadatavalue>();
            return DataModel;
        }

        /// <summary>
        /// Each row is passed to Data2Object on a new instance, which takes the row's model.
        /// </summary>
        public System.Collections.CollectionBase GetByMetadataName(string name)
         {
            var values = new MetadataValueCollection();
            // Only the first table of the returned DataSet is read.
            DataSet ds = DBMetadataValueRepository.SelectByMetadataName(name);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // A fresh container-built instance is created for each row so that each row's
                // model stays separate, and the cast reaches Data2Object through the IWCFObject
                // interface.
                IMetadataValue mvalue = CreateMetadataValue();
                ((IWCFObject<Data.Domain.VelvovoMetadatavalue>)mvalue).Data2Object(row);
                values.Add(mvalue);
            }
            return values;
        }

        /// <summary>
        /// This replaces this instance's DataModel with the record it finds. When no record exists,
        /// DataModel becomes null and an empty string is returned.
        /// </summary>
        public string GetMetadataValue(long metadataValueID)
        {
            DataModel = DBMetadataValueRepository.Find(metadataValueID);
            return DataModel == null ? string.Empty : DataModel.Value;
        }

        /// <summary>
        /// This joins each item's SubPubMappingKey with ", "; for keys 3 and 7 the result is "3,
        /// 7". A null key adds empty text, and an empty input gives "".
        /// </summary>
        public string GetSubpubMappingKeyListString(System.Collections.CollectionBase mvalues)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (IMetadataValue mvalue in mvalues)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(", ");
                }
                sb.Append(mvalue.SubPubMappingKey.ToString());
            }

            return sb.ToString();
        }
    }
}
