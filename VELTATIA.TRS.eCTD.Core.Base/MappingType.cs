namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// The MapType column of an attribute mapping. FromXML mappings take their value from the
    /// submission XML; they are left out when leaf values are written to DMS attributes.
    /// </summary>
    public enum MappingType : long
    {
        FromXML = 1
    }
}
