/*
 * Identifies a publication node and its entry and parent entry keys for attach or detach requests.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class AttachDetachModel
    {
        public long PubId { get; set; }
        public long SelectedNodeId { get; set; }
        public long EntryKey { get; set; }
        public long ParentEntryKey { get; set; }
    }
}
