/*
 * Folder kinds; Application is 0, so an unset field reads as Application, not None (2).
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum FolderType
    {
        Application = 0,
        Submission = 1,
        None = 2,
        NodeExtension = 3,
        Backbone = 4,
        Folder = 5
    };
}
