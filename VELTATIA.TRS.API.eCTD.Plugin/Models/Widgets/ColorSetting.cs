/*
 * Color entry with a name, a color value and two field names, all kept as strings.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets
{
    public class ColorSetting
    {
        public string Name { get; set; }
        public string ColorField { get; set; }
        public string Color { get; set; }
        public string Field { get; set; }
    }
}
