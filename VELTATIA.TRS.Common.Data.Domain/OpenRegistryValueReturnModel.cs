/*
 * Value row linked to its key through KeyId. TypeCode is a long code whose meaning is not defined
 * in this class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class OpenRegistryValueReturnModel
    {
        public long Id { get; set; }
        public long KeyId { get; set; }
        public string Name { get; set; }
        public long TypeCode { get; set; }
        public string Value { get; set; }
    }
}
