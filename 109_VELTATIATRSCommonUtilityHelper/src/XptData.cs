namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
    /// <summary>
    /// The dataset of a SAS transport (XPT) file that observations belong to.
    /// </summary>
    public class XptData
    {
    }
}
