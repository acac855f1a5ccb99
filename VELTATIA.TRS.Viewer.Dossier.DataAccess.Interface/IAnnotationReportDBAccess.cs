/*
 * Reads annotation report data as tables, either by submission key and source paths or by
 * annotation group names.
 */
using System.Data;
using System.Linq;
using System;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface
{
    public interface IAnnotationReportDBAccess
    {
        DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string destSource);
        DataTable GetAnnos(string[] groupNames);
    }
}
