namespace VELTATIA.TRS.Common.Integration.Interface.Enum
{
    /// <summary>
    /// Which metadata a mapping template maps: the ICH metadata or the regional metadata.
    /// </summary>
    public enum MetaDataMappingType
    {
        Ich,
        RegionalOP
    }
}
