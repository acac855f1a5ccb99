/*
 * Upper-case column names for annotation rows, with separate ANNOTATION_DATA and
 * PRIVATE_ANNOT_DATA columns plus ISMIGRATE and DELETED.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmAnnotationColumn
    {
        public const string AnnotationKey = "ANNOTATION_KEY";
        public const string DocumentKey = "DOCUMENT_KEY";
        public const string Author = "AUTHOR";
        public const string Owner = "OWNER";
        public const string AnnotData = "ANNOTATION_DATA";
        /// <summary>
        /// The member name PrivateAnnotData differs from its value PRIVATE_ANNOT_DATA.
        /// </summary>
        public const string PrivateAnnotData = "PRIVATE_ANNOT_DATA";
        public const string IsMigrate = "ISMIGRATE";
        public const string Deleted = "DELETED";
    }
}
