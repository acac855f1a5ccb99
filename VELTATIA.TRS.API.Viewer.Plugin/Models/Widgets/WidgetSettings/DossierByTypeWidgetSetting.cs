/*
 * Settings for the viewer-dossier-type widget, exported through MEF as a WidgetSettingModel and
 * serialized under the DossierByTypeWidgetSetting XML type name.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(WidgetSettingModel))]
    [XmlType("DossierByTypeWidgetSetting")]
    public class DossierByTypeWidgetSetting : WidgetSettingModel
    {
        public override string RegistrationName => "viewer-dossier-type";
    }
}
