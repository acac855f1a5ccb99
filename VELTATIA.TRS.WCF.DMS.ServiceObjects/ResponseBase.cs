/*
 * Base for service replies: each reply starts out successful, and SetErrorMessage clears Success
 * and stores the error text.
 */
namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public abstract class ResponseBase
    {
        public string DmsRepositoryName { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }

        protected ResponseBase()
        {
            Success = true;
        }

        public void SetErrorMessage(string msg)
        {
            Success = false;
            Message = msg;
        }
    }
}
