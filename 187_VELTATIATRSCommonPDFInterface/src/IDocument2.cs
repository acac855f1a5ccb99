namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// PDF document that also tells whether it holds an XFA form.
    /// </summary>
    public interface IDocument2 : IDocument
    {
        bool containsXFA();
    }
}
