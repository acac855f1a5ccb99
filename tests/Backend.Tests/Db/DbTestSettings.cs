using System;
using System.Collections.Specialized;
using Unity;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.WCF.DB.Service;

namespace Backend.Tests.Db
{
    /// <summary>
    /// Points the back end's "ConnectionStrings:TRS50" setting at the database db/postgresql/setup.sh
    /// made, or at the one in the ConnectionStrings__TRS50 environment variable.
    /// </summary>
    internal static class DbTestSettings
    {
        public const string DefaultConnectionString = "Host=127.0.0.1;Port=5432;Database=trs;Username=trs;Password=trs";

        private static readonly object Gate = new object();
        private static bool _done;

        public static void Apply()
        {
            lock (Gate)
            {
                if (_done)
                    return;
                string connectionString = Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? DefaultConnectionString;
                new AppSetting().Initialize(new NameValueCollection { { "ConnectionStrings:TRS50", connectionString } });
                _done = true;
            }
        }

        /// <summary>
        /// The key of a new user row without privileges, for a test's token to name (the installation's
        /// first rows are its system group and user, no account to sign in with).
        /// </summary>
        public static string NewUser()
        {
            using (var connection = new Npgsql.NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__TRS50") ?? DefaultConnectionString))
            {
                connection.Open();
                var command = new Npgsql.NpgsqlCommand("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (1, @name, 0, 0, 0, 0) RETURNING userkey", connection);
                command.Parameters.AddWithValue("name", "tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                return command.ExecuteScalar().ToString();
            }
        }

        /// <summary>
        /// A container serving the DB services and repositories in process, as the program's start does.
        /// </summary>
        public static IUnityContainer ServiceContainer()
        {
            Apply();
            IUnityContainer container = new UnityContainer();
            container.AddNewExtension<DBServiceRegistration>();
            return container;
        }
    }
}
