namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// How a user signs on: a product account, a Windows domain account, an LDAP account, single
    /// sign-on, or a content publisher. Stored as the number in the user row's UserCategory
    /// column; a new row gets 0, a product account.
    /// </summary>
    public enum UserType
    {
        Trs,
        Domain,
        LDAP,
        SSO,
        ContentPublisher,
        /// <summary>Accounts of the Castle and Ninesoft products: their stored (encrypted) password is
        /// exported with them.</summary>
        Castle,
        Ninesoft,
        /// <summary>A built-in system account, the only category the user import takes for one.</summary>
        Anonymous,
        /// <summary>A product account made by the user import.</summary>
        Standard = Trs,
        /// <summary>A user who logs on with the Windows (domain) account.</summary>
        WindowsAccount = Domain,
        /// <summary>The names the logon and the user import give the product, domain and single
        /// sign-on accounts.</summary>
        InternalAccount = Trs,
        DomainAccount = Domain,
        SsoAccount = SSO
    }
}
