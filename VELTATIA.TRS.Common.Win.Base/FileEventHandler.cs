/*
 * Delegate signature for events that pass a FileEventArgs payload.
 */
namespace VELTATIA.TRS.Common.Win.Base
{
	public delegate void FileEventHandler( object sender, FileEventArgs e);
}
