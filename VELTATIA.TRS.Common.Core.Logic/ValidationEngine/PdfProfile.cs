namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    #region Using Directives
    using global::Unity;
    #endregion

    /// <summary>
    /// A validation profile loaded for the PDF checks of a region's DTD.
    /// </summary>
    public class PdfProfile : Profile
    {
        [InjectionConstructor]
        public PdfProfile()
        {
        }
    }
}
