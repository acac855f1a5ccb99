/*
 * Defines annotation reads that return DataTables, either by submission key and two source values
 * or by group names.
 */
using System.Data;

namespace VELTATIA.TRS.Viewer.Dossier.Interface
{
    public interface IAnnotationManagerBusiness
    {
        DataTable GetDataFromSourcePath(string submissionKey, string dmsSource, string dmsSource2);
        DataTable GetAnnotations(string[] groupNames);
    }
}
