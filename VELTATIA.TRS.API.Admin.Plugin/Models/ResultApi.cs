namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Result of an administration call: its status ("Success", "Warning" or "Error"), a code, a
    /// message for the user and the result itself.
    /// </summary>
    public class ResultApi
    {
        public string Status { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }
}
