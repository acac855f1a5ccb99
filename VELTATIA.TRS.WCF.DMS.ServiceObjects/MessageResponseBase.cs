/*
 * Base for message-contract replies: repository name, success flag and message all go as mandatory
 * SOAP headers.
 */
using System.ServiceModel;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    [MessageContract]
    public abstract class MessageResponseBase
    {
        [MessageHeader(MustUnderstand = true)]
        public string DmsRepositoryName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public bool Success { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Message { get; set; }

        /// <summary>
        /// Success starts true, so a reply counts as successful unless SetErrorMessage runs.
        /// </summary>
        protected MessageResponseBase()
        {
            Success = true;
        }

        /// <summary>
        /// Marks failure and stores msg in one call.
        /// </summary>
        public void SetErrorMessage(string msg)
        {
            Success = false;
            Message = msg;
        }
    }
}
