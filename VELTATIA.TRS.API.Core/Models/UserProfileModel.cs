namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// The profile fields a user edits; Type 1 is a TRS user, whose record the edit updates.
    /// </summary>
    public class UserProfileModel
    {
        public int Type { get; set; }
        public long UserKey { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public string Timezone { get; set; }
        public string DateTimeFormat { get; set; }
    }
}
