/*
 * Persists the gateway's submissions and their acknowledgement details, and reads gateway settings
 * from the configuration table. All statements bind unnamed values by position, so each list
 * follows its SQL's placeholder order. Submissions are inserted once, and afterwards only their
 * Status and LastUpdated change. Acknowledgements are keyed by submission id and acknowledgement
 * type, so saving one again overwrites the earlier row. Rows map to entities by column name,
 * submissions through ToSubmission.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;
using VELTATIA.TRS.Viewer.SubmissionGateway.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.SubmissionGateway.DataAccess
{
    /// <summary>
    /// The gateway's submissions in VWR_ESGNextGen_Submission and their acknowledgements in
    /// VWR_ESGNextGen_StatusDetail (one of an acknowledgement type a submission); the gateway
    /// account in its VWR_Config row.
    /// </summary>
    public class ESGNextGenDBAccess : GeneralDBAccess, IESGNextGenDBAccess
    {
        /// <summary>
        /// Queries append WHERE, ORDER BY and LIMIT to this unaliased text.
        /// </summary>
        private const string SELECT_SUBMISSION = "SELECT * FROM VWR_ESGNextGen_Submission";

        public ESGNextGenDBAccess()
        {
        }

        public ESGNextGenDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public long AddSubmission(ESGNextGenSubmission submission)
        {
            // RETURNING Id hands back the generated key as a one-row result, which is why the
            // insert runs through ExecuteQuery. The fifteen values follow the column list in
            // order.
            const string sql = "INSERT INTO VWR_ESGNextGen_Submission (CoreId, SubmissionKey, DossierKey, DossierName, SequenceNumbers, SubmissionType, Status, Center, Description, Region, " +
                               "SubmittedDate, LastUpdated, CreatedBy, UpdatingBy, TestSubmission) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?) RETURNING Id";
            var table = _dbAccess.ExecuteQuery(sql, new List<DbParameter>
            {
                P(submission.CoreId), P(submission.SubmissionKey), P(submission.DossierKey), P(submission.DossierName), P(submission.SequenceNumbers),
                P(submission.SubmissionType), P(submission.Status), P(submission.Center), P(submission.Description), P(submission.Region),
                P(submission.SubmittedDate), P(submission.LastUpdated), P(submission.CreatedBy), P(submission.UpdatingBy), P(submission.TestSubmission)
            });
            // Returns 0 when no row comes back. The submission object is not updated with the key,
            // so the caller must keep the return value.
            return table.Rows.Count == 0 ? 0 : Util.Db2Long(table.Rows[0][0]);
        }

        public List<ESGNextGenSubmission> GetSubmissions()
        {
            // Newest SubmittedDate first. Submissions with the same date are ordered with the
            // higher Id first.
            return _dbAccess.ExecuteQuery(SELECT_SUBMISSION + " ORDER BY SubmittedDate DESC, Id DESC").Rows.Cast<DataRow>().Select(ToSubmission).ToList();
        }

        public ESGNextGenSubmission GetSubmissionByCoreId(string coreId)
        {
            // If several rows share a CoreId, Id DESC with LIMIT 1 picks the one with the highest
            // Id. The method returns null when none matches.
            return _dbAccess.ExecuteQuery(SELECT_SUBMISSION + " WHERE CoreId = ? ORDER BY Id DESC LIMIT 1", new List<DbParameter> { P(coreId) })
                .Rows.Cast<DataRow>().Select(ToSubmission).FirstOrDefault();
        }

        public List<ESGNextGenStatusDetail> GetStatusDetails(long submissionGatewayId)
        {
            // Acknowledgements are sorted by the text of AckType, not by arrival time. An unknown
            // id gives an empty list.
            return _dbAccess.ExecuteQuery("SELECT * FROM VWR_ESGNextGen_StatusDetail WHERE SubmissionGatewayId = ? ORDER BY AckType", new List<DbParameter> { P(submissionGatewayId) })
                .Rows.Cast<DataRow>().Select(row => new ESGNextGenStatusDetail
                {
                    SubmissionGatewayId = Util.Db2Long(row["SubmissionGatewayId"]),
                    AckType = Util.Db2String(row["AckType"]),
                    Subject = Util.Db2String(row["Subject"]),
                    FromAddress = Util.Db2String(row["FromAddress"]),
                    ToAddress = Util.Db2String(row["ToAddress"]),
                    FileType = Util.Db2String(row["FileType"]),
                    FileCountIdentified = Util.Db2Int(row["FileCountIdentified"]),
                    FileCountReceived = Util.Db2Int(row["FileCountReceived"]),
                    TotalFileSize = Util.Db2String(row["TotalFileSize"]),
                    OriginationDateTime = Util.Db2Date(row["OriginationDateTime"]),
                    CenterReceiptDateTime = Util.Db2Date(row["CenterReceiptDateTime"]),
                    RawContentPath = Util.Db2String(row["RawContentPath"]),
                    CompanyName = Util.Db2String(row["CompanyName"])
                }).ToList();
        }

        /// <summary>Adds the acknowledgement, or replaces the submission's one of the same type.</summary>
        public bool SaveStatusDetail(ESGNextGenStatusDetail detail)
        {
            // The ON CONFLICT target requires a unique constraint or index on
            // (SubmissionGatewayId, AckType). On a clash, every other column takes the incoming
            // value from EXCLUDED. For example, saving type X twice for one submission leaves a
            // single row holding the second save's data.
            const string sql = "INSERT INTO VWR_ESGNextGen_StatusDetail (SubmissionGatewayId, AckType, Subject, FromAddress, ToAddress, FileType, FileCountIdentified, FileCountReceived, " +
                               "TotalFileSize, OriginationDateTime, CenterReceiptDateTime, RawContentPath, CompanyName) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?) " +
                               "ON CONFLICT (SubmissionGatewayId, AckType) DO UPDATE SET Subject = EXCLUDED.Subject, FromAddress = EXCLUDED.FromAddress, ToAddress = EXCLUDED.ToAddress, " +
                               "FileType = EXCLUDED.FileType, FileCountIdentified = EXCLUDED.FileCountIdentified, FileCountReceived = EXCLUDED.FileCountReceived, TotalFileSize = EXCLUDED.TotalFileSize, " +
                               "OriginationDateTime = EXCLUDED.OriginationDateTime, CenterReceiptDateTime = EXCLUDED.CenterReceiptDateTime, RawContentPath = EXCLUDED.RawContentPath, CompanyName = EXCLUDED.CompanyName";
            // True when a row was either inserted or updated.
            return _dbAccess.ExecuteNonQuery(sql, new List<DbParameter>
            {
                P(detail.SubmissionGatewayId), P(detail.AckType), P(detail.Subject), P(detail.FromAddress), P(detail.ToAddress), P(detail.FileType),
                P(detail.FileCountIdentified), P(detail.FileCountReceived), P(detail.TotalFileSize), P(detail.OriginationDateTime), P(detail.CenterReceiptDateTime),
                P(detail.RawContentPath), P(detail.CompanyName)
            }) > 0;
        }

        public bool UpdateStatus(long submissionGatewayId, string status, DateTime lastUpdated)
        {
            // False when no submission has that Id. Status is stored as free text.
            return _dbAccess.ExecuteNonQuery("UPDATE VWR_ESGNextGen_Submission SET Status = ?, LastUpdated = ? WHERE Id = ?",
                new List<DbParameter> { P(status), P(lastUpdated), P(submissionGatewayId) }) > 0;
        }

        public string GetConfigValue(string configEntry)
        {
            // Returns null only when no row has that ConfigEntry; the value of a found row goes
            // through Db2String.
            var table = _dbAccess.ExecuteQuery("SELECT ConfigValue FROM VWR_Config WHERE ConfigEntry = ?", new List<DbParameter> { P(configEntry) });
            return table.Rows.Count == 0 ? null : Util.Db2String(table.Rows[0][0]);
        }

        private static ESGNextGenSubmission ToSubmission(DataRow row)
        {
            // SubmittedDate is read as a plain date and LastUpdated as a nullable one. The column
            // names must match the table exactly.
            return new ESGNextGenSubmission
            {
                Id = Util.Db2Long(row["Id"]),
                CoreId = Util.Db2String(row["CoreId"]),
                SubmissionKey = Util.Db2Long(row["SubmissionKey"]),
                DossierKey = Util.Db2Long(row["DossierKey"]),
                DossierName = Util.Db2String(row["DossierName"]),
                SequenceNumbers = Util.Db2String(row["SequenceNumbers"]),
                SubmissionType = Util.Db2String(row["SubmissionType"]),
                Status = Util.Db2String(row["Status"]),
                Center = Util.Db2String(row["Center"]),
                Description = Util.Db2String(row["Description"]),
                Region = Util.Db2String(row["Region"]),
                SubmittedDate = Util.Db2Date(row["SubmittedDate"]),
                LastUpdated = Util.DbDateToNullableDate(row["LastUpdated"]),
                CreatedBy = Util.Db2String(row["CreatedBy"]),
                UpdatingBy = Util.Db2String(row["UpdatingBy"]),
                TestSubmission = Util.Db2Bool(row["TestSubmission"])
            };
        }

        private static DbParameter P(object value)
        {
            return new DbParameter { Value = value };
        }
    }
}
