using System;
using System.Collections;
using System.Text;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// How the nodes of one tree level are numbered: the first number, the step, the number style
    /// and the format of the full node number. In FormatString, %1 to %9 stand for the current
    /// number of levels 1 to 9, each in its own style (e.g. "%1.%2" gives "2.3").
    /// </summary>
    public class AutoNumberLevel : IAutoNumberLevel
    {
        private int? _current;

        public AutoNumberLevel()
        {
            Level = 1;
            StartAt = 1;
            IncrementBy = 1;
            NumberType = AutoNumberType.Number;
            FormatString = "%1";
        }

        public bool ContinuousNumbering { get; set; }

        public string FormatString { get; set; }

        public int IncrementBy { get; set; }

        public int Level { get; set; }

        public AutoNumberType NumberType { get; set; }

        public int StartAt { get; set; }

        /// <summary>
        /// Sets up the level with the default numbering: arabic numbers from 1 by 1, and a format
        /// that joins the numbers of every level down to this one with dots ("%1.%2.%3").
        /// </summary>
        public void Initialize1Param(int level)
        {
            Level = level;
            StartAt = 1;
            IncrementBy = 1;
            NumberType = AutoNumberType.Number;
            ContinuousNumbering = false;
            var format = new StringBuilder();
            for (int i = 1; i <= level; i++)
            {
                if (i > 1) format.Append('.');
                format.Append('%').Append(i);
            }
            FormatString = format.ToString();
        }

        /// <summary>
        /// Advances this level's number (StartAt for the first node, then by IncrementBy), stores
        /// its text in levels under the level, and returns FormatString with the numbers of the
        /// levels it names.
        /// </summary>
        public string GetCurrentNodeNumber(int level, ref Hashtable levels)
        {
            if (levels == null) levels = new Hashtable();
            _current = _current.HasValue ? _current.Value + IncrementBy : StartAt;
            levels[Level] = FormatNumber(_current.Value);

            var format = FormatString ?? string.Empty;
            var result = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] == '%' && i + 1 < format.Length && char.IsDigit(format[i + 1]))
                {
                    int placeholder = format[i + 1] - '0';
                    result.Append(levels.ContainsKey(placeholder) ? Convert.ToString(levels[placeholder]) : string.Empty);
                    i++;
                }
                else
                {
                    result.Append(format[i]);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Starts the level again at StartAt, when the level above it takes a new number.
        /// Continuous levels keep counting.
        /// </summary>
        public void Restart()
        {
            if (!ContinuousNumbering)
                _current = null;
        }

        public int CompareTo(object obj)
        {
            var other = obj as IAutoNumberLevel;
            return other == null ? 1 : Level.CompareTo(other.Level);
        }

        private string FormatNumber(int number)
        {
            switch (NumberType)
            {
                case AutoNumberType.LowerLetter:
                    return ToLetters(number).ToLowerInvariant();
                case AutoNumberType.UpperLetter:
                    return ToLetters(number);
                case AutoNumberType.RomanNumeral:
                    return new NumToRomanNumeral().NumberToRomanNumeral(number);
                case AutoNumberType.RomanNumeralUnicode:
                    return new NumToRomanNumeral().NumberToRomanNumeralUnicode(number);
                default:
                    return number.ToString();
            }
        }

        /// <summary>
        /// 1 is "A", 26 "Z", 27 "AA" (as spreadsheet columns); numbers below 1 have no letter.
        /// </summary>
        private static string ToLetters(int number)
        {
            var letters = new StringBuilder();
            while (number > 0)
            {
                number--;
                letters.Insert(0, (char)('A' + number % 26));
                number /= 26;
            }
            return letters.ToString();
        }
    }
}
