// Stand-in for the GARVANEX licence library (GARVANEX.License.*), which is not to be had. It
// always refuses: no licence file is read, no feature is supported, no product is licensed.
using System;

namespace GARVANEX.License.Interface
{
    public interface ILicense
    {
        string LicensePath { get; }

        string ProductName { get; }

        string ProductVersion { get; }

        string RegisteredTo { get; }

        string SerialNumber { get; }

        LicenseType LicenseType { get; }

        void LoadLicense(string licensePath);

        void Save(string licensePath);

        bool IsValid();

        bool IsValid(bool checkExpiration);

        void GetExpirationDateInfo(out DateTime startDate, out DateTime endDate);

        ILicenseFeature FeatureSupported(string module, string feature);
    }
}
