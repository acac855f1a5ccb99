/*
 * One paragraph of a document, with editable Text, a separate GetRawText accessor, and its font.
 */
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("32565F22-7707-4474-9EB1-6F26820C9BF3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParagraph
    {
        string Text { get; set; }

        string GetRawText();

        IFont Font { get; }


    }
}
