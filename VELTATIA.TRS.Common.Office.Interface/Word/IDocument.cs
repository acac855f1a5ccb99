/*
 * Word-processing document handle obtained from Word.IApp. For tables, styles, shapes and
 * paragraphs it pairs a count property with an indexed getter, and it also offers saving,
 * exporting, closing and page-level editing.
 */
using System;
using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Office.Interface.Word
{
    [ComVisible(true)]
    [Guid("04165BCA-4A1E-4727-95BD-1BD3FA124069")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDocument : IDisposable
    {

        void SaveAs(String filePath);

        void Export(String filePath, String format);

        void Close();

        Int32 PageCount { get; }

        Int32 CharacterCount { get; }

        bool HasContent();

        String GetTemplateName(String filePath);

        void DeletePageByIndex(Int32 pageIndex);

        Int32 TableCount { get; }

        ITable GetTable(int index);

        Int32 StyleCount { get; }

        IStyle GetStyle(int index);

        /// <summary>
        /// A style can also be looked up by its name, as an alternative to indexing up to
        /// StyleCount.
        /// </summary>
        IStyle GetStyleByName(String name);

        Int32 ShapeCount { get; }

        IShape GetShape(Int32 index);

        /// <summary>
        /// Three ways to put a shape on a given page: an empty text box, a shape based on an
        /// existing IShape, or a shape of a named type.
        /// </summary>
        IShape AddTextBox(Int32 pageIndex);

        IShape CreateShape(Int32 pageIndex, IShape sourceShape);

        IShape CreateShape(Int32 pageIndex, String shapeType);

        IPageSetup PageSetup { get; }

        Int32 ParagraphCount { get; }

        IParagraph GetParagraph(Int32 index);

        /// <summary>
        /// Appends a paragraph and returns it, so its text and font can be set straight away.
        /// </summary>
        IParagraph AddNewParagraph();

        void ToggleShowHiddenText(Boolean flag);

    }
}
