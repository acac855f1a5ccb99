namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    /// <summary>
    /// Constains the values of the Document Statuses used
    /// through-out the TRS system
    /// </summary>
    public class DocumentStatusConstants
    {
        /// <summary>
        /// Draft - default Document Status
        /// </summary>
        public const string DRAFT = "DRAFT";

        /// <summary>
        /// Approved - used when changed to Approved status
        /// </summary>
        public const string APPROVED = "APPROVED";

        /// <summary>
        /// Rejected - used when changed to Rejected status
        /// </summary>
        public const string REJECTED = "REJECTED";

        /// <summary>
        /// Reviewed - used when changed to Reviewed status
        /// </summary>
        public const string REVIEWED = "REVIEWD";

        /// <summary>
        /// Obsolete - used when changed to Obsolete status
        /// </summary>
        public const string OBSOLETE = "OBSOLETE";

        /// <summary>
        /// Cancelled - used when changed to Cancelled status
        /// </summary>
        public const string CANCELLED = "CANCELLED";

        /// <summary>
        /// Undefined status
        /// </summary>
        public const string UNDEFINED = "UNDEFINED";

        ///<summary>
        ///Empty document status
        ///</summary>
        public const string EMPTY = "";

        ///<summary>
        ///Disabled Draft document status
        ///</summary>
        public const string DISABLEDDRAFT = "VELTATIA-TRS-DISABLEDDRAFT";

    }

}
