namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Annotation of a PDF page; the hash keeps named string values on the annotation while a document is processed.
    /// </summary>
    public interface IAnnotation
    {
        string SubType { get; }
        string FieldType { get; }
        string Text { get; }
        int AnnotationIndex { get; }
        /// <summary> The index of the page the annotation is on. </summary>
        int PageIndex { get; }
        int LineStyle { get; set; }
        int LineThickness { get; }
        IAction Action { get; set; }
        /// <summary> The text field's font, size (fixed units, 0 for automatic), alignment (0 near, 1 centred, 2 far) and colour. </summary>
        string FontFamily { get; }
        int FontSize { get; }
        bool IsMultiline { get; }
        int Alignment { get; }
        int TextColor { get; }
        void GetRect(out int left, out int bottom, out int right, out int top);
        string GetHashValue(string key);
        void PutHashValue(string key, string value);
        bool HashKeyExist(string key);
        void RemoveHashKey(string key);
    }
}
