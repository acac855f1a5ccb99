// Stand-in for the GARVANEX licence library (GARVANEX.License.*), which is not to be had. It
// always refuses: LoadLicense keeps only the path, the licence document stays empty, the licence
// is never valid, its type is Failed, it names no holder, serial number or product, its dates
// are empty, and no feature is supported. Save writes nothing.
using System;
using System.Xml;
using GARVANEX.License.Interface;

namespace GARVANEX.License.Implementation
{
    public class License : ILicense
    {
        public License()
        {
            LicenseDocument = new XmlDocument();
        }

        protected XmlDocument LicenseDocument { get; }

        public string LicensePath { get; private set; }

        public string ProductName => null;

        public string ProductVersion => null;

        public string RegisteredTo => null;

        public string SerialNumber => null;

        public LicenseType LicenseType => LicenseType.Failed;

        public void LoadLicense(string licensePath)
        {
            LicensePath = licensePath;
        }

        public void Save(string licensePath)
        {
        }

        public bool IsValid()
        {
            return false;
        }

        public bool IsValid(bool checkExpiration)
        {
            return false;
        }

        public void GetExpirationDateInfo(out DateTime startDate, out DateTime endDate)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
        }

        public ILicenseFeature FeatureSupported(string module, string feature)
        {
            return null;
        }
    }
}
