/*
 * Row height rules for a Word table; the wd names alias the plain three.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    public enum WordTableRowHeightRule
    {
        Exact, AtLeast, Auto,
        wdRowHeightAbsolute = Exact,
        wdRowHeightAtLeast = AtLeast,
        wdRowHeightAuto = Auto
    }
}
