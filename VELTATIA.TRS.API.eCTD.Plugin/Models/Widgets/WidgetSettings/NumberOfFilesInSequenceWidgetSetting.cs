/*
 * Settings for the number-of-files-in-sequence widget, exported through MEF. Without an XmlType
 * attribute, XML serialization uses the class name as its type name.
 */
using VELTATIA.TRS.API.Core.Models;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.WidgetSettings
{
    [Export(typeof(MultiRecordsWidgetSettingModel))]
    public class NumberOfFilesInSequenceWidgetSetting : MultiRecordsWidgetSettingModel
    {
        public override string RegistrationName => "number-of-files-in-sequence";

        [XmlElement("Records")]
        public override int Records { get; set; }
    }
}
