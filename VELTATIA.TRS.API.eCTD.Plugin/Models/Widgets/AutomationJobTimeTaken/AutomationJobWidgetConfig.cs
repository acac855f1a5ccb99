/*
 * A static, mutable lookup shared by every user of this class that maps the int 12 to a display
 * label.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.AutomationJobTimeTaken
{
    public class AutomationJobWidgetConfig
    {
        public static Dictionary<int, string> SubmissionTypes = new Dictionary<int, string>
        {
            { 12, "Auto Building Submission"}
        };
    }
}
