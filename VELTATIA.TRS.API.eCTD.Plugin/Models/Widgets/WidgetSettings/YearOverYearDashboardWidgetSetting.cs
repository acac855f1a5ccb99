/*
 * Settings for the year-over-year-dashboard widget, exported through MEF as a
 * MultiRecordsWidgetSettingModel. Records is overridden to serialize as a Records XML element.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    [XmlType("YearOverYearDashboardWidgetSetting")]
    public class YearOverYearDashboardWidgetSetting : MultiRecordsWidgetSettingModel
    {
        public override string RegistrationName => "year-over-year-dashboard";

        [XmlElement("Records")]
        public override int Records { get; set; }
    }
}
