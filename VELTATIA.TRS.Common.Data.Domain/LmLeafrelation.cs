/*
 * Relation from a source leaf to a target leaf. TargetLeafKey and ProductKey are nullable, so a
 * relation can exist without a target or a product, while SourceLeafKey cannot be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmLeafrelation
    {
        public long LeafRelationKey { get; set; } // LeafRelationKey (Primary key)
        public int? ProductKey { get; set; } // ProductKey
        public int Type { get; set; } // type
        public long LinkKey { get; set; } // LinkKey
        public long SourceLeafKey { get; set; } // SourceLeafKey
        public long? TargetLeafKey { get; set; } // TargetLeafKey
    }
}
