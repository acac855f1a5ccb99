namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// PDF object a permission request is about, as in a Perm element's obj attribute.
    /// </summary>
    public enum PermissionRequestObject
    {
    }
}
