namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Whom a notification is addressed to (NotificationModel.AccessType); numbered as TrsEnum,
    /// where 1 is a single user.
    /// </summary>
    public enum ACCESS_TYPE : long
    {
        ACCESS_USER = 1
    }
}
