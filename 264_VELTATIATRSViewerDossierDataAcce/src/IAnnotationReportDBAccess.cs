using System.Data;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface
{
    public interface IAnnotationReportDBAccess
    {
        DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string destSource);
        DataTable GetAnnos(string[] groupNames);
    }
}
