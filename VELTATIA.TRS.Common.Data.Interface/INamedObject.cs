namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> An object with an ID, a name and a description. </summary>
    public interface INamedObject : IIdObject
    {
        string Name { get; set; }
        string Description { get; set; }
    }
}
