using VELTATIA.TRS.Common.Data.Interface.Enums;
namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for IFolderNode.
    /// </summary>
    public interface IFolderNode
    {
        /// <summary>
        /// Minimal read-only view of a folder node; Parent is the same narrow abstraction.
        /// </summary>
        ISchemaInfo SchemaInfo { get; }
        FolderType Type { get; }
        IFolderNode Parent { get; }
        string Name { get; }
        bool HasAttribute(string name);
    }
}
