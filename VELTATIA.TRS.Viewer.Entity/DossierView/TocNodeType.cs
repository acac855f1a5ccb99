/*
 * Table-of-contents node kinds, numbered 0 to 12 with no gaps; Species (0) is the value of an
 * unset field.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public enum TocNodeType
    {
        Species = 0,
        DocumentType = 1,
        Route = 2,
        GroupOrder = 3,
        SiteId = 4,
        GroupTitle = 5,
        Duration = 6,
        TypeOfControl = 7,
        Indication = 8,
        ModuleChapterOrSection = 9,
        ModuleIndex = 10,
        OptionalEctdModule = 11,
        RouteOfAdmin = 12
    }
}
