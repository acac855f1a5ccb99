namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Cos object that also reads reals and booleans, tells whether it is indirect and finds the page index a page object refers to.
    /// </summary>
    public interface ICosObject2 : ICosObject
    {
        double RealValue();
        bool BooleanValue();
        bool IsIndirect();
        int GetPageIndexFromCosObj();
    }
}
