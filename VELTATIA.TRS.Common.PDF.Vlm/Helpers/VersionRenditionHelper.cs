/*
 * Checks and parses version strings of the form "major.minor".
 */
using System.Linq;

namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    public class VersionRenditionHelper
    {
        /// <summary>
        /// True when the string has at most one dot: "1.2" passes and "1.2.3" fails.
        /// </summary>
        public bool VersionFilterring(string pchVersion)
        {
            if (pchVersion.Count(f => f == '.') > 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses "3" as 3 and 0, and "1.5" as 1 and 5. With no dot, the first character must be a
        /// digit, so "-3" is rejected and "" throws. The out values may change even on failure:
        /// "1.2.3" returns false with major 1 and minor 0, because TryParse sets 0 when it fails.
        /// </summary>
        public bool GetVersionFromFloadString(string sVersion, out int pnMajor, out int pnMinor)
        {
            pnMajor = -1;
            pnMinor = -1;
            int index = sVersion.IndexOf('.');
            if (index < 0)
            {
                if (!char.IsDigit(sVersion[0]))
                {
                    return false;
                }

                if (int.TryParse(sVersion, out pnMajor))
                {
                    pnMinor = 0;
                    return true;
                }
                return false;
            }
            string majorVersion = sVersion.Substring(0, index);
            string minorVersion = sVersion.Substring(index + 1);
            if (int.TryParse(majorVersion, out pnMajor))
            {
                if (int.TryParse(minorVersion, out pnMinor))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
