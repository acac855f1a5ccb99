/*
 * Builds a dossier's workflow report one page at a time. Each call rebuilds the whole ordered row
 * list from the region's eCTD manager statuses: the dossier row, then each granted sequence's row
 * followed by its section and document rows. It then cuts one page starting at the caller's
 * NextLeaf. Nothing is kept between calls, so the row order must be the same every time.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.DossierReview
{
    /// <summary>
    /// The workflow report of a dossier: one row for the dossier, one for each sequence and one for
    /// each section or document that has a workflow status, read a page at a time. The cursor
    /// (NextPage, NextLeaf, NextResult) of a result is sent back unchanged for the next page;
    /// NextPage 0 means the report is complete.
    /// </summary>
    public class DossierReviewReportBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DossierReviewReportBusiness));
        /// <summary>
        /// Used when the WorkflowReportPageSize setting is missing or not positive.
        /// </summary>
        private const int DefaultPageSize = 500;

        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName)
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            // The manager is resolved by a name built from the upper-cased region: "us" gives
            // "USEctdManager", and a null region gives plain "EctdManager".
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>((regionName ?? string.Empty).ToUpper() + "EctdManager", new List<object> { grantedObjectBusiness, CurrentUser });
        }

        private IDossierManagerBusiness CreateDossierManager()
        {
            var dossierDBAccess = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object> { dossierDBAccess, CurrentUser });
        }

        public WorkflowReportResult GetWorkflowReport(GetWorkflowReport model)
        {
            var pageSize = ViewerAppSettings.GetViewerConfigValue("WorkflowReportPageSize", DefaultPageSize);
            // A zero or negative size would make every page empty, so it falls back to 500.
            if (pageSize <= 0)
            {
                pageSize = DefaultPageSize;
            }

            // Only the sequences the user may open are reported; a requested sequence narrows them to one.
            var sequences = CreateDossierManager().GetGrantedAccessSubmissions(model.DossierKey, CurrentUser)
                .Select(s => s.SequenceNumber)
                .Where(s => string.IsNullOrEmpty(model.SequenceNumber) || string.Equals(s, model.SequenceNumber, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(s => s, new SemiNumericComparer())
                .ToList();

            // Statuses are keyed by the dossier key as text, by a sequence number, or by
            // "sequence#path" for sections and documents.
            var statuses = GetEctdManagerBusiness(model.Region).GetWorkflowStatusForReport(model.DossierKey);
            var rows = new List<WorkflowReport>();
            var dossierKey = model.DossierKey.ToString();
            if (statuses.TryGetValue(dossierKey, out var dossierStatus))
            {
                rows.Add(ToReport(dossierKey, dossierKey, string.Empty, WorkflowType.DOSSIER, dossierStatus));
            }

            // At dossier level only the dossier row can be reported.
            if (!model.IsDossierLevel)
            {
                foreach (var sequence in sequences)
                {
                    if (statuses.TryGetValue(sequence, out var sequenceStatus))
                    {
                        // Each sequence row comes before its own section rows. The "#" in the
                        // prefix test keeps sequence "0001" from taking the keys of "00011".
                        rows.Add(ToReport(sequence, sequence, sequence, WorkflowType.SUBMISSION, sequenceStatus));
                    }

                    // Sections and documents are keyed "sequence#path"; the title is the last part of the path.
                    foreach (var entry in statuses.Where(e => e.Key.StartsWith(sequence + "#", StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.Key, StringComparer.Ordinal))
                    {
                        var path = entry.Key.Substring(sequence.Length + 1);
                        // Example: key "0001#m1/eu/cover/" gives path "m1/eu/cover/" and title
                        // "cover". "&47;" becomes "/" only after the split, so it never splits the
                        // title.
                        var title = path.TrimEnd('/').Split('/').Last().Replace("&47;", "/");
                        // A missing or unknown type string is reported as SECTION.
                        var type = Enum.TryParse(entry.Value.Type, out WorkflowType parsedType) ? parsedType : WorkflowType.SECTION;
                        rows.Add(ToReport(entry.Key, title, sequence, type, entry.Value));
                    }
                }
            }

            // NextLeaf is the index of the first row not yet sent; NextResult counts the rows sent so far.
            var start = Math.Max(0, Math.Min(model.NextLeaf, rows.Count));
            // Example: with 1200 rows, page size 500 and NextLeaf 500, this call sends rows 500 to
            // 999 and returns NextLeaf 1000. The next call sends the last 200 rows with NextPage
            // 0. A NextLeaf past the end is clamped and yields an empty page.
            var page = rows.Skip(start).Take(pageSize).ToList();
            var next = start + page.Count;
            // NextSequences lists the distinct sequences of the rows still to come; dossier rows
            // carry an empty sequence and are left out.
            var result = new WorkflowReportResult
            {
                WorkflowReports = page,
                NextLeaf = next,
                NextResult = model.NextResult + page.Count,
                NextPage = next < rows.Count ? model.NextPage + 1 : 0,
                NextSequences = next < rows.Count ? string.Join(",", rows.Skip(next).Select(r => r.SequenceNumber).Where(s => !string.IsNullOrEmpty(s)).Distinct()) : string.Empty
            };

            if (Log.IsDebugEnabled)
            {
                // Guarded so the message is formatted only when debug logging is on.
                Log.DebugFormat("Workflow report of dossier {0}: rows {1} to {2} of {3}.", model.DossierKey, start, next, rows.Count);
            }

            return result;
        }

        private static WorkflowReport ToReport(string key, string title, string sequence, WorkflowType type, WorkflowStatus status)
        {
            // Key, title, sequence and type come from the caller; only the id, modifier and status
            // are taken from the workflow status.
            return new WorkflowReport
            {
                WorkflowStatusId = status.WorkflowStatusId,
                WorkflowKey = key,
                WorkflowTitle = title,
                SequenceNumber = sequence,
                ModifiedBy = status.ModifiedBy,
                WorkflowStatus = status.Status,
                WorkflowType = type
            };
        }
    }
}
