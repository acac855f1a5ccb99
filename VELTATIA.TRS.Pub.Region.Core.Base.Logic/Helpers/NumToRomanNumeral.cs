/*
 * Converts integers to Roman numerals, either as ASCII letters or as Unicode numeral characters.
 * Both public methods return "N" for zero. Otherwise each passes two parallel tables, values in
 * descending order and the matching numeral strings, to BuildNumber. BuildNumber repeatedly
 * subtracts the largest value that still fits and appends its numeral.
 */
using System;
using System.Text;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers
{
    public class NumToRomanNumeral
    {
        public string NumberToRomanNumeral(int number)
        {
            if (number == 0) return "N";

            // The subtractive pairs (900, 400, 90, 40, 9, 4) keep the greedy pass from emitting
            // four repeated symbols below 4000. For example, 1994 gives M, then CM at 994, XC at
            // 94 and IV at 4, which is "MCMXCIV". From 4000 up, M simply repeats.
            int[] values = new int[] {  1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

            return BuildNumber(number, values, numerals);
        }

        public string NumberToRomanNumeralUnicode(int number)
        {
            if (number == 0) return "N";

            //I = U + 2160;
            //V = U + 2164;
            //X = U + 2169;
            //L = U + 216C;
            //C = U + 216D;
            //D = U + 216E;
            //M = U + 216F;

            int[] values = new int[] { 10000, 9000, 5000, 4000, 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            // Each entry pairs with the value at the same index, and the table runs up to 10000.
            // The entry for 9 is a single character rather than a two-character pair.
            string[] numerals = new string[] { Convert.ToString('\u2182'),
                Convert.ToString('\u216F') + Convert.ToString('\u2182'),
                Convert.ToString('\u2181'),
                Convert.ToString('\u216F') + Convert.ToString('\u2181'),
                Convert.ToString('\u216F'),
                Convert.ToString('\u216D') + Convert.ToString('\u216F'),
                Convert.ToString('\u216E'),
                Convert.ToString('\u216D') + Convert.ToString('\u216E'),
                Convert.ToString('\u216D'),
                Convert.ToString('\u2169') + Convert.ToString('\u216D'),
                Convert.ToString('\u216C'),
                Convert.ToString('\u2169') + Convert.ToString('\u216C'),
                Convert.ToString('\u2169'),
                Convert.ToString('\u2168'),
                Convert.ToString('\u2164'),
                Convert.ToString('\u2163'),
                Convert.ToString('\u2160') };

            return BuildNumber(number, values, numerals);
        }

        /// <summary>
        /// Negative input appends nothing and returns an empty string, because every table value is
        /// greater than it.
        /// </summary>
        private string BuildNumber(int number, int[] values, string[] numerals)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < numerals.Length; i++)
            {
                // if there are numerals remaining, append them
                while (number >= values[i])
                {
                    number -= values[i];
                    result.Append(numerals[i]);
                }
            }

            return result.ToString();
        }
    }
}
