namespace VELTATIA.TRS.Common.Authentication.Interface
{
    /// <summary>
    /// How a user signs in under multi-tenancy: by TRS user name (an e-mail address of the tenant's
    /// domain) or by single sign-on (the user's e-mail).
    /// </summary>
    public enum MTAuthenticationType
    {
        TRSUser,
        SSO
    }
}
