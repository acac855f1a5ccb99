/*
 * Holds region-specific metadata sync steps for submissions. Its virtual defaults return null or
 * false, and one concrete step stores a submission's region template type as a metadata value.
 * Unity injects the factories, and the metadata name service is resolved on first use and cached.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.ISM.Main.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using System;
using Unity;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
	public class SyncTablesWorkerLogic : ISyncTablesWorkerLogic
	{

        private MetadataName _metadataNameService = null;

        [Dependency]
        public Func<IMetadataValue> CreateMetadataValue { get; set; }
        
		[Dependency]
        public Func<MetadataName> GetMetadataNameService { get; set; }
        protected MetadataName MetadataNameService
        {
            get
            {
                if (_metadataNameService == null && GetMetadataNameService != null)
                {
                    _metadataNameService = GetMetadataNameService();
                }
                return _metadataNameService;
            }
        }
        public virtual string[] eCTDMetadataNamesForDrugProduct()
        {
            return null;
        }
        public virtual bool SyncCountries(string Region, IProducts product, IEctdSubmission subm, ISubPubMapping subpub, MetadataNameValueCollection mnvc)
        {
            return false;
        }

        /// <summary>
        /// Does nothing when the submission has no region template. Otherwise each call creates a
        /// new metadata value through the factory and links it to the metadata name, the sub-pub
        /// mapping and the product. It stores the template's Type as the value and inserts it into
        /// the database.
        /// </summary>
        public virtual void AddNewRegionMetadata(IProducts product, IEctdSubmission subm, ISubPubMapping subpub, IMetadataName metadataName)
        {
            IISMEctdTemplate objSeqTemplate = subm.GetRegionTemplate();
            if (objSeqTemplate == null)
            {
                return;
            }
            var item = CreateMetadataValue();
            item.MetadataNameKey = metadataName.MetadataNameKey.Value;
            item.SubPubMappingKey = subpub.DataModel.SubPubMappingKey;
            item.Value = objSeqTemplate.DataModel.Type;
            item.HintProductKey = product.ID;
            item.InsertDb();
        }
    }
}
