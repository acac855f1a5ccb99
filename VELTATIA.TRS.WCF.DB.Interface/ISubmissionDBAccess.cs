/*
 * Extends IRepository for EctdSubmission with the queries run over submissions. These cover
 * listings filtered by user, region or application, report feeds, and metadata lookups per
 * submission key. They also cover sub/pub mapping checks and queries bounded by dates. Most return
 * a DataSet or DataTable, and a few return keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ISubmissionDBAccess : IRepository<EctdSubmission>
    {
        /// <summary>
        /// Takes the old sequence number as well as the new one alongside the submission key, and
        /// the result is a bool rather than a key.
        /// </summary>
        bool UpdateSequenceNumber(long submissionKey, int newSequenceNumber, int oldSequenceNumber);
        /// <summary>
        /// GetSubmissions has two overloads: one with no filter, and one narrowed by a user key, a
        /// region list string and a long hasPermission value.
        /// </summary>
        DataSet GetSubmissions();
        DataSet GetActiveSubmissions();
        DataSet GetSubmissions(long userKey, string listRegion, long hasPermission);
        DataSet GetAllSubmissionsbyApplication(long applicationId);
        DataTable GetSequenceTrackingReport(string regional, string application, string sequence);
        DataSet GetAllSubmissionsOrderByApplicationSequenceForReport();
        DataSet GetAllSubmissionsByApplicationIDReport(long applicationId);
        /// <summary>
        /// Takes application ids as a List&lt;string&gt;, whereas GetGrantedSubmissions and
        /// GetActiveSubmissionsFromApplicationList take keys packed into one string.
        /// </summary>
        DataSet GetAllSubmissionsByApplicationListIDReport(List<string> arr);
        DataSet GetAllSubmissionsReport();
        DataSet GetSequencesForReport(string applicationName);
        DataSet GetSequencesNotDeleteForReport(string applicationName);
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
        DataTable GetGrantedSubmissions(string userKeys, string applicationKeys);
        DataTable GetActiveSubmissionsFromApplicationList(string applicationKeys);
        /// <summary>
        /// Filters the given submission keys by a pair of submission type name and value, and
        /// returns keys.
        /// </summary>
        IEnumerable<long> GetSubmissionKeysWithSubmissionType(IEnumerable<long> submissionKeys, string submissionTypeName, string submissionTypeValue);
        /// <summary>
        /// Returns a plain long rather than long?, unlike the inherited AddNew, Update and Delete.
        /// </summary>
        long GetPrimarySubmissionId(long applicationKey, int sequenceNumber);
        DataSet GetSubmissionIDByApplicationIDImport(long applicationId, long sequenceNumber);
        DataSet GetSubmissionByApplicationIncludeDeleted(long applicationId);
        DataSet GetSubmissionByOwner(DateTime actionDate, DateTime endDate);
        /// <summary>
        /// Takes two start and end pairs, one pair for each period being compared.
        /// </summary>
        DataTable GetYearOverYearDashBoardReport(DateTime firstYearStart, DateTime firstYearEnd, DateTime secondYearStart, DateTime secondYearEnd);
        long ResoreSubmission(long submissionKey);
        DataTable GetSubmissionInformation(long sequenceId);
    }
}
