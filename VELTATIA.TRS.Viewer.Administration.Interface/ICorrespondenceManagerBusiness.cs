/*
 * Creates an ICorrespondence for a dossier given as the Dossier object, as its key, or as the
 * object together with sequence folders already listed from the DMS.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface ICorrespondenceManagerBusiness
    {
        ICorrespondence GetCorrespondenceInstance(Viewer.Entity.DossierView.Dossier dossier, List<DmsFolder> sequenceFolder);
        ICorrespondence GetCorrespondenceInstance(long dossierKey);
        ICorrespondence GetCorrespondenceInstance(Viewer.Entity.DossierView.Dossier dossier);
    }
}
