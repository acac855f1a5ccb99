namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// The IsDeleted column of a user or group row: 1 once the row is deleted (it is kept).
    /// </summary>
    public enum IsDeleted
    {
        Deleted = 1
    }
}
