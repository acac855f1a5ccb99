using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Region.DossierView.Logic.ContentSearch
{
    /// <summary>Full-text search over the leaves of the given sequences of an application.</summary>
    public interface IContentSearchOperation
    {
        List<SearchingContentResult> Search(EctdApplication app, List<string> sequences, EctdViewMode mode, string searchedContent, string langcode);
    }
}
