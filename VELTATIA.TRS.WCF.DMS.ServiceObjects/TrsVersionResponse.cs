/*
 * Reply listing TrsVersionInfo entries; Versions stays null until a caller assigns it.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Version;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
    public class TrsVersionResponse : ResponseBase
    {
        public IList<TrsVersionInfo> Versions { get; set; }
    }
}
