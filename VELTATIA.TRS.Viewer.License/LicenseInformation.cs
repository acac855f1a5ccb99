namespace VELTATIA.TRS.Viewer.License
{
    /// <summary>
    /// Plain holder of license details exposed through ILicenseManagement; nothing in this class
    /// fills it, so every property stays null unless a caller sets it.
    /// </summary>
    public class LicenseInformation
    {
        /// <summary>
        /// The user has registered this software
        /// </summary>
        public string RegisteredTo { get; set; }

        /// <summary>
        /// Software version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Product Version
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Product Name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// License Serial Number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Product Edition
        /// </summary>
        public string ProductEdition { get; set; }

        /// <summary>
        /// License file path
        /// </summary>
        public string LicensePath { get; set; }
    }
}
