/*
 * Contract for archiving tables of deleted items, of applications given by submission keys, or of
 * one publication. Three flags choose whether hyperlinks, bookmarks and annotations are included.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ITableArchiveService
    {
        List<long> ArchiveDeletedItem(bool archiveHyperlinks, bool archiveBookmarks, bool archiveAnnotations);
        IDictionary<long, List<long>> ArchiveApplicationWithSubmissionList(bool archiveHyperlinks, bool archiveBookmarks, bool archiveAnnotations, IList<long> submissionKeys);
        IDictionary<long, long> ArchivePublication(bool archiveHyperlinks, bool archiveBookmarks, bool archiveAnnotations, long publicationKey);
    }
}
