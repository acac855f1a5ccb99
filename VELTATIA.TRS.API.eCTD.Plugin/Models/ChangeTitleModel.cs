namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The new title a client asks for one leaf.
    /// </summary>
    public class ChangeTitleModel
    {
        public long ApplicationId { get; set; }
        public long Id { get; set; }
        public string NewName { get; set; }
    }
}
