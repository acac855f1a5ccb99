/*
 * Declares the lookups an integration caller uses: dossiers by application, region and either a
 * dossier type plus a sequence number or a submission number, and leaves by full path within a
 * given DMS source and object id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.Interface
{
    public interface ITRSIntegrationServiceBusiness
    {
        List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetDossiers(string applicationNumber, string regionName, string dossierType, string sequenceNumber);
        List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetDossiers(string applicationName, string regionName, string submissionNumber);
        List<Leaf> GetLeafByFullPath(string fullPath, string dmsSource, string dmsObjectId);
    }
}
