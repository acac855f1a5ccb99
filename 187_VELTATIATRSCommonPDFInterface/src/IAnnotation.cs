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
        void GetRect(out int left, out int bottom, out int right, out int top);
        string GetHashValue(string key);
        void PutHashValue(string key, string value);
        bool HashKeyExist(string key);
        void RemoveHashKey(string key);
    }
}
