namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Outcome of an administration call: its name is the ResultApi Status ("Success"), its value
    /// the import result code (1 for success).
    /// </summary>
    public enum ResultType
    {
        Success = 1
    }
}
