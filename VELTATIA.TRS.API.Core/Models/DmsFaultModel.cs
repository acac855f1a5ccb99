/*
 * DMS error code and message; ToString gives, for example, "ErrorCode: 5, Message: Not found".
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class DmsFaultModel
    {
        public int ErrorCode { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            return $"{nameof(ErrorCode)}: {ErrorCode}, {nameof(Message)}: {Message}";
        }
    }
}
