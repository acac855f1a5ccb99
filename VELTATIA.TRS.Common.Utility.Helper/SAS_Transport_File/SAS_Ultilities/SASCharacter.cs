/*
 * Wraps a character cell value so it can sit in a DataTable column typed SASCharacter, be sorted
 * there, and convert implicitly to string. Values read from fixed-width record bytes lose their
 * trailing blanks. Equality, hashing, comparison and string conversion all defer to the wrapped
 * string. Of the IConvertible conversions only ToString returns a value; the others throw.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities
{
    public class SASCharacter : IConvertible, IComparable, System.Collections.IComparer
    {
        private string _value;
        public string Value { get { return _value; } set { _value = value; } }

        public SASCharacter(string s) { _value = s; }

        /// <summary>
        /// Only trailing padding is trimmed. A field "AB      " becomes "AB", leading blanks stay,
        /// and an all-blank field becomes an empty string.
        /// </summary>
        public SASCharacter(char[] from, int offset, int length) { _value = new String(from, offset, length).TrimEnd(); }

        public static implicit operator string(SASCharacter m) { return m._value; }
        /// <summary>
        /// Compares by string value. The left operand must not be null, because its field is read
        /// directly.
        /// </summary>
        public static bool operator ==(SASCharacter m, string s) { return m._value == s; }
        public static bool operator !=(SASCharacter m, string s) { return m._value != s; }

        /// <summary>
        /// Matches another SASCharacter with an equal wrapped value, or a plain string equal to the
        /// value. The wrapped value must be non-null for this to run.
        /// </summary>
        public override bool Equals(object obj) { return obj is SASCharacter ? _value.Equals(((SASCharacter)obj)._value) : _value.Equals(obj); }
        /// <summary>
        /// Hashes the wrapped string, which agrees with Equals, so wrappers with equal text land in
        /// the same hash bucket.
        /// </summary>
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString() { return _value; }

        #region IConvertible Members
        public TypeCode GetTypeCode() { return TypeCode.String; }
        public Boolean ToBoolean(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Byte ToByte(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Char ToChar(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public DateTime ToDateTime(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Decimal ToDecimal(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Double ToDouble(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Int16 ToInt16(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Int32 ToInt32(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Int64 ToInt64(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public SByte ToSByte(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public Single ToSingle(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        /// <summary>
        /// Goes through the implicit string conversion and returns the wrapped value unchanged.
        /// </summary>
        public string ToString(IFormatProvider provider) { return (string)this; }
        public Object ToType(Type conversionType, IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public UInt16 ToUInt16(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public UInt32 ToUInt32(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        public UInt64 ToUInt64(IFormatProvider provider) { throw new Exception("The method or operation is not implemented."); }
        #endregion
        #region IComparer Members
        /// <summary>
        /// Uses the culture-sensitive String.Compare. Both arguments must be SASCharacter
        /// instances: for any other type the as cast yields null, and reading Value then throws.
        /// </summary>
        public int Compare(object x, object y) { return String.Compare((x as SASCharacter).Value, (y as SASCharacter).Value); }
        #endregion

        #region IComparable Members
        /// <summary>
        /// Delegates to Compare with this as the left operand, so obj must also be a SASCharacter.
        /// </summary>
        public int CompareTo(object obj) { return Compare(this, obj); }
        #endregion
    }
}
