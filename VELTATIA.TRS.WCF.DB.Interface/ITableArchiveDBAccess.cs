/*
 * Declares archive operations for hyperlinks, bookmarks and annotations, each in three scopes:
 * deleted entries, one submission, or one publication.
 */
using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ITableArchiveDBAccess
    {
        /// <summary>
        /// Every method takes the acting username and returns a plain long; the submission and
        /// publication variants also take the key that bounds their scope.
        /// </summary>
        long ArchiveDeletedHyperlinks(string username);
        long ArchiveDeletedBookmarks(string username);
        long ArchiveDeletedAnnotations(string username);
        long ArchiveSubmissionHyperlinks(string username, long submissionKey);
        long ArchiveSubmissionBookmarks(string username, long submissionKey);
        long ArchiveSubmissionAnnotations(string username, long submissionKey);
        long ArchivePublicationHyperlinks(string username, long publicationKey);
        long ArchivePublicationBookmarks(string username, long publicationKey);
        long ArchivePublicationAnnotations(string username, long publicationKey);
    }
}
