/*
 * Declares the leaf node store on top of IRepository<EctdLeafnode>. It adds lookups by submission
 * and href, by folder, template, study and lifecycle origin, along with counts, rendition key
 * queries and a bulk ReplaceLeafNodes. Most reads return DataSet or DataTable, and a few return
 * keys as long, IList<long> or ArrayList. Implementers must also satisfy IDBAccess and
 * IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBLeafNodeRepository : IDBAccess, IDisposable, IRepository<EctdLeafnode>
    {
        /// <summary>
        /// ContainsLeaf returns a bool for submission and href, while GetLeafFromHRef returns a
        /// plain long key for the same inputs, so its result when nothing matches is set by the
        /// implementation.
        /// </summary>
        bool ContainsLeaf(long submissionId, string href);
        long GetLeafFromHRef(long submissionId, string href);
        /// <summary>
        /// Narrows the submission and href lookup by a folder node template id passed as a string.
        /// </summary>
        long GetLeafFromHRefAndFolderNodeTemplateId(long submissionId, string href, string folderNodeTemplateId);
        DataSet GetLeafNodesbyFolderKey(long folderNodeKey);
        /// <summary>
        /// Returns a non-generic ArrayList, so callers must cast its elements.
        /// </summary>
        ArrayList GetLifecycleOrigin(long applicationID, long submissionId);
        bool HasDependentLeaf(long applicationId, long submissionId, long leafId);
        DataSet GetLeafsbyKeys(IEnumerable<long> leafNodeKeys);
        DataSet GetLeafsbyRefKey(long referenceLeafNodeKey);
        DataSet GetLeafsbySubmissionandNodeStatus(long submissionKey, IEnumerable<long> leafNodeStatuses);
        DataSet GetLeafsbySubmissionNodeStatusandHref(long submissionKey, IEnumerable<long> leafNodeStatuses, string xlinkHref);
        DataSet RetrieveAll();
        /// <summary>
        /// Both variants take the same submission id and leaf id, so any difference between them
        /// lies in the implementation, not in the inputs.
        /// </summary>
        IList<long> GetLeafKeysBySubmissionAndLeafId(long submissionId, string leafId);
        IList<long> GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(long submissionId, string leafId);
        DataSet RetrieveLeafsBySubmissionAndLeafAndLeafNode(long submissionId, string leafId, long leafNodeKey);
        int GetReferencedLeafCount(long referenceLeafNodeKey);
        DataSet GetSequenceandXlinkhrefforApplication(string volume, string initialId, string versionLabel, string contentType, long id);
        DataSet GetSequenceandXlinkhrefforSubmission(string volume, string initialId, string versionLabel, string contentType, long id);
        int CountLeafsbyStudyandApplication(string studyId, long applicationId);
        int CountLeafsbyStudyandSubmission(string studyId, long submissionId);
        int CountLeafsbyStudyandFolder(string studyId, long folderKey);
        DataSet GetLeafNodes(bool includeParent, long applicationId);
        DataSet GetLeafNodesbyApplication(long applicationId);
        DataSet GetLeafNodesByApplicationIncludePrimary(long applicationId);
        DataSet GetLeafNodesbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetLeafNodesbyTemplate(long applicationId, string templateNodeId);
        DataSet GetLeafandFolderKey(string studyId, long applicationId);
        /// <summary>
        /// submisionId defaults to 0, so callers may omit it.
        /// </summary>
        DataSet GetReferenceLeafNodes(long leafId, long submisionId = 0);
        DataTable GetELNERENTitles(long applicationId, int sequenceNumber);
        bool IsExistEctdLeafWithRenditionKey(long submissionKey, long renditionKey);
        long GetLifeCycleOriginSubmissionKey(long appId, long renditionKey, long leafNodeKey);
        DataSet GetLeafNodeByLifeCycleOrigin(long lifeCycleOriginLeafKey, long submissionKey);
        long GetDmsRenditionKeyByLeafNodeKey(long leafNodeKey);
        DataTable GetLeafInfo(long leafId);
        DataSet GetLeafNodesIncludePrimary(bool includeParent, long applicationId);
        /// <summary>
        /// Returns a nullable long, while GetDmsRenditionKeyByLeafNodeKey returns a plain long.
        /// </summary>
        long? GetLeafNodeStatus(long leafNodeKey);
        DataTable GetLeafType(List<long> leafNodeKeys);
        DataTable GetNumberOfFilesInSequence(long applicationKey, long sequenceNumber);
        /// <summary>
        /// Takes a long-to-string map and names the target column as a string, then returns a
        /// single long.
        /// </summary>
        long ReplaceLeafNodes(IDictionary<long, string> param, string column);
        /// <summary>
        /// docIds is a string-to-string map, combined with an application name and an int sequence
        /// number.
        /// </summary>
        DataTable GetLeafInfoByDocId(IDictionary<string, string> docIds, string appName, int sequenceNumber);
    }
}
