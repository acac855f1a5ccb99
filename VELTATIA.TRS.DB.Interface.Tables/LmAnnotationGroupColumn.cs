/*
 * Upper-case key and name column strings for annotation groups.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmAnnotationGroupColumn
    {
        public const string AnnotationGroupKey = "ANNOTATIONGROUP_KEY";
        public const string AnnotationGroupName = "ANNOTATIONGROUP_NAME";
    }
}
