namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Constants of the comment business.
    /// </summary>
    public static class CommentConstants
    {
        /// <summary>
        /// Outcome of a comment action returned to the client with its message.
        /// </summary>
        public enum TrsCommentResult
        {
            Success,
            Normal,
            Error
        }
    }
}
