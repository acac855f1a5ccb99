/*
 * Named link group keyed by LinkgroupKey; hyperlinks join it through LmLinkrelationship.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmLinkgroup
    {
        public long LinkgroupKey { get; set; } // LinkgroupKey (Primary key)
        public string LinkgroupName { get; set; } // LinkgroupName (length: 255)
    }
}
