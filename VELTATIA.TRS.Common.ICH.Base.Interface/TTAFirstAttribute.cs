namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    /// <summary>
    /// Which of the product-name and substance attributes an appendix 3.2.A element carries first,
    /// which decides whether the appendix is split by product or by substance.
    /// </summary>
    public enum TTAFirstAttribute
    {
        None,
        Product,
        Substance
    }
}
