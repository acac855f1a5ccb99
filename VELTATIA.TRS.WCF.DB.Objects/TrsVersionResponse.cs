/*
 * Response that carries a list of TrsVersionInfo entries along with the inherited success flag and
 * message.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Version;

namespace VELTATIA.TRS.WCF.DB.Objects
{
    public class TrsVersionResponse : ResponseBase
    {
        public IList<TrsVersionInfo> Versions { get; set; }
    }
}
