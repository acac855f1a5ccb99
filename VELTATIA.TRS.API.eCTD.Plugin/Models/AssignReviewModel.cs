namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A user offered for review assignment of a leaf, with the comment to send.
    /// </summary>
    public class AssignReviewModel
    {
        public long UserId { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string Comments { get; set; }
        public bool Checked { get; set; }
        public bool Enabled { get; set; }
    }
}
