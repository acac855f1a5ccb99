namespace VELTATIA.TRS.Common.Data.Interface
{
    /// <summary> The number of an application. </summary>
    public interface IApplicationNumber
    {
        bool IsValid { get; }
        long ToInt64();
    }
}
