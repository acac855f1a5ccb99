namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// The Type of a user or group profile in an import package; numbered as the Type column of
    /// the user and group table (ObjectType).
    /// </summary>
    public enum PackageObjectType
    {
        User = 1,
        Group = 2
    }
}
