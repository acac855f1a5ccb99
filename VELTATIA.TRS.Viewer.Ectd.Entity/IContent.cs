/*
 * Contract for tree content items: each one carries its submission, its parent's full tree path, a
 * sort order, a title and description titles.
 */
using VELTATIA.TRS.Viewer.Entity;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public interface IContent
    {
        Submission Submission { get; set; }

        string TreeParentFullPath { get; set; }

        string SortOrder { get; set; }

        string Title { get; set; }

        List<DescriptionTitle> DescriptionTitle { get; set; }
    }
}
