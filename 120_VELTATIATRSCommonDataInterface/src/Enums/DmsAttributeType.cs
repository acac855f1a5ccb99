namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// How an attribute mapping gets its DMS value (the DmsAttrType column): 0 a single, static value,
    /// 1 a query run against the DMS.
    /// </summary>
    public enum DmsAttributeType
    {
        Static = 0,
        Single = Static,
        Dynamic = 1
    }
}
