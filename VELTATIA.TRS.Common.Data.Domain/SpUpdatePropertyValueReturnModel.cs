/*
 * Value row linked to its key through KeyId. TypeCode is an int here, where the Merge, Open and
 * Update value rows use long, so copying from those needs an explicit cast.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class SpUpdatePropertyValueReturnModel
    {
        public long Id { get; set; }
        public long KeyId { get; set; }
        public string Name { get; set; }
        public int TypeCode { get; set; }
        public string Value { get; set; }
    }
}
