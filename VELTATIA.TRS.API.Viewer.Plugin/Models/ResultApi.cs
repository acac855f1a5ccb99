/*
 * A general response envelope: a status flag, a numeric code, message text and an untyped result
 * object.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Models
{
    public class ResultApi
    {
        public bool Status { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }
}
