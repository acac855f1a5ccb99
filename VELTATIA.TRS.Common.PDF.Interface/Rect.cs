namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Rectangle in PDF fixed units (1/10000 point); a side set to Int32.MaxValue is left as it is.
    /// </summary>
    public struct Rect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
