/*
 * Settings for the dossiers-processed-by-region widget, exported through MEF as a
 * MultiRecordsWidgetSettingModel. Its Records override makes XML serialization emit a Records
 * element.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    [XmlType("DossierProcessedByRegionWidgetSetting")]
    public class DossierProcessedByRegionWidgetSetting : MultiRecordsWidgetSettingModel
    {
        public override string RegistrationName => "dossiers-processed-by-region";

        [XmlElement("Records")]
        public override int Records { get; set; }
    }
}
