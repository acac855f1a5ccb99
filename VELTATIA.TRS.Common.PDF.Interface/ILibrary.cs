namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// The PDF library: started once before documents are opened, ended after.
    /// </summary>
    public interface ILibrary
    {
        void Initialize();
        void Terminate();
        void SetFullFontEmbedding(bool fullFontEmbedding);
    }
}
