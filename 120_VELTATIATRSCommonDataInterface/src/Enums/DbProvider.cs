using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum DbProvider
    {
        OleDB,
        ODBC,
        ORACLE,
        POSTGRESQL,
        Oracle,
        PostgreSql,
        Pgsql,
        Postgresql,
        SQLServer,
        Postgres,
        POSTGRES,
        PostgreSQL,
        Odbc,
        PGSQL,
        MSSQL,
        PostgreSQLDBProvider,
        SqlServer,
        Npgsql,
        POSTGRE_SQL,
        OracleDbProvider,
        Postgres_16_DbProvider,
        NpgSql,
        OleDb,
        SqlClient,
        OracleProvider,
        MicrosoftSqlProvider,
        HyperSqlProvider,
        OdbcProvider,
        MySQL,
        Oracle_ODBC,
        Sql_ODBC,
        Access_ODBC,
        STPLOLEDB,
        SqlServerDotNet,
        MySql,
        SQLSERVER,
        Ora,
        POSTGRE,
        UNKNOWN
    }
}
