/*
 * Settings for the top-application-types-take-long-time widget, exported through MEF as a
 * MultiRecordsWidgetSettingModel. Records is overridden so XML serialization writes it as a
 * Records element.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    [XmlType("TopApplicationTypesThatTakeLongTimeWidgetSetting")]
    public class TopApplicationTypesThatTakeLongTimeWidgetSetting : MultiRecordsWidgetSettingModel
    {
        public override string RegistrationName => "top-application-types-take-long-time";

        [XmlElement("Records")]
        public override int Records { get; set; }
    }
}
