/*
 * DMS document column names that match DmsDocumentColumn string for string, so the two classes
 * must be changed together.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoDmsdocumentColumn
    {
        public const string DmsDocumentKey = "DmsDocumentKey";
        public const string Dms = "Dms";
        public const string Volume = "Volume";
        public const string InitialId = "InitialId";
        public const string ReferencePath = "ReferencePath";
        public const string Name = "Name";
        public const string CreationDate = "CreationDate";
    }
}
