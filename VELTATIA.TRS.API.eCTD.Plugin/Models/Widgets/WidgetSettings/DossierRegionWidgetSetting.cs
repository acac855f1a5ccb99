/*
 * Settings for the dossier-regions widget, exported through MEF as a
 * MultiRecordsWidgetSettingModel. Records is overridden so it serializes as a Records XML element.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    [XmlType("DossierRegionWidgetSetting")]
    public class DossierRegionWidgetSetting : MultiRecordsWidgetSettingModel
    {
        public override string RegistrationName => "dossier-regions";

        [XmlElement("Records")]
        public override int Records { get; set; }
    }
}
