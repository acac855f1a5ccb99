using System;
using System.Collections.Specialized;
using VELTATIA.TRS.Common.Configuration.AppSetting;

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
    }
}
