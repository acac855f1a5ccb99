/*
 * Declares archiving of hyperlinks, bookmarks and annotations at three scopes: deleted rows by
 * user name only, one submission, or one publication. Each call takes the acting user name and
 * returns a long.
 */
using System;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBTableArchiveRepository : IDBAccess, IDisposable
    {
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
