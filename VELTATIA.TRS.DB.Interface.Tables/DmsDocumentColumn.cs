/*
 * Column names for DMS document rows; VelvovoDmsdocumentColumn declares the same seven strings, so
 * a rename in one must be made in the other.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Document in DMS
    /// </summary>
    public class DmsDocumentColumn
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
