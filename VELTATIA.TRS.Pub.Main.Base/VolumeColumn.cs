namespace VELTATIA.TRS.Pub.Main.Base
{
    /// <summary>
    /// Volume column constant file
    /// </summary>
    public class VolumeColumn
    {
        /// <summary>
        /// public constant string 
        /// </summary>
        public const string VolumeKey = "VolumeKey";

        /// <summary>
        /// public constant string 
        /// </summary>
        public const string VolumeName = "VolumeName";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string PublicationKey = "PublicationKey";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string IsLocked = "IsLocked";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string CoverPageKey = "CoverPageKey";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string MasterPageKey = "MasterPageKey";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string MasterPageType = "MasterPageType";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string OutputLocation = "OutputLocation";
        
        /// <summary>
        ///  public constant string
        /// </summary>
        public const string OutputObjectKey = "OutputObjectKey";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string SortOrder = "SortOrder";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string PrinterOutputFileKey = "PrinterOutputFileKey";

        /// <summary>
        ///  public constant string
        /// </summary>
        public const string OutputPDFVersion = "OutputPDFVersion";
    }
}
