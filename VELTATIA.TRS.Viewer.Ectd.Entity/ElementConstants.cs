/*
 * Shared name strings for the dtd version, schema version and value entries.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public class ElementConstants
    {
       public const string DTD_VERSION = "dtd-version";
       public const string SCHEMA_VERSION = "schema-version";
       public const string VALUE = "value";
    }
}
