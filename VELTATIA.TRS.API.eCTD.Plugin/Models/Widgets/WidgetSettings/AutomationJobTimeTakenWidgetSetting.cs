/*
 * Settings for the automation-job-time-taken widget, exported through MEF as a
 * MultiRecordsWidgetSettingModel. Records is overridden so the XML serializer writes it as a
 * Records element.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    [XmlType("AutomationJobTimeTakenWidgetSetting")]
    public class AutomationJobTimeTakenWidgetSetting : MultiRecordsWidgetSettingModel
    {
        [XmlElement("Records")]
        public override int Records { get; set; }

        public override string RegistrationName => "automation-job-time-taken";
    }
}
