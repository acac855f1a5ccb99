/*
 * Settings for the widget registered as viewer-caching-status. It is exported through MEF as a
 * MultiRecordsWidgetSettingModel, and Records is overridden so it serializes as a Records XML
 * element.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    [XmlType("CachingStatusWidgetSetting")]
    public class CachingStatusWidgetSetting : MultiRecordsWidgetSettingModel
    {
        public override string RegistrationName => "viewer-caching-status";

        [XmlElement("Records")]
        public override int Records { get; set; }
    }
}
