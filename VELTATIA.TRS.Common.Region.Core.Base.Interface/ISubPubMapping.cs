/*
 * Contract for a sub-publication mapping record backed by a VelvovoSubpubmapping model, with
 * insert, update, delete and DataRow conversion. Its queries return DataSets of active mapped
 * metadata for one publication, application or submission by key, or for all of each kind. A
 * further query returns the active values of one metadata name.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Data;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ISubPubMapping : IIdObject
    {
        ISubPubMapping CreateSubPubMapping();
        Data.Domain.VelvovoSubpubmapping DataModel { get; set; }
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        Data.Domain.VelvovoSubpubmapping Data2Object(DataRow row);
        DataSet GetActiveSubPubMetadatasForPublication(long publicationKey);
        DataSet GetActiveSubPubMetadatasForAllPublication();
        DataSet GetActiveSubPubMetadatasForApplication(long applicationKey);
        DataSet GetActiveSubPubMetadatasForAllApplication();
        DataSet GetActiveSubPubMetadatasForSubmission(long submissionKey);
        DataSet GetActiveSubPubMetadatasForAllSubmission();
        DataSet GetActiveSubPubMetadataValues(string metaDataName);
    }
}
