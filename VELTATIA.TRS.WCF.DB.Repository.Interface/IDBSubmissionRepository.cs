/*
 * Declares submission data access on top of the generic repository for EctdSubmission. It covers
 * sequence checks and renumbering, lookups by application, metadata and sub-pub mapping queries,
 * report queries, and state changes such as attach, detach and restore. Results come back as
 * DataSet, DataTable, key sequences or scalars, and nullable longs stand for results that may be
 * absent. Several members take application or user keys as one string rather than as a collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBSubmissionRepository : IDBAccess, IDisposable, IRepository<EctdSubmission>
    {
        bool IsSequenceExist(string application, int sequence);
        /// <summary>
        /// Takes the new and old sequence numbers as separate arguments, new first.
        /// </summary>
        bool IsSequenceExistWithOldSeqNum(string application, int newSeqNum, int oldSeqNum);
        long? SelectSingleLeaf(long submission, long rendition);
        /// <summary>
        /// As in the check above, the new sequence number comes before the old one.
        /// </summary>
        bool UpdateSequenceNumber(long submissionKey, int newSeqNo, int oldSeqNo);
        /// <summary>
        /// Document ids and sequence numbers each go new first, then old. Here the sequence numbers
        /// are strings, unlike the int used for renumbering above.
        /// </summary>
        long? UpdateVLM(long newDocId, long oldDocId, string newSeqNumber, string oldSeqNumber);
        /// <summary>
        /// Overloaded: this form takes no filter, while the later form filters by user key, region
        /// list and a permission flag passed as a long.
        /// </summary>
        DataSet GetSubmissions();
        DataSet GetSubmissionByApllicationkey(long applicationkey);
        bool IsCustomStatusUsed(string customStatusName);
        /// <summary>
        /// Application keys arrive as a single string, together with the names of the metadata to
        /// read.
        /// </summary>
        DataSet GetSubmissionMetaDatasFromApplications(string applicationKeys, string appTypeMDName, string appContainingFilesMDName, string appNumberMDName);
        IEnumerable<long> GetSubmissionsbyApplication(long applicationKey, string applicationTypeName, string applicationTypeValue);
        IEnumerable<EctdSubmission> GetSubmissionsbyApplicationkeyToList(long applicationKey);
        IEnumerable<long> GetApplicationKeysbyTemplate(IEnumerable<long> templateKeys);
        IEnumerable<long> GetNodeGroupKeys(IEnumerable<long> applicationKeys, IEnumerable<long> templateKeys);
        IEnumerable<long> GetApplicationKeysbyTemplateAndApplicationNumber(long templateKey, string applicationNumber);
        int CountSubmissions(long applicationKey);
        DataSet GetAllSubmissionsbyApplication(long applicationId);
        DataSet GetAllMetaNameValuesBySubKey(long submissionKey);
        DataSet GetEctdMetasBySubKeyAndMetaName(long submissionKey, string metadataName);
        DataSet GetAllDeletedMetasBySubKeyAndMetaName(long submissionKey, string metadataName);
        DataSet GetAllMetaDatasBySubmissionKey(long submissionKey);
        DataSet GetMappedPublicationsBySubKey(long submissionKey);
        DataSet GetSubPubMappingBySubKey(long submissionKey);
        DataSet GetSubmissionsInSubPubMappingContainingNoMetaData();
        DataSet GetSubmissionsNotInSubPubMapping();
        DataSet GetSubWithMDLastUpdatesAfterSpecificDateTime(DateTime lastUpdateTime);
        DataSet GetSubmissionsOfAnApplicationInSubPubMapping(long applicationKey);
        DataSet GetExplorerNotDefined(IEnumerable<string> names, long applicationKey);
        DataSet GetSequencesForReport(string applicationName);
        DataSet GetSequencesNotDeleteForReport(string applicationName);
        DataTable GetSequenceStatusForReport(string application, string sequence, long sequenceStatusKey);
        DataSet GetJPSequenceTrackingReport(string region, string application, string sequence);
        DataTable GetSequenceTrackingReport(string region, string application, string sequence);
        DataSet GetAllSubmissionsByApplicationIDReport(long applicationId);
        /// <summary>
        /// Unlike the string-based key lists elsewhere, this report takes its ids as a list of
        /// strings.
        /// </summary>
        DataSet GetAllSubmissionsByApplicationListIDReport(List<string> arr);
        DataSet GetAllSubmissionsReport();
        DataTable GetGrantedSubmissions(string userKeys, string applicationKeys);
        DataTable GetActiveSubmissionsFromApplicationList(string applicationKeys);
        DataSet GetAllSubmissionsOrderByApplicationSequenceForReport();
        IEnumerable<long> GetSubmissionKeysWithSubmissionType(IEnumerable<long> submissionKeys, string submissionTypeName, string submissionTypeValue);
        long AdjustSequenceNumber(long submissionKey, int sequenceNumber);
        long GetPrimarySubmissionId(long applicationKey, int sequenceNumber);
        DataSet GetActiveSubmissions();
        DataSet GetSubmissionByOwner(DateTime actionDate, DateTime endDate);
        DataSet GetSubmissions(long userKey, string listRegion, long hasPermission);
        /// <summary>
        /// isDetached is a long, not a bool, and the result is a long.
        /// </summary>
        long AttachDetachSubmision(long submissionKey, long isDetached);
        DataSet GetSubmissionIDByApplicationIDImport(long applicationId, long sequenceNumber);
        DataSet GetSubmissionByApplicationIncludeDeleted(long applicationId);
        long ResoreSubmission(long submissionKey);
        DataTable GetSubmissionInformation(long submissionKey);
        /// <summary>
        /// Takes two date ranges, each given as its own start and end.
        /// </summary>
        DataTable GetYearOverYearDashBoardReport(DateTime firstYearStart, DateTime firstYearEnd, DateTime secondYearStart, DateTime secondYearEnd);
    }
}
