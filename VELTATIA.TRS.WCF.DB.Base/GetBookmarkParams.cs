namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Parameters to the GetBookMark methods.
    /// </summary>
    internal class GetBookmarkParams
    {
        /// <summary>
        /// Gets or sets the first parameter.
        /// </summary>
        public object param1 { get; set; }

        /// <summary>
        /// Gets or sets the second parameter.
        /// </summary>
        public object param2 { get; set; }
    }
}
