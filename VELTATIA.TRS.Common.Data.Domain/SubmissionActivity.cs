namespace VELTATIA.TRS.Common.Data.Domain
{
    using System;

    /// <summary>
    /// Records who last acted on a submission and when; LastActivityDate is not nullable, so it
    /// must be set before use.
    /// </summary>
    public class SubmissionActivity
    {
        public long SubmissionKey { get; set; }
        public string UserName { get; set; }                // - User Name
        public DateTime LastActivityDate { get; set; }      // - Last Date Activity was recieved
        public string DisplayedName { get; set; }
    }   // End Class
}
