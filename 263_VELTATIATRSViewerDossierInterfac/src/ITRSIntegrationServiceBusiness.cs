using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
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
