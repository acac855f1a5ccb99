/*
 * Submission/publication mapping record whose DataModel holds the row values, with ID mapped onto
 * its SubPubMappingKey. Database work goes through a repository that is resolved lazily from an
 * injected factory. The query methods cast that repository to ISubPubMappingDBAccess and return
 * its DataSets unchanged. SubPubMappingCollection is a typed list of such mappings built on
 * CollectionBase.
 */
using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;


namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class SubPubMapping : IdObject, ISubPubMapping, IWCFObject<Data.Domain.VelvovoSubpubmapping>
    {
        private IDBSubPubMappingRepository _dbSubPubMappingRepository;
        [Dependency]
        public Func<IDBSubPubMappingRepository> GetDBSubPubMappingRepository { get; set; }
        /// <summary>
        /// The repository is resolved on first access and cached afterwards. If the factory was
        /// never injected, this returns null, so InsertDb and the query methods need the factory
        /// set before use.
        /// </summary>
        protected IDBSubPubMappingRepository DBSubPubMappingRepository
        {
            get
            {
                if (null == _dbSubPubMappingRepository && null != GetDBSubPubMappingRepository)
                {
                    _dbSubPubMappingRepository = GetDBSubPubMappingRepository();
                }

                return _dbSubPubMappingRepository;
            }
        }


        [Dependency]
        public Func<ISubPubMapping> GetSubPubMapping { get; set; }
        /// <summary>
        /// Returns a new mapping from the injected factory, or null when no factory is set.
        /// </summary>
        public ISubPubMapping CreateSubPubMapping()
        {
            if (GetSubPubMapping != null)
                return GetSubPubMapping();

            return null;
        }

        /// <summary>
        /// Reads and writes go straight to DataModel, which the constructor always creates, so ID
        /// follows whatever model Data2Object puts in place later.
        /// </summary>
        public override long ID { get { return DataModel.SubPubMappingKey; } set { DataModel.SubPubMappingKey = value; } }
        public Data.Domain.VelvovoSubpubmapping DataModel
        { get; set; }

        public SubPubMapping()
        {
            DataModel = new Data.Domain.VelvovoSubpubmapping();

        }

        /// <summary>
        /// Stores the key that AddNew returns as ID. Reading .Value on a null result throws
        /// InvalidOperationException.
        /// </summary>
        public void InsertDb()
        {
            ID = DBSubPubMappingRepository.AddNew(DataModel).Value;
        }

        public void DeleteDb()
        {
            throw new NotImplementedException();
        }

        public void UpdateDb()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces DataModel with the model converted from row and returns it, so ID now reflects
        /// that row.
        /// </summary>
        public Data.Domain.VelvovoSubpubmapping Data2Object(DataRow row)
        {
            return DataModel = row.ConvertToModel<Data.Domain.VelvovoSubpubmapping>();
        }

        /// <summary>
        /// This cast, like those in the other query methods, needs the repository to implement
        /// ISubPubMappingDBAccess; otherwise it throws InvalidCastException.
        /// </summary>
        public DataSet GetActiveSubPubMetadatasForPublication(long publicationKey)
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadatasForPublication(publicationKey);
        }

        public DataSet GetActiveSubPubMetadatasForAllPublication()
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadatasForAllPublication();
        }

        public DataSet GetActiveSubPubMetadatasForApplication(long applicationKey)
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadatasForApplication(applicationKey);
        }

        public DataSet GetActiveSubPubMetadatasForAllApplication()
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadatasForAllApplication();
        }

        public DataSet GetActiveSubPubMetadatasForSubmission(long submissionKey)
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadatasForSubmission(submissionKey);
        }

        public DataSet GetActiveSubPubMetadatasForAllSubmission()
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadatasForAllSubmission();
        }

        public DataSet GetActiveSubPubMetadataValues(string metaDataName)
        {
            return ((ISubPubMappingDBAccess)DBSubPubMappingRepository).GetActiveSubPubMetadataValues(metaDataName);
        }
    }

    public class SubPubMappingCollection : CollectionBase
    {
        public ISubPubMapping this[int index]
        {
            // Casts the stored item back to ISubPubMapping; an index outside 0..Count-1 throws.
            get { return (ISubPubMapping)List[index]; }
            set { List[index] = value; }
        }

        public int Add(ISubPubMapping value)
        {
            return List.Add(value);
        }

        public int IndexOf(ISubPubMapping value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// GetFirst and GetLast return null on an empty collection instead of throwing.
        /// </summary>
        public ISubPubMapping GetFirst()
        {
            if (Count > 0) return this[0];
            return null;
        }


        public ISubPubMapping GetLast()
        {
            if (Count > 0) return this[Count - 1];
            return null;
        }

        public void Insert(int index, ISubPubMapping value)
        {
            List.Insert(index, value);
        }

        public void Remove(ISubPubMapping value)
        {
            List.Remove(value);
        }

        public bool Contains(ISubPubMapping value)
        {
            return List.Contains(value);
        }
    }
}
