using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Exported to MEF as a WidgetItem on a 3x1 grid. It shows 6 records by default and at most 12.
    /// The summary on DefaultRecords repeats the number, so update both together. It requires
    /// AUTO_JOB_SETUP rather than the base privilege. DefaultRecords, MaximumRecords and Dimension
    /// are not overrides, so WidgetItem itself does not declare them.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.Submission.By.Month.Title")]
    [ExportMetadata("Description", "Widget.Submission.By.Month.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class SubmissionByMonth : WidgetItem
    {
        #region Public Properties
        /// <summary>
        /// Name of widget
        /// </summary>
        public override string Name => "submission-by-month";

        /// <summary>
        /// Product
        /// </summary>
        public override string Product => "Ectd";

        /// <summary>
        /// Authority
        /// </summary>
        public override string Authority => "Users";

        /// <summary>
        /// To indicate whether widget is visible or not
        /// </summary>
        public override bool IsVisible => true;

        /// <summary>
        /// To indicate if widget is multiple widget
        /// </summary>
        public override bool IsMultipleWidget => false;

        /// <summary>
        /// Default number of records is 6
        /// </summary>
        public int DefaultRecords => 6;

        /// <summary>
        /// Maximum number of records
        /// </summary>
        public int MaximumRecords => 12;

        /// <summary>
        /// Dimension
        /// </summary>
        public WidgetDimensionModel Dimension =>
            new WidgetDimensionModel
            {
                Cols = 3,
                Rows = 1
            };

        /// <summary>
        /// Thumbnail
        /// </summary>
        public override string Thumbnail => "submission-by-month.png";

        /// <summary>
        /// The privilege required by the current user to add this widget. By default the user needs to be a system admin.
        /// </summary>
        public override AdminPrivileges Privilege => AdminPrivileges.AUTO_JOB_SETUP;
        #endregion


    }
}
