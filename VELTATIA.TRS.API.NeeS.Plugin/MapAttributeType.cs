namespace VELTATIA.TRS.API.NeeS.Plugin
{
    /// <summary>
    /// Attribute mapping types of the publisher (velvovo_attrmapping.MapType): mappings of type 0 are
    /// read when a document is imported only, so the framework's metadata update leaves them out.
    /// </summary>
    public enum MapAttributeType
    {
        DocImport = 0
    }
}
