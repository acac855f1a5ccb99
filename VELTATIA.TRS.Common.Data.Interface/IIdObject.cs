namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> An object that carries a database ID. </summary>
    public interface IIdObject
    {
        long ID { get; set; }
    }
}
