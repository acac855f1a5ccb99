/*
 * Builds the "my review" widget list. It loads the user's review rows through IMyReviewDbAccess
 * and maps each row to MyReviewViewModelDb. Rows whose dossier the user can no longer open,
 * according to IUserManagementService, are dropped, and the rest are sorted and projected to
 * MyReviewViewModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The review comments assigned to the signed-in viewer user, newest first, for the "my review"
    /// widget; only those of dossiers the user may still open.
    /// </summary>
    public class MyReviewWidgetBusiness : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MyReviewWidgetBusiness));

        public async Task<List<MyReviewViewModel>> GetWidgetMyReviewData()
        {
            // Without a signed-in user with a positive ID, the database is not queried and the
            // list is empty.
            if (CurrentUser == null || CurrentUser.ID <= 0)
            {
                return new List<MyReviewViewModel>();
            }

            DataTable table;
            // The data access object is disposed in the finally block even when the query throws;
            // the exception itself still reaches the caller.
            var dbAccess = DIContainerAccess.Instance.Resolve<IMyReviewDbAccess>();
            try
            {
                table = dbAccess.GetWidgetMyReview(CurrentUser.ID);
            }
            finally
            {
                (dbAccess as IDisposable)?.Dispose();
            }

            var userManagement = DIContainerAccess.Instance.Resolve<IUserManagementService>();
            // A null table counts as no rows. DBNull in a text column becomes an empty string,
            // while DBNull in a numeric or date column makes Convert throw.
            var reviews = (table?.AsEnumerable() ?? Enumerable.Empty<DataRow>())
                .Select(row => new MyReviewViewModelDb
                {
                    CommentKey = Convert.ToInt64(row["CommentKey"]),
                    Subject = Convert.ToString(row["Subject"]),
                    Documment = Convert.ToString(row["Documment"]),
                    CommentStatus = Convert.ToInt32(row["CommentStatus"]),
                    DossierKey = Convert.ToInt64(row["DossierKey"]),
                    DossierName = Convert.ToString(row["DossierName"]),
                    ArchiveType = Convert.ToString(row["ArchiveType"]),
                    SequenceNumber = Convert.ToString(row["SequenceNumber"]),
                    CreationDate = Convert.ToDateTime(row["CreationDate"])
                })
                .ToList();

            // Each dossier's access right is asked once, however many reviews it has.
            var granted = reviews.Select(r => r.DossierKey).Distinct()
                .Where(key => userManagement.HasAccessRightToDossier(CurrentUser.ID, key))
                .ToHashSet();
            if (Log.IsDebugEnabled) Log.DebugFormat("{0} of {1} reviews of user {2} are in dossiers it may open", reviews.Count(r => granted.Contains(r.DossierKey)), reviews.Count, CurrentUser.ID);

            // All the work above is synchronous, so the returned task is already complete. Status
            // carries the numeric status as text, e.g. 2 becomes "2".
            return await Task.FromResult(reviews
                .Where(r => granted.Contains(r.DossierKey))
                .OrderByDescending(r => r.CreationDate)
                .Select(r => new MyReviewViewModel
                {
                    Key = r.CommentKey,
                    Subject = r.Subject,
                    Documment = r.Documment,
                    Status = r.CommentStatus.ToString(),
                    DossierKey = r.DossierKey,
                    DossierName = r.DossierName,
                    ArchiveType = r.ArchiveType,
                    SequenceNumber = r.SequenceNumber,
                    CreatedDate = r.CreationDate
                })
                .ToList());
        }
    }
}
