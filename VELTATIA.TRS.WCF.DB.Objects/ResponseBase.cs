/*
 * Base for responses that hold a success flag, which starts true, and a message.
 */
namespace VELTATIA.TRS.WCF.DB.Objects
{
    public abstract class ResponseBase
    {
        public bool Success { get; set; }
        public string Message { get; set; }

        protected ResponseBase()
        {
            Success = true;
        }

        /// <summary>
        /// Marks the response as failed and keeps msg as its message.
        /// </summary>
        public void SetErrorMessage(string msg)
        {
            Success = false;
            Message = msg;
        }
    }
}
