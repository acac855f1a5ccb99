namespace VELTATIA.TRS.Viewer.Entity.Report
{
    /// <summary>
    /// Entity of annotation custom info.
    /// </summary>
    public class VAnnoCustomInfo
    {
        /// <summary>
        /// Constructor without parameters.
        /// </summary>
        public VAnnoCustomInfo()
        {
            // Every string starts as empty, so callers can read these without null checks.
            this.ID = "";
            this.GroupName = "";
            this.CreateBy = "";
            this.Username = "";
            this.AppName = "";
            // The private flag is held as a string, not a bool, so comparisons must use the
            // expected text.
            this.IsPrivAnno = "";
        }

        /// <summary>
        /// ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Group Name.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Create By.
        /// </summary>
        public string CreateBy { get; set; }

        /// <summary>
        /// Username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// App Name.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Is Private.
        /// </summary>
        public string IsPrivAnno { get; set; }
    }
}
