/*
 * Column names for publications, with a PublicationTypeKey and an Options column; the Options
 * string also appears in JobQueueColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class PubPublicationColumn
    {
        public const string PublicationKey = "PublicationKey";
        public const string PublicationName = "PublicationName";
        public const string PublicationTypeKey = "PublicationTypeKey";
        public const string Options = "Options";
    }
}
