namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Node groups (keys as text) whose metadata a client wants to update.
    /// </summary>
    public class CheckNodeGroupModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionId { get; set; }
        public string NodeGroupsId { get; set; }
    }
}
