using System;
using System.IO;

namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// PDF document that also tells whether it holds an XFA form.
    /// </summary>
    public interface IDocument2 : IDocument, IDisposable
    {
        void Open(string path);
        void Open(Stream stream);
        bool containsXFA();
        void Linearlize(Stream stream, string outputPath, ref bool isLinearlized, ref bool isXFA, bool overwrite = false);
        void ToXod(string pdfPath, string xodPath);
    }
}
