/*
 * Viewer sources such as trees, versions and PDF navigation, with OutlineTree as value 0.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Common
{
    public enum OpenSource
    {
        OutlineTree,
        NonOutlineTree,
        FolderStructureTree,
        Elneren,
        Correspondence,
        ViewVersions,
        PdfNavigation,
        ReviewTemplate
    }
}
