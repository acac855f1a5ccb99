/*
 * Compares strings with Windows logical ordering through StrCmpLogicalW, so "file2" sorts before
 * "file10". A null is treated as an empty string, and the descending constructor sets modifier to
 * -1 so every result is negated.
 */
using System.Collections.Generic;
using VELTATIA.TRS.eCTD.Main.Logic.Wizards;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Comparers
{
    public class NaturalStringComparer : IComparer<string>
    {
        private readonly int modifier = 1;

        public NaturalStringComparer(bool descending)
        {
            if (descending)
            {
                modifier = -1;
            }
        }

        public NaturalStringComparer()
            : this(false)
        {
        }

        public int Compare(string a, string b)
        {
            return SafeNativeMethods.StrCmpLogicalW(a ?? "", b ?? "") * modifier;
        }
    }
}
