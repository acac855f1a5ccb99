/*
 * Wraps a PDF library document handle together with its full name, an IDocument view and the DMS
 * file behind it.
 */
namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    public interface IPdfDocument
    {
        void Initialize();
        string FullName { get; }
        VELTATIA.TRS.Common.PDF.Interface.IDocument Handle { get; }
        IDocument Document { get; }
        Interface.Dms.IFile DmsFile { get; }
    }
}
