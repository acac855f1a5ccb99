/*
 * Serves a content search for an EAEU application by storing the application and then handing the
 * rest of the work to the inherited DoSearch.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Region.DossierView.Logic.ContentSearch;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    public class EAEUSearchOperation : AbsEAEUSearchOperation, IContentSearchOperation
    {
        public EAEUSearchOperation()
        {
        }

        public List<SearchingContentResult> Search(EctdApplication app, List<string> sequences, EctdViewMode mode,
            string searchedContent, string langcode)
        {
            // The application is assigned first and only then is DoSearch called. The field keeps
            // this application after the call, so the instance carries state from one search to
            // the next.
            _eCTDApplication = app;
            return DoSearch(sequences, mode, searchedContent, langcode);
        }
    }
}
