namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> TabColumn constants. </summary>
    public class TabColumn
    {
        /// <summary> Primary Key. </summary>
        public const string TabKey = "TabKey";
        /// <summary> Foreign key Template. </summary>
        public const string TabTemplateKey = "TabTemplateKey";
        /// <summary> Foreign key Template. </summary>
        public const string MasterPageKey = "MasterPageKey";
        /// <summary> Indicates whether page's vertical orientation should be "face-out" or not. </summary>
        public const string IsFaceOut = "IsFaceOut";
        /// <summary> Indicates whether page's Volume field should take on the node numbering style.</summary>
        public const string UseNodeNumber = "UseNodeNumber";
    }
}
