/*
 * Outcome codes for splitting a document, numbered from 1, so a default zero matches no member.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
    public enum SplitDocumentConstants
    {
        NonPDFDocument = 1,
        Less1Pages,
        CannotSplit1Pages,
        AccessDenied,
        UserMappingsError,
        UserMappingsException,
        NA,
        /// <summary>
        /// Ok is 8, not zero, so success checks must compare against this member.
        /// </summary>
        Ok,
        PageNumberNotFound,
        DestinationPageValidRange,
        DestinationPageDuplicate,
        SomeBookmarksCorrupted,
        DocumentNoBookmark
    }
}
