/*
 * Wraps a connection string and resolves the Npgsql provider factory that AccessDal also uses to
 * create its connections.
 */
using System;
using System.Data.Common;
using System.Reflection;
using VELTATIA.TRS.Viewer.DataAccess.Interface;

namespace VELTATIA.TRS.Viewer.DataAccess
{
    /// <summary>
    /// A PostgreSQL connection through the Npgsql provider factory (registered as "Npgsql", or
    /// found in the Npgsql assembly).
    /// </summary>
    public class VwrDbConnection : IVwrDbConnection
    {
        /// <summary>
        /// Lazy resolves the factory once, on first use, and shares it across all instances and
        /// threads.
        /// </summary>
        private static readonly Lazy<DbProviderFactory> _factory = new Lazy<DbProviderFactory>(FindFactory);
        private readonly string _connectionString;

        public VwrDbConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public string Provider => AccessDal.POSTGRE;

        internal static DbProviderFactory Factory => _factory.Value;

        public void OpenConnection()
        {
            // Opens and at once disposes a connection, so this only proves that the connection
            // string works.
            using (var connection = Factory.CreateConnection())
            {
                connection.ConnectionString = _connectionString;
                connection.Open();
            }
        }

        private static DbProviderFactory FindFactory()
        {
            if (DbProviderFactories.TryGetFactory("Npgsql", out var factory))
            {
                return factory;
            }
            // When no factory is registered under "Npgsql", the type is loaded from the Npgsql
            // assembly by name and its static Instance field is read; this throws if the type
            // cannot be found.
            var type = Type.GetType("Npgsql.NpgsqlFactory, Npgsql")
                       ?? throw new InvalidOperationException("The Npgsql provider is not available.");
            return (DbProviderFactory)type.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }
    }
}
