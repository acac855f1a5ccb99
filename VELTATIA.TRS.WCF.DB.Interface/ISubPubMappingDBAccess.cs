/*
 * Declares an insert for VelvovoSubpubmapping records, plus read queries over the mapping: active
 * metadata for one publication, application or submission key, or for all objects of each kind,
 * along with lookups of missing-data mappings by name.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ISubPubMappingDBAccess
    {
        Nullable<Int64> AddNew(VelvovoSubpubmapping param);
        /// <summary>
        /// Each per-key query has an All counterpart that takes no key; the by-name lookups and the
        /// list of involved submissions return a DataTable rather than a DataSet.
        /// </summary>
        System.Data.DataSet GetActiveSubPubMetadatasForPublication(Int64 publicationKey);
        DataSet GetActiveSubPubMetadatasForApplication(long applicationKey);
        DataSet GetActiveSubPubMetadatasForSubmission(long submissionKey);
        DataSet GetActiveSubPubMetadatasForAllPublication();
        DataSet GetActiveSubPubMetadatasForAllApplication();
        DataSet GetActiveSubPubMetadatasForAllSubmission();
        DataSet GetActiveSubPubMetadataValues(String metaDataName);
        DataSet GetMappedSubPubsInfo();
        DataTable GetMissingDataSubPubMappingByEctdName(string name);
        DataTable GetMissingDataSubPubMappingByPubName(string name);
        DataTable GetAllInvolvedSubmissionsInSubPubMapping();
    }
}
