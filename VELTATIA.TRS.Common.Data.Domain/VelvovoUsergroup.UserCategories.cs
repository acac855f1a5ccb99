namespace VELTATIA.TRS.Common.Data.Domain
{
    public partial class VelvovoUsergroup
    {
        /// <summary>
        /// Values of the UserCategory column: an account kept in TRS itself, or a user signed in
        /// through single sign-on (1 is a domain account).
        /// </summary>
        public enum UserCategories
        {
            Local = 0,
            SsoUser = 2
        }
    }
}
