namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// One argument of a formatted attribute: the attribute it reads, and its state on the client.
    /// </summary>
    public class FormatParameterModel
    {
        public string Attribute { get; set; }
        public FormatParameterState State { get; set; }
    }
}
