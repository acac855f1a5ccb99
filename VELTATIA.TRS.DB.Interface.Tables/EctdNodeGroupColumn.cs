/*
 * Declares only the SubmissionKey column name for node groups.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class EctdNodeGroupColumn
    {
        public const string SubmissionKey = "SubmissionKey";
    }
}
