/*
 * Join columns pairing annotation keys with annotation group keys.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmAnnotationrelationshipColumn
    {
        public const string AnnotationKey = "ANNOTATION_KEY";
        public const string AnnotGroupKey = "ANNOTATIONGROUP_KEY";
    }
}
