/*
 * Reply carrying a stream result; the one-argument constructor chains to the default one, so
 * Success starts true.
 */
using System.IO;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class StreamResponse : ResponseBase
    {
        public Stream Result { get; set; }

        public StreamResponse() { }

        public StreamResponse(Stream res)
            : this()
        {
            Result = res;
        }
    }
}
