namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// A protected value that can be read back in clear.
    /// </summary>
    public interface ICryptographyData
    {
        string DecryptValue { get; }
    }
}
