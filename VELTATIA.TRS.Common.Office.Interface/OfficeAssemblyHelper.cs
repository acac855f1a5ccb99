/*
 * Maps an office-suite setting to the name of the driver assembly to load, with the Microsoft
 * assembly as the result for null, empty or unrecognized values.
 */
namespace VELTATIA.TRS.Common.Office.Interface
{
    public static class OfficeAssemblyHelper
    {
        public static string MSOfficeAssembly = "VELTATIA.DRALEVO.Common.Office.Microsoft";
        public static string LibreOfficeAssembly = "VELTATIA.DRALEVO.Common.Office.LibreOffice";
        public static string LibreOfficeCOMAssembly = "VELTATIA.DRALEVO.Common.Office.LibreOffice.COM";

        public static string GetAssemblyName(string officeSuite, bool isNetFramework)
        {
            string assemblyName = "";

            if (string.IsNullOrEmpty(officeSuite))
            {
                return MSOfficeAssembly;
            }

            // ToLower makes the match case-insensitive, so "LO" and "LibreOffice" both select
            // LibreOffice.
            switch (officeSuite.ToLower())
            {
                case "lo":
                case "libreoffice":
                    // A .NET Framework host gets the plain LibreOffice driver and any other host
                    // gets the COM variant. For example, "lo" with isNetFramework false returns
                    // VELTATIA.DRALEVO.Common.Office.LibreOffice.COM.
                    assemblyName = isNetFramework ? LibreOfficeAssembly : LibreOfficeCOMAssembly;
                    break;
                case "ms":
                case "msoffice":
                case "microsoft":
                case "microsoftoffice":
                // Any other value falls through to Microsoft; "libre" is one of them here,
                // although OfficeStrategyHelper accepts it.
                default:
                    assemblyName = MSOfficeAssembly;
                    break;
            }

            return assemblyName;
        }
    }
}
