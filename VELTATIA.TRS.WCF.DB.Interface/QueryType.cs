namespace VELTATIA.TRS.WCF.DB.Interface
{
    /// <summary>
    /// Selects the query an ExecuteQuery* call runs. No caller names a member yet.
    /// </summary>
    public enum QueryType
    {
    }
}
