namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> A node of an application tree (folder or leaf). </summary>
    public interface INodeObject : INamedObject
    {
    }
}
