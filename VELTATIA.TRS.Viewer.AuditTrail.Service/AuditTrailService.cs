/*
 * Add and the paged report each resolve a new IAuditTrailDBAccess from the DI container with the
 * single argument false. Both log and rethrow any failure, and both call
 * ProcessServiceOperationCompleted in finally whether or not they failed. The DMS side is
 * separate: GetDmsFilePath finds a document's path and object id, BindAllAuditTrailInfo reads its
 * DMS rows, and the two filters split those rows into copies. Descriptions are read from the file
 * at most once and shared by every instance.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess;
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Viewer.AuditTrail.Service.Impl
{
    /// <summary>
    /// Writes and reads the viewer's audit trail. The description format of an action comes from
    /// the audit trail description file (description elements with name and value; the name is
    /// matched without leading dots and case), read once a process. A stored document's audit
    /// trail is the one its DMS keeps (VWR_DmsAuditTrail, by repository and object id): events
    /// named "dm_..." are the DMS's own (system generated), the other events that set a new
    /// status are status changes.
    /// </summary>
    public class AuditTrailService : BaseService, IAuditTrailService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazy runs LoadDescriptions on the first GetConfiguration and keeps its result, even an
        /// empty one, so a changed or newly added file is not seen until the process restarts.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> Descriptions = new Lazy<Dictionary<string, string>>(LoadDescriptions);

        public int Add(AuditTrailEntity auditTrail)
        {
            try
            {
                // Only a missing time is filled, with the server's local time; a time the caller
                // set is kept.
                if (auditTrail.AuditDateTime == null)
                {
                    auditTrail.AuditDateTime = DateTime.Now;
                }
                if (string.IsNullOrEmpty(auditTrail.UserName))
                {
                    // With no current user the name stays null.
                    auditTrail.UserName = CurrentUser?.Name;
                }
                return (int)CreateDBAccess().Add(auditTrail);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot add the audit trail entry.", ex);
                throw;
            }
            finally
            {
                // Runs after a successful add and after the rethrow alike.
                ProcessServiceOperationCompleted();
            }
        }

        public string GetConfiguration(string action)
        {
            // Normalized the same way as the file's names, so "..View.Open" and "view.open" find
            // the same entry; a null or unknown action gives an empty string.
            var key = (action ?? string.Empty).TrimStart('.').ToLowerInvariant();
            return Descriptions.Value.TryGetValue(key, out var description) ? description : string.Empty;
        }

        public AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition)
        {
            try
            {
                return CreateDBAccess().GetAuditTrailRecordByPaging(condition);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get the audit trail report.", ex);
                throw;
            }
            finally
            {
                ProcessServiceOperationCompleted();
            }
        }

        public string GetDmsFilePath(EctdApplication application, string leafId, string sequenceNumber)
        {
            var submissions = application?.Submissions;
            if (submissions == null || string.IsNullOrEmpty(leafId))
            {
                return string.Empty;
            }
            // The leaf of the sequence first, then the same leaf in any other sequence.
            var leaf = !string.IsNullOrEmpty(sequenceNumber) && submissions.ContainsKey(sequenceNumber)
                ? submissions[sequenceNumber]?.AllNodeContent?.GetLeafContent(leafId)
                : null;
            // Example: when sequence 0003 is absent or gives no leaf, the first submission in the
            // dictionary's enumeration whose lookup is not null is used; with none, the result is
            // empty.
            leaf = leaf ?? submissions.Values.Select(s => s?.AllNodeContent?.GetLeafContent(leafId)).FirstOrDefault(l => l != null);
            return leaf?.FullPath ?? string.Empty;
        }

        public string GetDmsFilePath(EctdApplication application, string dmsObjectId, string leafId, string sequenceNumber, string selectedNodePath, bool isEctdApplication, DmsCredential dmsCredential)
        {
            // A non-eCTD document's path is the selected node path as given.
            var path = isEctdApplication ? GetDmsFilePath(application, leafId, sequenceNumber) : selectedNodePath;
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            // The check runs before any object id lookup, so no id is looked up for a path the
            // credential cannot reach; the plain Exception carries text meant for the user.
            if (!DmsAccessUtil.CanAccessVolume(dmsCredential, path))
            {
                throw new Exception("The current user’s mapping does not have the permission to access the document and its feature 'Audit Trail' or source document no longer exists. Please contact the Administrator.");
            }
            // A known object id skips the lookup by path.
            var objectId = string.IsNullOrEmpty(dmsObjectId) ? DmsAccessUtil.GetFileObjectID(path, dmsCredential) : dmsObjectId;
            // Example: path "/a/b.pdf" with id "42" gives "/a/b.pdf|42".
            return path + "|" + objectId;
        }

        public List<Property> GetDmsProperties(string fullPath, IDmsMetaRepository dmsMetaRepository)
        {
            return DmsAccessUtil.GetDmsProperties(fullPath, dmsMetaRepository);
        }

        public DataTable BindAllAuditTrailInfo(string objectId, long repositoryKey, DmsCredential dmsCredential)
        {
            try
            {
                // A directly created data access, not one from the container, is disposed after
                // the query; this method does not call ProcessServiceOperationCompleted.
                using (var dbAccess = new AuditTrailDBAccess())
                {
                    return dbAccess.GetDmsAuditTrail(objectId, repositoryKey);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get the DMS audit trail of " + objectId + ".", ex);
                throw;
            }
        }

        public DataTable GetChangeStatusAuditTrail(DataTable auditTrail)
        {
            // Convert.ToString turns a DBNull new_status into an empty string, so such rows are
            // left out.
            return Select(auditTrail, row => !IsSystemGenerated(row) && !string.IsNullOrEmpty(Convert.ToString(row["new_status"])));
        }

        public DataTable GetSystemGeneratedAuditTrail(DataTable auditTrail)
        {
            return Select(auditTrail, IsSystemGenerated);
        }

        private static bool IsSystemGenerated(DataRow row)
        {
            // Case-insensitive: "DM_checkin" counts as system generated, while a DBNull event name
            // becomes empty and does not.
            return Convert.ToString(row["event_name"]).StartsWith("dm_", StringComparison.OrdinalIgnoreCase);
        }

        private static DataTable Select(DataTable auditTrail, Func<DataRow, bool> predicate)
        {
            // Clone copies the columns and constraints but no rows, so the caller's table is left
            // as it was.
            var selected = auditTrail.Clone();
            // The selected rows are the caller's to change (it shows their times in the user's zone).
            foreach (DataColumn column in selected.Columns)
            {
                column.ReadOnly = false;
            }
            foreach (var row in auditTrail.Rows.Cast<DataRow>().Where(predicate))
            {
                // ImportRow copies the values and the row state into the new table.
                selected.ImportRow(row);
            }
            return selected;
        }

        private static IAuditTrailDBAccess CreateDBAccess()
        {
            return DIContainerAccess.Instance.Resolve<IAuditTrailDBAccess>(new List<object> { false });
        }

        private static Dictionary<string, string> LoadDescriptions()
        {
            var descriptions = new Dictionary<string, string>();
            var path = TemplatePath.AuditTrailDescriptionFormatConfigPath;
            if (!File.Exists(path))
            {
                Log.WarnFormat("No audit trail description file at {0}", path);
                return descriptions;
            }
            try
            {
                foreach (var element in XDocument.Load(path).Descendants("description"))
                {
                    var key = (element.Attribute("name")?.Value ?? string.Empty).TrimStart('.').ToLowerInvariant();
                    // An element without a name is skipped.
                    if (key.Length > 0)
                    {
                        // A name met twice keeps its last value; a missing value attribute maps to
                        // an empty string.
                        descriptions[key] = element.Attribute("value")?.Value ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so a file that cannot be parsed leaves the
                // dictionary empty or holding only what was read before the failure, and the
                // missing descriptions come back empty.
                Log.Error("The audit trail description file cannot be read.", ex);
            }
            return descriptions;
        }
    }
}
