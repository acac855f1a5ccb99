/*
 * Maps DBNull to a type's MaxValue when reading, and maps int, long and DateTime MaxValue back to
 * DBNull when writing.
 */
using System;
using System.Data;
using System.Reflection;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    /// Maps database null values to the MaxValue of a type and back.
    /// </summary>
    public class DBNullHelper
    {
        public DBNullHelper()
        {
        }
        public object FromDBNull(object obj, Type type)
        {
            // Any other type uses its public static MaxValue field through reflection, or null if
            // it has none (string, for example).
            if (obj == Convert.DBNull)
            {
                TypeCode tc = Type.GetTypeCode(type);
                switch (tc)
                {
                    case TypeCode.Int32:
                        return int.MaxValue;
                    case TypeCode.Int64:
                        return long.MaxValue;
                    case TypeCode.DateTime:
                        return DateTime.MaxValue;
                    default:
                        FieldInfo fi = type.GetField("MaxValue");
                        return fi == null ? null : fi.GetValue(null);
                }
            }
            else return obj;
        }

        public object ToDBNull(object obj)
        {
            // Only these three sentinels convert back; a decimal or double MaxValue from
            // FromDBNull passes through unchanged.
            if ((obj != null && ((obj is int && (int)obj == Int32.MaxValue)
                                || (obj is long && (long)obj == Int64.MaxValue)
                                || (obj is DateTime && (DateTime)obj == DateTime.MaxValue))))
            {
                return Convert.DBNull;
            }
            return obj;
        }

        public bool IsNull(long value)
        {
            // Zero also counts as null here, unlike in ToDBNull.
            return value == 0 || value == Int64.MaxValue;
        }
    }
}
