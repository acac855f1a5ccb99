/*
 * Table-generation exception whose Message wraps the given text in fixed wording and, when there
 * is an inner exception, adds that exception's full ToString output.
 */
using System;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions
{
    public class VELVOVOPublisherTableException : Exception
    {
        public VELVOVOPublisherTableException(string msg)
            : base(msg) { }

        public VELVOVOPublisherTableException(string msg, Exception ex)
            : base(msg, ex) { }

        /// <summary>
        /// The result is the fixed text, a newline in place of {0}, then base.Message; with an
        /// inner exception it continues with a newline, "Exception: " and the inner exception's
        /// details.
        /// </summary>
        public override string Message
        {
            get
            {
                string message = "An error has occurred while generating tables.";
                message += "Table Generation has failed.{0} Message: {1}";
                message = string.Format(message, System.Environment.NewLine, base.Message);
                if (this.InnerException != null)
                {
                    message += string.Format("{0}Exception: {1}", System.Environment.NewLine, this.InnerException.ToString());
                    return message;
                }
                else
                    return message;
            }
        }
    }
}
