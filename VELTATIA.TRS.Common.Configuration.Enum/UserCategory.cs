namespace VELTATIA.TRS.Common.Configuration.Enum
{
    /// <summary>
    /// The sign-on category stored in a user row's UserCategory column; numbered as
    /// Common.Security.Interface.UserType, which is read from the same column.
    /// </summary>
    public enum UserCategory
    {
        SSO = 3
    }
}
