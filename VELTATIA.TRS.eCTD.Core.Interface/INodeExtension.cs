namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

    /// <summary>
    /// What a node group needs to open or create a node-extension below a folder: its title,
    /// folder name, sort order, metadata and the node it hangs under.
    /// </summary>
    public interface INodeExtension
    {
        string Title { get; }
        string FolderName { get; }
        double SortOrder { get; }
        INode Parent { get; }
        bool IsRegional { get; }
        string GetMetadataValue(string name);
    }
}
