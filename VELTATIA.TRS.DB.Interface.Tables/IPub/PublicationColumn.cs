namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> PublicationColumn constants. </summary>
    public class PublicationColumn
    {
        /// <summary> Primary Key. </summary>
        public const string PublicationKey = "PublicationKey";
        /// <summary> Publication Name. </summary>
        public const string PublicationName = "PublicationName";
        /// <summary> Foregin Key in URIs_Ipub_PublicationType table. </summary>
        public const string PublicationTypeKey = "PublicationTypeKey";
        /// <summary> Volume Size. </summary>
        public const string VolumeSize = "VolumeSize";
        /// <summary> Foreign key Template. </summary>
        public const string MasterPageKey = "MasterPageKey";
        /// <summary> Foreign key Template. </summary>
        public const string CoverPageKey = "CoverPageKey";
        /// <summary> Foreign key Template. </summary>
        public const string NodeCoverPageKey = "NodeCoverPageKey";
        /// <summary> Foreign key Template. </summary>
        public const string TabKey = "TabKey";
        /// <summary> Publication Output Location. </summary>
        public const string OutputLocation = "OutputLocation";
        /// <summary> Publication Table Location. </summary>
        public const string TableLocation = "TOCLocation";
        /// <summary> CrossReference font.</summary>
        public const string XRefFont = "XRefFont";
        /// <summary> CrossReference Format String.</summary>
        public const string XRefFormatString = "XRefFormatString";
        /// <summary> CrossReference Pattern.</summary>
        public const string XRefPattern = "XRefPattern";
        /// <summary> CrossReference Margin.</summary>
        public const string XRefMargin = "XRefMargin";
        /// <summary> Paper Size.</summary>
        public const string PaperSize = "PaperSize";
        /// <summary> Options. </summary>
        public const string Options = "Options";
        /// <summary> Foreign key Template / Property. </summary>
        public const string PropertyKey = "PropertyKey";
        /// <summary> Printer Options. </summary>
        public const string PrinterOptions = "PrinterOptions";
    }
}
