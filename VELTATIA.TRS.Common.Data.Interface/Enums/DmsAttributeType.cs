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
        // The value is the DMS attribute's own (the eCTD plugin's name for Static).
        DmsValue = Static,
        Dynamic = 1
    }
}
