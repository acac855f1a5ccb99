using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using System.Data;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    /// <summary>
    /// Thin pass-through to the annotation report data access; it adds no checks or error handling,
    /// so data layer exceptions reach the caller unchanged.
    /// </summary>
    public class AnnotationManagerBusiness : IAnnotationManagerBusiness
    {
        private IAnnotationReportDBAccess _dbAccess = null;

        public AnnotationManagerBusiness(IAnnotationReportDBAccess dbAccess)
        {
            this._dbAccess = dbAccess;
        }

        /// <summary>
        /// Get data source.
        /// </summary>
        /// <param name="submissionKey">the submission key</param>
        /// <returns></returns>
        public DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string dmsSource2)
        {
           // All three arguments are passed on unchanged; no validation happens here.
           return this._dbAccess.GetDataFromSourcePath(submissionKey, dmsSource, dmsSource2);
        }

        /// <summary>
        /// Get the list of annotation by group names.
        /// </summary>
        /// <returns></returns>
        public DataTable GetAnnotations(string[] groupNames)
        {
            return this._dbAccess.GetAnnos(groupNames);
        }
    }
}
