/*
 * Settings for the viewer-region-type-dossier widget, exported through MEF as a WidgetSettingModel
 * and serialized under the DossierByRegionWidgetSetting XML type name.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(WidgetSettingModel))]
    [XmlType("DossierByRegionWidgetSetting")]
    public class DossierByRegionWidgetSetting : WidgetSettingModel
    {
        public override string RegistrationName => "viewer-region-type-dossier";
    }
}
