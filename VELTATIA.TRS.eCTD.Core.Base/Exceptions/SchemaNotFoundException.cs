/*
 * Exception whose message reports a schema, identified by name and version, as not found.
 */
using System;

namespace VELTATIA.TRS.eCTD.Core.Base.Exceptions
{
    public class SchemaNotFoundException : Exception
    {
        public SchemaNotFoundException(string name, string version)
            : base(string.Format("Schema ('{0}', '{1}') not found", name, version))
        {
        }
    }
}
