/*
 * Orders strings so that embedded digit runs compare by numeric value, as in "Doc 2" before "Doc
 * 10". Compare splits each string at spaces and compares it word by word through
 * CompareWithoutSpace, which splits each word into text and digit runs. Strings without a digit
 * are reported equal.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    public class OrdinalStringComparer : IComparer<string>
    {
        #region Constructors
        public OrdinalStringComparer()
            : this(true)
        {
        }
        #endregion

        #region Fields
        private bool _ignoreCase = true;
        #endregion

        #region Constructors
        public OrdinalStringComparer(bool ignoreCase)
        {
            this._ignoreCase = ignoreCase;
        }
        #endregion

        #region IComparer<string> Implementation
        public int Compare(string x, string y)
        {
            // Returns 0 when either string is null, empty or has no digit, so "abc" and "abd"
            // count as equal.
            if (!((x != null || y != null) && IsContainsAMixOfLettersAndNumbers(x) && IsContainsAMixOfLettersAndNumbers(y)))
            {
                return 0;
            }
            int back = 0;
            var xx = x.Split(' ');
            var yy = y.Split(' ');
            for (var i = 0; back == 0 && i < xx.Length && i < yy.Length; ++i)
            {
                back = CompareWithoutSpace(xx[i], yy[i]);
            }

            // When all shared words match, the string with more words sorts later.
            if (back == 0)
            {
                if (xx.Length > yy.Length)
                {
                    back = 1;
                }
                else if (xx.Length < yy.Length)
                {
                    back = -1;
                }
            }

            return back;
        }
        #endregion

        #region Methods
        int CompareWithoutSpace(string x, string y)
        {
            StringComparison comparisonType = this._ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            // Dividing alphabet and numbers.
            var xx = Regex.Split(x.Replace(" ", ""), @"([0-9]+)");
            var yy = Regex.Split(y.Replace(" ", ""), @"([0-9]+)");
            int intResult = 0;

            // Regex.Split keeps the captured digit runs, so "a12b" gives "a", "12", "b" and "12"
            // gives "", "12", "". The parts are then compared pairwise by index.
            for (var i = 0; intResult == 0 && i < xx.Length && i < yy.Length; ++i)
            {
                int xNumber = -1;
                int yNumber = -1;
                // Digit runs compare by value, so "007" equals "7", and because both values are
                // non-negative the difference cannot overflow. A run too long for int fails
                // TryParse and is compared as text.
                if (int.TryParse(xx[i], out xNumber))
                {
                    // X is number.
                    if (int.TryParse(yy[i], out yNumber))
                    {
                        // Y is number.
                        intResult = xNumber - yNumber;
                    }
                    else
                    {
                        // Y is not number.
                        intResult = 1;
                    }

                    continue;
                }

                intResult = string.Compare(xx[i], yy[i], comparisonType);
            }

            if (intResult == 0 && xx.Length > yy.Length)
            {
                intResult = 1;
            }
            else if (intResult == 0 && xx.Length < yy.Length)
            {
                intResult = -1;
            }

            return intResult;
        }

        /// <summary>
        /// Returns true whenever the string has any digit 0-9, because splitting on digit runs then
        /// yields three or more parts. An all-digit string such as "12" passes too.
        /// </summary>
        bool IsContainsAMixOfLettersAndNumbers(string x)
        {
            if (string.IsNullOrEmpty(x))
            {
                return false;
            }

            var re = Regex.Split(x.Replace(" ", ""), @"([0-9]+)");

            return re.Count() >= 2 ? true : false;
        }
        #endregion
    }
}
