/*
 * Holds a domain, user name and encrypted password as a serializable credential with value
 * equality. Domain and user name match case-insensitively under the current culture, and passwords
 * match through their own Equals.
 */
using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
    [Serializable()]
    public class SecureCredential : ISecureCredential
    {

        #region Constructor  ------------------------------------------------------------------------
        public SecureCredential()
        { }

        public SecureCredential(string domain, string userName, IEncryptedString password)
        {
            this.Domain = domain;
            this.UserName = userName;
            this.Password = password;
        }
        #endregion//Constructor  -----------------------------------------------------------------------

        #region ISecureCredential Members

        public virtual string Domain { get; set; }

        public virtual string UserName { get; set; }

        public IEncryptedString Password { get; set; }

        #endregion

        #region Override Method
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            // Instances of subclasses also pass this check.
            SecureCredential other = obj as SecureCredential;
            if (other == null)
                return false;

            // With ignoreCase set to true, string.Compare uses the current culture, which matches
            // the comparer in GetHashCode, and two null domains compare as equal.
            if (string.Compare(this.Domain, other.Domain, true) != 0)
                return false;

            if (string.Compare(this.UserName, other.UserName, true) != 0)
                return false;

            // object.Equals treats two null passwords as equal and otherwise calls the password's
            // own Equals.
            return object.Equals(this.Password, other.Password);
        }

        public override int GetHashCode()
        {
            // A null field hashes to int.MaxValue, and because XOR cancels equal values, two null
            // fields together contribute 0.
            int hashDomain = ReferenceEquals(this.Domain, null) ? int.MaxValue : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Domain);
            int hashUserName = ReferenceEquals(this.UserName, null) ? int.MaxValue : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.UserName);
            int hashPassword = ReferenceEquals(this.Password, null) ? int.MaxValue : this.Password.GetHashCode();

            return (hashDomain ^ hashUserName ^ hashPassword);
        }
        #endregion
    }
}
