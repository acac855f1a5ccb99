namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary> SubPubMapping constants. </summary>
    public static class SubPubMappingColumn
    {
        /// <summary> Primary Key of the table. </summary>
        public const string SubPubMappingKey = "SubPubMappingKey";
        /// <summary> Foreign Key of Publication. </summary>
        public const string PublicationKey = "PublicationKey";
        /// <summary> Foreign Key of Submission. </summary>
        public const string SubmissionKey = "SubmissionKey";
        /// <summary> parent key of the node.</summary>
        public const string ParentKey = "ParentKey";
    }
}
