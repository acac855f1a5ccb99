/*
 * Builds an EctdConnection from appSettings values. It starts as Oracle with Key 0, then may
 * switch DBType according to the DBType setting. Each property takes its setting by key, and a
 * missing key leaves that property null.
 */
using System;
using System.Linq;
using System.Configuration;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    [Obsolete("This is a smart approach to retrieve the connection instance for demo")]
    public sealed class EctdConnectionHelp
    {
        /// <summary>
        /// This method returns the EctdConnection instaance from the configuration file
        /// </summary>
        /// <returns>EctdConnection</returns>
        public static EctdConnection GetConnectionFromConfig()
        {
            // DBType is set to Oracle here so that an unrecognized DBType setting leaves Oracle in
            // place.
            EctdConnection connnection = new EctdConnection()
            {
                Key = 0,
                DBType = DatabaseType.Oracle,
                Name=ConfigurationSettings.AppSettings["ConnectionName"],
                DataSource = ConfigurationSettings.AppSettings["DataSource"],
                DBUser = ConfigurationSettings.AppSettings["DBUser"],
                DBPassword= ConfigurationSettings.AppSettings["DBPassword"],
                EctdUser=ConfigurationSettings.AppSettings["EctdUser"],
                EctdPassword=ConfigurationSettings.AppSettings["EctdPassword"],
                Catalog=ConfigurationSettings.AppSettings["Catalog"]
            };

            // Lower-casing first means "Oracle" and "SQLServer" both match. A missing DBType
            // setting makes the indexer return null, and ToLower then throws.
            if (ConfigurationSettings.AppSettings["DBType"].ToLower()=="oracle")
            {
                connnection.DBType = DatabaseType.Oracle;

            }
            else if (ConfigurationSettings.AppSettings["DBType"].ToLower() == "sqlserver")
            {
                connnection.DBType = DatabaseType.SqlServer;

            }
            return connnection;
        }
    }
}
