using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Exported to MEF as a WidgetItem, so the attributes alone make it discoverable. Title and
    /// Description carry keys rather than display text, and Tag groups it under #eCTDXPress. Name
    /// and Thumbnail share the same stem. It offers 30 records by default and at most 180. Adding
    /// it needs AUTO_JOB_SETUP, and IsMultipleWidget keeps the base value.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.Automation.Job.Title")]
    [ExportMetadata("Description", "Widget.Automation.Job.Title.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class AutomationJobTimeTaken : WidgetItem
    {
        #region Public Properties
        /// <summary>
        /// Name of widget
        /// </summary>
        public override string Name => "automation-job-time-taken";

        /// <summary>
        /// Product
        /// </summary>
        public override string Product => "Ectd";

        /// <summary>
        /// Authority
        /// </summary>
        public override string Authority => "Users";

        /// <summary>
        /// Default number of records
        /// </summary>
        public int DefaultRecords => 30;

        /// <summary>
        /// Maximum number of records
        /// </summary>
        public int MaximumRecords => 180;

        /// <summary>
        /// Dimension
        /// </summary>
        public WidgetDimensionModel Dimension =>
            new WidgetDimensionModel
            {
                Cols = 2,
                Rows = 1
            };

        /// <summary>
        /// Thumbnail
        /// </summary>
        public override string Thumbnail => "automation-job-time-taken.png";

        /// <summary>
        /// To indicate whether widget is visible or not
        /// </summary>
        public override bool IsVisible => true;

        /// <summary>
        /// The privilege required by the current user to add this widget. By default the user needs to be a system admin.
        /// </summary>
        public override AdminPrivileges Privilege => AdminPrivileges.AUTO_JOB_SETUP;


        #endregion
    }
}
