/*
 * Extends the EctdMetadata repository with name-based metadata reads and a hidden-flag update by
 * value. It adds application and cross-reference number lookups over key sets, scoped DataSet
 * reads and report queries. Results mix ADO.NET DataSets with IList and IEnumerable of strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBEctdMetaDataRepository : IDBAccess, IDisposable, IRepository<EctdMetadata>
    {
        IList<string> GetMetaDataList(string metadataName);
        DataSet RetrieveMetadatabyName(string metadataName);
        long UpdateHiddenByValue(bool isHidden, string metadataValue);
        /// <summary>
        /// Both number lookups take a sequence of keys plus the metadata name to read, and return
        /// strings instead of a DataSet.
        /// </summary>
        IEnumerable<string> GetApplicationNumbers(IEnumerable<long> nodegroupKeys, string appNumberName);
        DataSet GetMetadatasByIncludeParentAndApplicationId(bool includeParent, long applicationId);
        DataSet GetMetadatasbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetMetadatas(long applicationId, string templateNodeId);
        DataSet GetELNERENMetaDataForReport(string applicationName, string sequenceNumber, string leafTitle);
        DataTable GetApplicationMetaDataForReport(string drug, string applicationType);
        DataSet GetAllEctdSubmissionMetaDatas();
        /// <summary>
        /// Returns an int, so a sequence number must fit in 32 bits, and an implementation must
        /// choose some int when no sequence is found.
        /// </summary>
        int GetFirstSequenceNumber(IEnumerable<long> submissionKeys, string sequenceNumberMDName);
        DataSet GetMetadatasIncludePrimary(bool includeParent, long applicationId);
        IEnumerable<string> GetCrossRefApplicationNumbers(IEnumerable<long> templateKeys, string metaDataName);
        DataSet RetrieveMetadatabyName2Params(string metadataName, string region);
    }
}
