/*
 * Plain data holder for one leaf's property and node keys, identifier, title, name and value, and
 * the submission and sequence numbers it belongs to.
 */
namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class LeafInfo
    {
        public long PropertyKey { get; set; }
        public long LeafNodeKey { get; set; }
        public string Value { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string LeafID { get; set; }
        public long SequenceNumber { get; set; }
        public long SubmissionKey { get; set; }
    }
}
