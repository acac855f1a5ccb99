/*
 * Request to add a node extension under a parent folder relative to a selected folder, with its
 * title, folder name, parameter and placement flags.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class NodeExtensionViewModel : Core.Models.ModelBase
{
	public long ApplicationID { get; set; }
	public long SubmissionID { get; set; }
	public long ParentFolderID { get; set; }
	public long SelectedFolderID { get; set; }
    public string Title { get; set; }
    public string FolderName { get; set; }
    public string Param { get; set; }
    /// <summary>
    /// AsSubFolder, InsertBefore and InsertAfter are separate bools. Nothing here stops more than
    /// one from being true.
    /// </summary>
    public bool AsSubFolder { get; set; }
	public bool InsertBefore { get; set; }
	public bool InsertAfter { get; set; }
	public bool IsFolderNameChanged { get; set; }
}
