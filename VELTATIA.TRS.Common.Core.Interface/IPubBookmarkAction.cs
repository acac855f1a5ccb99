/*
 * Extends IAction with one conversion from a PDF magnification and zoom to a string.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPubBookmarkAction : IAction
    {
        string TransformPDFMagnificationToVcm(bool isNamedDestination, string pdfMag, long zoom);
    }
}
