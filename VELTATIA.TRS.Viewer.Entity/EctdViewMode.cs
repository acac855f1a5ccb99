/*
 * eCTD view modes; CumulativeView (0) is the value of an unset field.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum EctdViewMode
    {
        CumulativeView = 0,
        CurrentView = 1,
        SingleView = 2,
        REVISIONSONLY = 3
    }
}
