/*
 * Pairs a new leaf id with the original leaf id under a parent folder id, all held as strings. The
 * empty constructor leaves them null, and the other constructor sets all three.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class LeafObjectPairModel
    {
        public string ParentFolderID { get; set; }
        public string NewLeafID { get; set; }
        public string OriginalLeafID { get; set; }

        public LeafObjectPairModel() { }

        public LeafObjectPairModel(string parentFolderID, string newLeafID, string originalLeafID)
        {
            ParentFolderID = parentFolderID;
            NewLeafID = newLeafID;
            OriginalLeafID = originalLeafID;
        }
    }
}
