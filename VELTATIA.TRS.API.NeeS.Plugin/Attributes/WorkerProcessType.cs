/*
 * Worker process kinds numbered from 1 (VolumizeWorker is 11), so zero names none.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
	public enum WorkerProcessType
	{
		CheckForPdfWorker = 1,
		CloneWorker,
		DragDropWorker,
		ExportOutlineWorker,
		ImportWorker,
		Ixp3Worker,
		PubBrowserIxp3Worker,
		PubFromEctdWorker,
		TableWorker,
		UpdateDocumentWorker,
		VolumizeWorker
	}
}
