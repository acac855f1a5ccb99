/*
 * Column names for custom attribute rows: a key, a SubmissionKey, a DmsAttribute name and its
 * CustomValue.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class CustomAttributeColumn
    {
        public const string CustomAttributeKey = "CustomAttributeKey";
        public const string SubmissionKey = "SubmissionKey";
        public const string DmsAttribute = "DmsAttribute";
        public const string CustomValue = "CustomValue";
    }
}
