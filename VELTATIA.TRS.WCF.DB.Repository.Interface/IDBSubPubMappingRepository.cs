/*
 * Declares data access for submission-publication mappings. One insert returns a nullable key.
 * Lookups of active metadata come in pairs: one for a single publication, application or
 * submission key, and one for all of them. Value, mapping and missing-data queries complete the
 * set.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBSubPubMappingRepository : IDBAccess, IDisposable
    {
        long? AddNew(VelvovoSubpubmapping param);
        DataSet GetActiveSubPubMetadatasForPublication(long publicationKey);
        DataSet GetActiveSubPubMetadatasForAllPublication();
        DataSet GetActiveSubPubMetadatasForApplication(long applicationKey);
        DataSet GetActiveSubPubMetadatasForAllApplication();
        DataSet GetActiveSubPubMetadatasForSubmission(long submissionKey);
        DataSet GetActiveSubPubMetadatasForAllSubmission();
        DataSet GetActiveSubPubMetadataValues(string metaDataName);
        DataSet GetMappedSubPubsInfo();
        /// <summary>
        /// The two missing-data lookups differ only in whether they match by EctdName or by
        /// PubName.
        /// </summary>
        DataTable GetMissingDataSubPubMappingByEctdName(string name);
        DataTable GetMissingDataSubPubMappingByPubName(string name);
        DataTable GetAllInvolvedSubmissionsInSubPubMapping();
    }
}
