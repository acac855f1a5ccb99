namespace VELTATIA.TRS.eCTD.Core.Interface
{
    /// <summary>
    /// Loads the children of a dossier tree node on demand; the node is the caller's own tree node type.
    /// </summary>
    public interface IApplicationControllerService
    {
        void LoadFolder(object treeNode, bool forceReload, bool expand);
    }
}
