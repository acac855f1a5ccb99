namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> VolumeColumn constants. </summary>
    public class VolumeColumn
    {
        /// <summary> Primary Key. </summary>
        public const string VolumeKey = "VolumeKey";
        /// <summary> Volume Name. </summary>
        public const string VolumeName = "VolumeName";
        ///  <summary> Foreign Key of Publication. </summary>
        public const string PublicationKey = "PublicationKey";
        /// <summary> Volume Locked or not. </summary>
        public const string IsLocked = "IsLocked";
        /// <summary> Foreign key Template. </summary>
        public const string CoverPageKey = "CoverPageKey";
        /// <summary> Foreign key Template. </summary>
        public const string MasterPageKey = "MasterPageKey";
        /// <summary> Foreign key Template. </summary>
        public const string MasterPageType = "MasterPageType";
        /// <summary> Output Location. </summary>
        public const string OutputLocation = "OutputLocation";
        /// <summary> Output Object Key. </summary>
        public const string OutputObjectKey = "OutputObjectKey";
        /// <summary> SortOrder. </summary>
        public const string SortOrder = "SortOrder";
        /// <summary> Printer Output File Key. </summary>
        public const string PrinterOutputFileKey = "PrinterOutputFileKey";
        /// <summary> Pdf Version. </summary>
        public const string OutputPDFVersion = "OutputPDFVersion";
    }
}
