namespace VELTATIA.TRS.Common.Core.Logic.Base
{
    /// <summary>
    /// The product whose privileges the link manager reads and grants: its key in the
    /// velvovo_products table and in the ProductKey column of the ACL entries.
    /// </summary>
    public enum WorkDomain : long
    {
        eCTDXpress = 1
    }
}
