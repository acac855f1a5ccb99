namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    /// <summary>
    /// A SAS format read from a transport file.
    /// </summary>
    public class Format
    {
    }
}
