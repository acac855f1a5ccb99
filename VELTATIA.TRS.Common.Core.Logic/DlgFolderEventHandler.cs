/*
 * Declares the handler signature for events carrying FolderEventArgs.
 */
namespace VELTATIA.TRS.Common.Core.Logic
{
	#region delegate

	public delegate void DlgFolderEventHandler(object sender, FolderEventArgs e);

	#endregion delegate
}
