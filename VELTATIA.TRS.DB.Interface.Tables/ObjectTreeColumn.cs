/*
 * Upper-case column names for object tree rows, with a parent key and type, a child key and type,
 * and INFO and OBJECTSTATUS columns.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ObjectTreeColumn
    {
        public const string ObjectKey = "OBJECTKEY";
        public const string ParentKey = "PARENTKEY";
        public const string ParentType = "PARENTTYPE";
        public const string ChildKey = "CHILDKEY";
        public const string ChildType = "CHILDTYPE";
        public const string Info = "INFO";
        public const string ObjectStatus = "OBJECTSTATUS";
    }
}
