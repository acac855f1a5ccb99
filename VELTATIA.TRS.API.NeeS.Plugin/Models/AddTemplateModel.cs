namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Identifies a template file, either through the DMS triple or through FullPath.
    /// </summary>
    public class AddTemplateModel
    {
        /// <summary>
        /// Used for a dms file and matched the Driver property from IDmsFile
        /// </summary>
        public string Driver { get; set; }
        /// <summary>
        /// Used for a dms file and matched the Volume property from IDmsFile
        /// </summary>
        public string Volume { get; set; }
        /// <summary>
        /// Used for a dms file and matched the ObjectID property from IDmsFile
        /// </summary>
        public string ObjectID { get; set; }
        // Use both for shared file idms 
        public string FullPath { get; set; }
        /// <summary>
        /// Content type of the template file.
        /// </summary>
        public string ContentType { get; set; }
    }
}
