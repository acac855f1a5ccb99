/*
 * Audit data for a title change in the folder explorer: application, leaf, old and new titles and
 * the parent path.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
	public class SaveAuditFolderExplorerModel
	{
		public long ApplicationId { get; set; }
		public long LeafId { get; set; }
		public string PrevTitle { get; set; }
		public string NewTitle { get; set; }
		public string ParentPath { get; set; }
	}
}
