/*
 * Reply carrying a string result; both constructors leave Success true through ResponseBase's
 * constructor.
 */
namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class StringResponse : ResponseBase
    {
        public string Result { get; set; }

        public StringResponse() { }

        public StringResponse(string res)
            : this()
        {
            Result = res;
        }
    }
}
