/*
 * Names the supported document-management drivers as string constants, and maps a driver name in
 * any casing to its canonical spelling.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Entity
{
    public class DmsDriver
    {
        public const string FileSystem = "File System";
        public const string Documentum = "Documentum";

        public const string FirstDoc = "FirstDoc";

        public const string SharePoint2013 = "SharePoint2013";
        public const string TortenexVault = "TortenexVault";
        public const string AmazonS3 = "AmazonS3";
        public const string Cara = "Cara";

        /// <summary>
        /// Builds a new list on each call, holding six of the constants in a fixed order; FirstDoc
        /// is not among them.
        /// </summary>
        public static List<string> GetDmsDrivers()
        {
            var driverList = new List<string>();
            driverList.Add(FileSystem);
            driverList.Add(Documentum);
            driverList.Add(SharePoint2013);
            driverList.Add(TortenexVault);
            driverList.Add(AmazonS3);
            driverList.Add(Cara);
            return driverList;
        }

        /// <summary>
        /// Compares using the invariant culture and ignoring case, so "amazons3" yields "AmazonS3".
        /// Only names in the list above match, and an unknown or null name yields an empty string,
        /// never null.
        /// </summary>
        public static string GetDmsDriver(string dmsDriver)
        {
            var drivers = GetDmsDrivers();
            var driver = string.Empty;
            foreach (var item in drivers)
            {
                if (string.Equals(dmsDriver, item, StringComparison.InvariantCultureIgnoreCase))
                {
                    driver = item;
                    break;
                }
            }
            return driver;
        }
    }
}
