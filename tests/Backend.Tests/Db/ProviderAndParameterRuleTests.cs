/*
 * Pins the database-neutral helpers without a database connection. Provider detection reads a
 * connection string against optional compare names. Parameter mapping turns OleDb types and values
 * into Npgsql types and values and renumbers ? markers. A probe subclass exposes the per-provider
 * date literal.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using Npgsql;
using NpgsqlTypes;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Base;
using Xunit;

namespace Backend.Tests.Db
{
    public class ProviderDetectionTests
    {
        [Theory]
        [InlineData("Host=127.0.0.1;Port=5432;Database=trs;Username=trs", DbProvider.PostgreSQL)]
        [InlineData("Provider=OraOLEDB.Oracle;Data Source=TRS;User Id=trs", DbProvider.Oracle)]
        [InlineData("Provider=SQLOLEDB;Data Source=db;Initial Catalog=trs", DbProvider.SqlServer)]
        [InlineData("Data Source=somewhere", DbProvider.UNKNOWN)]
        [InlineData("", DbProvider.UNKNOWN)]
        public void DefaultCompareNames(string connectionString, DbProvider expected)
        {
            // Passing null for all three compare names makes detection use its defaults, which the
            // inline cases show: "Host=" gives PostgreSQL, "OraOLEDB" gives Oracle, "SQLOLEDB"
            // gives SqlServer, and an empty string gives UNKNOWN.
            Assert.Equal(expected, DBAccess.DetectProvider(connectionString, null, null, null));
        }

        [Fact]
        public void SettingsCompareNamesWin_AndOracleMustNotStartTheString()
        {
            // The fourth argument is the PostgreSQL name, so "Server=" at the start of the string
            // is enough here, and the defaults are ignored.
            Assert.Equal(DbProvider.PostgreSQL, DBAccess.DetectProvider("Server=pg;Database=trs", "Ora", "SQLNCLI", "Server="));
            // Oracle and SQL Server names count only after position 0, as in AppConfigBusiness.
            Assert.Equal(DbProvider.UNKNOWN, DBAccess.DetectProvider("OraOLEDB;x", "OraOLEDB", "SQLOLEDB", "Host="));
        }
    }

    public class ParameterMappingTests
    {
        [Theory]
        [InlineData(OleDbType.BigInt, NpgsqlDbType.Bigint)]
        [InlineData(OleDbType.Integer, NpgsqlDbType.Integer)]
        [InlineData(OleDbType.TinyInt, NpgsqlDbType.Smallint)]
        [InlineData(OleDbType.Double, NpgsqlDbType.Double)]
        [InlineData(OleDbType.Date, NpgsqlDbType.Timestamp)]
        [InlineData(OleDbType.VarWChar, NpgsqlDbType.Varchar)]
        [InlineData(OleDbType.LongVarWChar, NpgsqlDbType.Text)]
        [InlineData(OleDbType.LongVarBinary, NpgsqlDbType.Bytea)]
        [InlineData(OleDbType.Empty, NpgsqlDbType.Unknown)]
        public void OleDbTypesMapToNpgsqlTypes(OleDbType oleDbType, NpgsqlDbType expected)
        {
            Assert.Equal(expected, PgTypeMap.ToNpgsqlDbType(oleDbType));
        }

        [Fact]
        public void ValuesAreConvertedToTheMappedType()
        {
            Assert.IsType<long>(PgTypeMap.ToNpgsqlValue(NpgsqlDbType.Bigint, 5));
            // A long value is narrowed to short for a Smallint parameter.
            Assert.IsType<short>(PgTypeMap.ToNpgsqlValue(NpgsqlDbType.Smallint, 1L));
            // An enum value becomes its underlying integer, so Wednesday gives 3.
            Assert.Equal(3, PgTypeMap.ToNpgsqlValue(NpgsqlDbType.Integer, DayOfWeek.Wednesday));
            Assert.Equal("12", PgTypeMap.ToNpgsqlValue(NpgsqlDbType.Varchar, 12));
            // A null value becomes DBNull.Value for any mapped type.
            Assert.Equal(DBNull.Value, PgTypeMap.ToNpgsqlValue(NpgsqlDbType.Bigint, null));
            var utc = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // A UTC DateTime comes back with Kind Unspecified for a Timestamp parameter.
            Assert.Equal(DateTimeKind.Unspecified, ((DateTime)PgTypeMap.ToNpgsqlValue(NpgsqlDbType.Timestamp, utc)).Kind);
        }

        [Fact]
        public void QuestionMarkersBecomeNumberedParameters_ButNotInsideQuotes()
        {
            // The (object) cast matters because a literal 0 converts implicitly to any enum.
            // Without it, the constructor that takes an NpgsqlDbType would be chosen.
            var parameters = new List<DbParameter> { new NpgsqlParameter("Key", 1L), new NpgsqlParameter("Deleted", (object)0) };
            // The ? inside single quotes is left alone. The remaining markers are numbered from 1
            // in order of appearance.
            string sql = TrsDbCommand.ReplaceMarkers("select '?' from t where a = ? and b = ?", parameters);
            Assert.Equal("select '?' from t where a = @p1 and b = @p2", sql);
            // The parameters are renamed in place, so the second parameter, "Deleted", is now "p2"
            // to match its marker.
            Assert.Equal("p2", parameters[1].ParameterName);
        }
    }

    public class DateLiteralTests
    {
        /// <summary>
        /// The subclass gives the test access to the protected CreateDateString, and it overrides
        /// Name only because DBAccess requires it.
        /// </summary>
        private class Probe : DBAccess
        {
            public override string Name => "PROBE";

            public string Literal(DbProvider provider, DateTime date) => CreateDateString(provider, date);
        }

        [Theory]
        [InlineData(DbProvider.PostgreSQL, "TIMESTAMP '2024-03-05 14:07:09'")]
        [InlineData(DbProvider.Oracle, "TO_DATE('2024-03-05 14:07:09', 'YYYY-MM-DD HH24:MI:SS')")]
        [InlineData(DbProvider.SqlServer, "CONVERT(datetime, '2024-03-05 14:07:09', 120)")]
        public void EachProviderGetsItsOwnDateLiteral(DbProvider provider, string expected)
        {
            // The same local date gives each provider's own literal, with a 24-hour time: 14:07:09
            // stays 14:07:09.
            Assert.Equal(expected, new Probe().Literal(provider, new DateTime(2024, 3, 5, 14, 7, 9)));
        }
    }
}
