namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A server whose log files can be read, by name and API address.
    /// </summary>
    public class ServerLogModel
    {
        public string Name { get; set; }
        public string APIUrl { get; set; }
    }
}
