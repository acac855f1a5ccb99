/*
 * Plain string bag for one document leaf; CreationDate stays text, and no serialization attributes
 * rename any member.
 */
namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class EAEUPropertyLeaf
    {
        public string DocId { get; set; }
        public string DocName { get; set; }
        public string RegDocName { get; set; }
        public string RegDocCode { get; set; }
        public string CreationDate { get; set; }
        public string FileIndicator { get; set; }
    }
}
