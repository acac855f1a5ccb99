/*
 * Printer option lists, each given an explicit value from 0 to 6.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public enum PrinterOptionDropDownType
    {
        XRXVersion = 0,
        JDFSchema = 1,
        XPIFDTDD = 2,
        HoleType = 3,
        TabWidth = 4,
        TabCut = 5,
        TabColor = 6
    }
}
