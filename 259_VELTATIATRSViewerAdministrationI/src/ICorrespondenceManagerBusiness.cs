using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface ICorrespondenceManagerBusiness
    {
        ICorrespondence GetCorrespondenceInstance(Viewer.Entity.DossierView.Dossier dossier, List<DmsFolder> sequenceFolder);
        ICorrespondence GetCorrespondenceInstance(long dossierKey);
        ICorrespondence GetCorrespondenceInstance(Viewer.Entity.DossierView.Dossier dossier);
    }
}
