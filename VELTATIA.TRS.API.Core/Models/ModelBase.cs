/*
 * Base for models, with a long Id, a nullable deletion marker and a nullable creation date.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class ModelBase
    {
        public long Id { get; set; }
        public int? IsDeleted { get; set; }
        public DateTime? CreatedDate { get; set; }
    }
}
