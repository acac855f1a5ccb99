using System;
using System.Runtime.Serialization;
using System.Web;

namespace VELTATIA.TRS.WCF.DB.Objects
{
    [DataContract]
    public class CustomErrorDetail
    {
        /// <summary>
        /// Builds custom error message that can be passed as first argument to FaultException object. Next usage is
        /// throw new FaultException(<CustomErrorDetailReference>.ErrorString);
        /// </summary>
        public CustomErrorDetail(string errorInfo, string errorDetails)
        {
            ErrorInfo = errorInfo;
            ErrorDetails = errorDetails;
        }

        /// <summary>
        /// The setters are private, so the values are fixed once the constructor has run.
        /// </summary>
        [DataMember]
        public string ErrorInfo { get; private set; }

        [DataMember]
        public string ErrorDetails { get; private set; }

        [DataMember]
        public string ErrorString
        {
            get
            {
                // The two parts are joined with no separator, so any spacing or punctuation
                // between them has to be inside ErrorInfo or ErrorDetails.
                return String.Format("{0}{1}", ErrorInfo, ErrorDetails);
            }
            private set { }
        }


    }
}
