/*
 * An empty subclass, so ELNEREN folders behave exactly as the core FolderObject.
 */
namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class FolderObject : Core.Logic.FolderObject
    {
    }
}
