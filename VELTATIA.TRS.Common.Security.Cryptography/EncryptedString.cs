/*
 * Wraps an already-encrypted string and compares instances by that string. Equals uses ordinal
 * string comparison and accepts subclasses through the as-cast. GetHashCode returns int.MaxValue
 * for a null value, so two null-valued instances, which are equal, also hash alike.
 */
using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
	/// <summary>
	/// Encrypted String for the Sensitive data
	/// </summary>
	[Serializable]
	public class EncryptedString : IEncryptedString
	{
		#region Variables

		private readonly string _encrypted = null;
		#endregion

		#region Initialization

		public EncryptedString(string encrypted)
		{
      _encrypted = encrypted;
		}

    #endregion

    #region Nested Type Overrides

    #region IPasswordString Interface

    public virtual string Value
    {
      get
      {
        return _encrypted;
      }
    }

    #endregion 

    #region Object Overrides

    #region ToString Method

    public override string ToString()
    {
      return Value;
    }

    #endregion

    #region Equals Method

    public override bool Equals(object obj)
    {
      // The reference check comes first; a null obj fails the cast below and returns false.
      if (this == obj) return true;
      var other = obj as EncryptedString;
      if (other == null) return false;
      return string.Equals(Value, other.Value);
    }

    #endregion

    #region GetHashCode Method

    public override int GetHashCode()
    {
      return _encrypted == null ? int.MaxValue : _encrypted.GetHashCode();
    }

		#endregion //GetHashCode Method
		
		#endregion //Object Overrides

		#endregion //Nested Type Overrides
	}
}
