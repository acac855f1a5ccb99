using System.Data;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;

namespace VELTATIA.TRS.Viewer.Dossier.Interface
{
    public interface IAnnotationManagerBusiness
    {
        DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string dmsSource2);
        DataTable GetAnnotations(string[] groupNames);
    }
}
