using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.Core.Models.Widgets
{
    /// <summary>
    /// Exported to MEF as a WidgetItem. GeneralData is the JSON saved as a new instance's initial
    /// settings: IsShowAll true and Region "US". The doubled quotes are verbatim-string escapes,
    /// and the result must stay valid JSON. Records default to 7 with a maximum of 30. Adding it
    /// requires AUTO_JOB_SETUP.
    /// </summary>
    [Export(typeof(WidgetItem))]
    [ExportMetadata("Title", "Widget.Jobqueue.By.Region.Title")]
    [ExportMetadata("Description", "Widget.Jobqueue.By.Region.Description")]
    [ExportMetadata("Tag", "#eCTDXPress")]
    public class JobqueueByRegion : WidgetItem
    {
        #region Public Properties
        /// <summary>
        /// Name of widget
        /// </summary>
        public override string Name => "jobqueue-by-region";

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
        /// Default number of records
        /// </summary>
        public int DefaultRecords => 7;

        /// <summary>
        /// Maximum number of records
        /// </summary>
        public int MaximumRecords => 30;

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
        public override string Thumbnail => "jobqueue-by-region.png";

        /// <summary>
        /// Default widget data to be saved in database
        /// </summary>
        public string GeneralData => @"{""IsShowAll"":true,""Region"":""US""}";

        /// <summary>
        /// The privilege required by the current user to add this widget. By default the user needs to be a system admin.
        /// </summary>
        public override AdminPrivileges Privilege => AdminPrivileges.AUTO_JOB_SETUP;
        #endregion
    }
}
