/*
 * Review modes; unnumbered members follow Individual (0), so Accumulative is 1 and Cascading is 2.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public enum DossierReviewMode
    {
        Individual = 0,
        Accumulative,
        Cascading
    }
}
