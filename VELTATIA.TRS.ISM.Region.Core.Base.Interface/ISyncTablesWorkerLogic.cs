using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Interface
{
    /// <summary>
    /// Region hooks used when the product tables are synchronised with the submissions.
    /// </summary>
    public interface ISyncTablesWorkerLogic
    {
        string[] eCTDMetadataNamesForDrugProduct();

        bool SyncCountries(string Region, IProducts product, IEctdSubmission subm, ISubPubMapping subpub, MetadataNameValueCollection mnvc);

        void AddNewRegionMetadata(IProducts product, IEctdSubmission subm, ISubPubMapping subpub, IMetadataName metadataName);
    }
}
