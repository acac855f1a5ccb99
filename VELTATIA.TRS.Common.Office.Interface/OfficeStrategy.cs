/*
 * Turns a suite name into an OfficeStrategy value with the same case-insensitive matching as
 * OfficeAssemblyHelper, returning an enum instead of an assembly name.
 */
namespace VELTATIA.TRS.Common.Office.Interface
{
    public enum OfficeStrategy
    {
        MSOffice,
        LibreOffice
    }

    public static class OfficeStrategyHelper
    {
        public static OfficeStrategy GetOfficeStrategy(string officeSuite)
        {
            // MSOffice is the starting value, so null, empty and every unrecognized name return
            // it.
            OfficeStrategy strategy = OfficeStrategy.MSOffice;

            if (!string.IsNullOrEmpty(officeSuite))
            {
                switch (officeSuite.ToLower())
                {
                    // "libre" is accepted here alongside "lo" and "libreoffice". For example,
                    // "Libre" lowercases to "libre" and yields LibreOffice.
                    case "lo":
                    case "libre":
                    case "libreoffice":
                        strategy = OfficeStrategy.LibreOffice;
                        break;
                    case "ms":
                    case "msoffice":
                    case "microsoft":
                    case "microsoftoffice":
                        strategy = OfficeStrategy.MSOffice;
                        break;

                    default:
                        strategy = OfficeStrategy.MSOffice;
                        break;
                }
            }

            return strategy;
        }
    }
}
