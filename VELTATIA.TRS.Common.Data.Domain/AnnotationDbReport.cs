/*
 * Holds one annotation record as flat properties: raw public and private byte data plus owner,
 * author, document and DMS location fields, with no behavior of its own.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class AnnotationDbReport
    {
        public byte[] PublicData { get; set; }
        public byte[] PrivateData { get; set; }
        public string Owner { get; set; }
        public int AnnotationKey { get; set; }
        public int DocumentKey { get; set; }
        public string Author { get; set; }
        /// <summary>
        /// Ismigrate and Deleted are long integers, not booleans.
        /// </summary>
        public long Ismigrate { get; set; }
        public long Deleted { get; set; }
        public string DmsVolume { get; set; }
        public string Version { get; set; }
        public string DmsType { get; set; }
        public string DocumentName { get; set; }
        public string ReferencePath { get; set; }
        public string SequenceNumber { get; set; }
        public string InitialId { get; set; }
    }
}
