namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Attribute mapping types (velvovo_attrmapping.MapType); rows of type 2 apply to every type.
    /// </summary>
    public enum MapType
    {
        HighLevel = 1
    }
}
