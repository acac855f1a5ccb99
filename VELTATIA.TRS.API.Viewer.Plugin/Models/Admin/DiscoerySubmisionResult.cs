namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    /// <summary>
    /// Members are numbered from zero in declared order, so SUCCESS is the default and reordering
    /// changes every number.
    /// </summary>
    public enum DiscoerySubmisionResult
    {
        /// <summary>
        /// SUCCESS
        /// </summary>
        SUCCESS,

        /// <summary>
        /// FAIL
        /// </summary>
        FAIL,

        /// <summary>
        /// NOTUPATED
        /// </summary>
        NOTUPATED,

        /// <summary>
        /// INVALID_CHECKSUM
        /// </summary>
        INVALID_CHECKSUM,

        /// <summary>
        /// INVALID_XML
        /// </summary>
        INVALID_XML,

        /// <summary>
        /// DTD_NOT_SUPPORTED
        /// </summary>
        DTD_NOT_SUPPORTED,

        /// <summary>
        /// INVALID_SEQUENCE_NUMBER
        /// </summary>
        INVALID_SEQUENCE_NUMBER,

        /// <summary>
        /// INVALID_M1
        /// </summary>
        INVALID_M1,
    }
}
