using System;
using System.Data.OleDb;
using NpgsqlTypes;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// The rules that carry an OleDb-typed parameter over to PostgreSQL: the Npgsql type a
    /// parameter gets, and the CLR value it is sent with.
    /// </summary>
    public static class PgTypeMap
    {
        public static NpgsqlDbType ToNpgsqlDbType(OleDbType type)
        {
            switch (type)
            {
                case OleDbType.BigInt:
                case OleDbType.UnsignedInt:
                    return NpgsqlDbType.Bigint;
                case OleDbType.Integer:
                case OleDbType.UnsignedSmallInt:
                    return NpgsqlDbType.Integer;
                case OleDbType.SmallInt:
                case OleDbType.TinyInt:
                case OleDbType.UnsignedTinyInt:
                    return NpgsqlDbType.Smallint;
                case OleDbType.Double:
                    return NpgsqlDbType.Double;
                case OleDbType.Single:
                    return NpgsqlDbType.Real;
                case OleDbType.Numeric:
                case OleDbType.Decimal:
                case OleDbType.Currency:
                case OleDbType.VarNumeric:
                    return NpgsqlDbType.Numeric;
                case OleDbType.Boolean:
                    return NpgsqlDbType.Boolean;
                case OleDbType.Date:
                case OleDbType.DBDate:
                case OleDbType.DBTimeStamp:
                case OleDbType.Filetime:
                    return NpgsqlDbType.Timestamp;
                case OleDbType.DBTime:
                    return NpgsqlDbType.Time;
                case OleDbType.Guid:
                    return NpgsqlDbType.Uuid;
                case OleDbType.Binary:
                case OleDbType.VarBinary:
                case OleDbType.LongVarBinary:
                    return NpgsqlDbType.Bytea;
                case OleDbType.Empty:
                    // No type (a null of unknown column type): PostgreSQL infers it from its place.
                    return NpgsqlDbType.Unknown;
                case OleDbType.LongVarChar:
                case OleDbType.LongVarWChar:
                    return NpgsqlDbType.Text;
                default:
                    // Char, WChar, VarChar, VarWChar, BSTR and anything else travel as text.
                    return NpgsqlDbType.Varchar;
            }
        }

        /// <summary>
        /// Converts a value to the CLR type Npgsql writes for the given type: OleDb let an int go
        /// into a BigInt parameter, Npgsql does not. Null becomes DBNull.
        /// </summary>
        public static object ToNpgsqlValue(NpgsqlDbType type, object value)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));

            switch (type)
            {
                case NpgsqlDbType.Bigint:
                    return Convert.ToInt64(value);
                case NpgsqlDbType.Integer:
                    return Convert.ToInt32(value);
                case NpgsqlDbType.Smallint:
                    return Convert.ToInt16(value);
                case NpgsqlDbType.Double:
                    return Convert.ToDouble(value);
                case NpgsqlDbType.Real:
                    return Convert.ToSingle(value);
                case NpgsqlDbType.Numeric:
                    return Convert.ToDecimal(value);
                case NpgsqlDbType.Boolean:
                    return value is string s ? s == "1" || bool.Parse(s) : Convert.ToBoolean(value);
                case NpgsqlDbType.Timestamp:
                    // timestamp without time zone takes no UTC kind.
                    return DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Unspecified);
                case NpgsqlDbType.Varchar:
                case NpgsqlDbType.Text:
                    return value as string ?? Convert.ToString(value);
                default:
                    return value;
            }
        }
    }
}
