using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// The database behind the connection string (DBAccess.GetDbProvider). The code names each
    /// database in several spellings; a spelling is an alias of its database, so every comparison
    /// with GetDbProvider's result holds whichever spelling it uses.
    /// </summary>
    [Serializable]
    public enum DbProvider
    {
        UNKNOWN = 0,

        PostgreSQL = 1,
        PostgreSql = PostgreSQL,
        Postgresql = PostgreSQL,
        POSTGRESQL = PostgreSQL,
        Postgres = PostgreSQL,
        POSTGRES = PostgreSQL,
        POSTGRE = PostgreSQL,
        POSTGRE_SQL = PostgreSQL,
        PGSQL = PostgreSQL,
        Pgsql = PostgreSQL,
        Npgsql = PostgreSQL,
        NpgSql = PostgreSQL,
        PostgreSQLDBProvider = PostgreSQL,
        Postgres_16_DbProvider = PostgreSQL,
        HyperSqlProvider = PostgreSQL,

        Oracle = 2,
        ORACLE = Oracle,
        Ora = Oracle,
        OracleProvider = Oracle,
        OracleDbProvider = Oracle,

        SqlServer = 3,
        SQLServer = SqlServer,
        SQLSERVER = SqlServer,
        MSSQL = SqlServer,
        MicrosoftSqlProvider = SqlServer,
        SqlClient = SqlServer,
        SqlServerDotNet = SqlServer,

        SYBASE = 4,

        MySQL = 5,
        MySql = MySQL,

        ODBC = 6,
        Odbc = ODBC,
        OdbcProvider = ODBC,
        Oracle_ODBC = 7,
        Sql_ODBC = 8,
        Access_ODBC = 9,

        OleDb = 10,
        OleDB = OleDb,
        STPLOLEDB = 11
    }
}
