namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Page of an open PDF document.
    /// </summary>
    public interface IPage
    {
        int AnnotationCount { get; }
        int Orientation { get; set; }
        IAnnotation GetAnnotation(int index);
        IAnnotation AddAnnotation(string subType, int color, int thickness, int left, int bottom, int right, int top);
        void RemoveAnnotation(int index);
        void GetCropBox(out int left, out int top, out int right, out int bottom);
        void SetCropBox(double left, double top, double right, double bottom);
        void SetMediaBox(double left, double top, double right, double bottom);
        IText GetText(int left, int top, int right, int bottom);
        void RemoveText(int left, int top, int right, int bottom);
        void SetTextColor(int left, int bottom, int right, int top, int color);
        void StampText(int x, int y, int width, int height, IText text);
        void StampTextEx(int x, int y, int width, int height, int color, IText text);
        void Overlay(IPage page, bool underlay);
        void Scale(double percent);
        void Shift(double x, double y);
        void Rotate(int degrees);
        void Renew();
        void Close();
    }
}
