/*
 * Service contract for EctdLeafnode records: add, update, delete, find by long key and retrieve
 * all. It also has int counts by study id within an application, folder or submission, and many
 * DataSet or DataTable lookups by application, folder key, template node, submission, node status,
 * reference leaf, lifecycle origin or document ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBLeafNodeService : IDBService
    {
        long? AddNew(EctdLeafnode param);
        int CountLeafsbyStudyandApplication(string studyId, long applicationId);
        int CountLeafsbyStudyandFolder(string studyId, long folderKey);
        int CountLeafsbyStudyandSubmission(string studyId, long submissionId);
        long? Delete(long param);
        EctdLeafnode Find(long param);
        DataTable GetLeafInfo(long leafId);
        /// <summary>
        /// docIds is a string-to-string dictionary, passed together with an application name and an
        /// int sequence number.
        /// </summary>
        DataTable GetLeafInfoByDocId(IDictionary<string, string> docIds, string appName, int sequenceNumber);
        IList<long> GetLeafKeysBySubmissionAndLeafId(long submissionId, string leafId);
        /// <summary>
        /// Takes the same submission key and leaf id string as the lookup above, and also returns
        /// the keys as IList&lt;long&gt;.
        /// </summary>
        IList<long> GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(long submissionId, string leafId);
        DataSet GetLeafNodeByLifeCycleOrigin(long lifeCycleOriginLeafKey, long submissionKey);
        long? GetLeafNodeStatus(long leafNodeKey);
        DataSet GetLeafNodes(bool includeParent, long applicationId);
        DataSet GetLeafNodesByApplicationIncludePrimary(long applicationId);
        DataSet GetLeafNodesIncludePrimary(bool includeParent, long applicationId);
        DataSet GetLeafNodesbyApplication(long applicationId);
        DataSet GetLeafNodesbyFolderKey(long folderNodeKey);
        DataSet GetLeafNodesbyTemplate(long applicationId, string templateNodeId);
        /// <summary>
        /// Key collections come as List&lt;long&gt; here but as IEnumerable&lt;long&gt; in
        /// GetLeafsbyKeys.
        /// </summary>
        DataTable GetLeafType(List<long> leafNodeKeys);
        DataSet GetLeafandFolderKey(string studyId, long applicationId);
        DataSet GetLeafsbyKeys(IEnumerable<long> leafNodeKeys);
        DataSet GetLeafsbyRefKey(long referenceLeafNodeKey);
        DataSet GetLeafsbySubmissionNodeStatusandHref(long submissionKey, IEnumerable<long> leafNodeStatuses, string xlinkHref);
        DataSet GetLeafsbySubmissionandNodeStatus(long submissionKey, IEnumerable<long> leafNodeStatuses);
        DataTable GetNumberOfFilesInSequence(long applicationKey, long sequenceNumber);
        DataSet GetReferenceLeafNodes(long leafId, long submisionId);
        DataSet GetSequenceandXlinkhrefforApplication(string volume, string initialId, string versionLabel, string contentType, long id);
        DataSet GetSequenceandXlinkhrefforSubmission(string volume, string initialId, string versionLabel, string contentType, long id);
        /// <summary>
        /// Returns a bool for a pair of submission and rendition keys.
        /// </summary>
        bool IsExistEctdLeafWithRenditionKey(long submissionKey, long renditionKey);
        /// <summary>
        /// Takes string values keyed by long plus a column name, and returns a plain long rather
        /// than a nullable one.
        /// </summary>
        long ReplaceLeafNodes(IDictionary<long, string> param, string column);
        DataSet RetrieveAll();
        long? Update(EctdLeafnode param);
    }
}
