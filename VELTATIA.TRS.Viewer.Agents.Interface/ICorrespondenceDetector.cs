/*
 * Tells whether correspondence exists, either from the settings alone or for a dossier with its
 * already listed sequence folders and the settings.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;

namespace VELTATIA.TRS.Viewer.Agents.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public interface ICorrespondenceDetector
    {
        bool HasCorrespondence(List<CorrespondenceSetting> correspondenceSettings);
        bool HasCorrespondence(Dossier dossier, List<DmsFolder> sequenceFolder, List<CorrespondenceSetting> correspondenceSettings);
    }
}
