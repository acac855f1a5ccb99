namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Operation a permission request asks for, as in a Perm element's op attribute.
    /// </summary>
    public enum PermissionRequestOperation
    {
    }
}
