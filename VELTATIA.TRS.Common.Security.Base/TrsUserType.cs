namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// The Type column of a user or group row; numbered as ObjectType.
    /// </summary>
    public enum TrsUserType
    {
        User = 1
    }
}
