/*
 * Applies a numeric width format to text produced for a variable in a stamp. The format comes from
 * the NumberFormat entry of a match table and is an optional '-' for left alignment, an optional
 * '0' for zero padding, and then a minimum width. GetNumberFormatOptions splits the format and
 * ApplyNumberFormatting pads the text. The FormatNumber overloads join the two and differ only in
 * whether the warning names a node or a publication and which logger receives it. GetNumberOption
 * returns just the width.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using log4net;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class NumberFormatVariableDefinition : VariableDefinition
    {
        #region Constructors

        /// <summary>
        /// Property initializers run before this body, so the name and pattern are already set when
        /// they are copied into the base fields.
        /// </summary>
        public NumberFormatVariableDefinition()
        {
            _type    = VariableDefinitionType.Number;
            _varName = NumberFormatVarName;
            _regex   = NumberFormatRegex;
        }

        #endregion

        #region Variable Definition

        public string NumberFormatVarName { get; } = "NumberFormat";
        /// <summary>
        /// Matches an optional minus followed by digits, such as "-05" or "12".
        /// </summary>
        public string NumberFormatRegex { get; } = @"[-]?[\d]+";

        #endregion

        #region Methods

        /// <summary>
        /// Reads the format left to right: "-05" gives left alignment, zero padding and 5 places,
        /// while "12" gives right alignment, space padding and 12 places. Anything after the flags
        /// that is not a whole number yields -1 places.
        /// </summary>
        private void GetNumberFormatOptions(string format, out bool leftAlign, out bool paddingZero, out int numPlaces)
        {
            int i = 0;

            leftAlign = false;

            if (format[i] == '-')
            {
                leftAlign = true;
                i++;
            }

            paddingZero = false;

            // The zero check uses the index after any minus, so the flags must come in the order
            // '-' then '0'.
            if (format[i] == '0')
            {
                paddingZero = true;
                i++;
            }

            try
            {
                // For "0" alone the remainder is empty, and this ends as -1 whether the validator
                // rejects it or the conversion throws.
                string szPlaces = format.Substring(i);
                IStringFormatValidator validator = new StringFormatValidator();

                if (validator.IsNumeric(szPlaces, false))
                    numPlaces = Convert.ToInt32(szPlaces);
                else
                    numPlaces = -1;
            }
            catch
            {
                numPlaces = -1;
            }
        }

        /// <summary>
        /// Returns -1 when the table has no NumberFormat entry.
        /// </summary>
        public int GetNumberOption(Hashtable matchValues)
        {
            if (!matchValues.ContainsKey(NumberFormatVarName))
            {
                return -1;

            }

            string szFormat = matchValues[NumberFormatVarName].ToString();

            GetNumberFormatOptions(szFormat, out var leftAlign, out var paddingZero, out var numSpaces);

            // A zero-padding flag with an unusable width is reported as 0 rather than -1. So "0"
            // yields 0 here, even though FormatNumber treats the same format as invalid and logs a
            // warning.
            if (paddingZero && numSpaces < 0)
                numSpaces = 0;

            return numSpaces;
        }

        /// <summary>
        /// Pads only when the width exceeds the text length: "7" with width 3 becomes "007" when
        /// zero padded and right aligned, or "7  " when space padded and left aligned. Text already
        /// at or beyond the width, and a width of 0, come back unchanged.
        /// </summary>
        private string ApplyNumberFormatting(string newValue, bool leftAlign, bool paddingZero, int numSpaces)
        {
            if (numSpaces > newValue.Length)
            {
                //do number format
                string letters = null;

                // Builds (width minus text length) pad characters, which are all zeros or all
                // spaces.
                for (int i = 0; i < numSpaces - newValue.Length; i++)
                {
                    if (paddingZero)
                    {
                        letters += "0";
                    }
                    else
                    {
                        letters += " ";
                    }
                }

                if (leftAlign)
                {
                    return newValue + letters;
                }
                else
                {
                    return letters + newValue;
                }
            }
            else
            {
                return newValue;
            }
        }

        /// <summary>
        /// Without a NumberFormat entry the text is returned untouched and nothing is logged. With
        /// an invalid width, a warning naming the node goes to the log writer and the text is still
        /// returned unpadded.
        /// </summary>
        public string FormatNumber(Hashtable matchValues, string newValue, IPubNode node, ILogWriter logger)
        {
            if (!matchValues.ContainsKey(NumberFormatVarName))
                return newValue;

            string szFormat = matchValues[NumberFormatVarName].ToString();

            GetNumberFormatOptions(szFormat, out var leftAlign, out var paddingZero, out var numSpaces);

            if (numSpaces > -1)
            {
                return ApplyNumberFormatting(newValue, leftAlign, paddingZero, numSpaces);
            }
            else
            {
                string szMsg = "There was an improperly formatted variable for node {0}.  The ";
                szMsg += "minimum number of places contains some invalid characters (non-numbers).  ";
                szMsg += "Stamp will be formatted without any padding, alignment, and minimum spaces.";
                szMsg = string.Format(szMsg, node.Name);

                logger.Write(szMsg, MessageSeverity.Warning, string.Empty);
                return newValue;
            }
        }

        /// <summary>
        /// Same flow as the node overload, but the warning names the publication.
        /// </summary>
        public string FormatNumber(Hashtable matchValues, string newValue, IPublication pub, ILogWriter logger)
        {
            if (!matchValues.ContainsKey(NumberFormatVarName))
                return newValue;

            string szFormat = matchValues[NumberFormatVarName].ToString();

            GetNumberFormatOptions(szFormat, out var leftAlign, out var paddingZero, out var numSpaces);

            if (numSpaces > -1)
            {
                return ApplyNumberFormatting(newValue, leftAlign, paddingZero, numSpaces);
            }
            else
            {
                string szMsg = "There was an improperly formatted variable for Publication {0}.  The ";
                szMsg += "minimum number of places contains some invalid characters (non-numbers).  ";
                szMsg += "Stamp will be formatted without any padding, alignment, and minimum spaces.";
                szMsg = string.Format(szMsg, pub.Name);

                logger.Write(szMsg, MessageSeverity.Warning, string.Empty);
                return newValue;
            }
        }

        /// <summary>
        /// Same flow, but the warning goes through the log4net logger's Warn instead of the log
        /// writer.
        /// </summary>
        public string FormatNumber(Hashtable matchValues, string newValue, IPubNode node, ILog logger)
        {
            if (!matchValues.ContainsKey(NumberFormatVarName))
                return newValue;

            string szFormat = matchValues[NumberFormatVarName].ToString();

            GetNumberFormatOptions(szFormat, out var leftAlign, out var paddingZero, out var numSpaces);

            if (numSpaces > -1)
            {
                return ApplyNumberFormatting(newValue, leftAlign, paddingZero, numSpaces);
            }
            else
            {
                string szMsg = "There was an improperly formatted variable for node {0}.  The ";
                szMsg += "minimum number of places contains some invalid characters (non-numbers).  ";
                szMsg += "Stamp will be formatted without any padding, alignment, and minimum spaces.";
                szMsg = string.Format(szMsg, node.Name);

                logger.Warn(szMsg);
                return newValue; 
            }
        }

        public string FormatNumber(Hashtable matchValues, string newValue, IPublication pub, ILog logger)
        {
            if (!matchValues.ContainsKey(NumberFormatVarName))
                return newValue;

            string szFormat = matchValues[NumberFormatVarName].ToString();

            GetNumberFormatOptions(szFormat, out var leftAlign, out var paddingZero, out var numSpaces);

            if (numSpaces > -1)
            {
                return ApplyNumberFormatting(newValue, leftAlign, paddingZero, numSpaces);
            }
            else
            {
                string szMsg = "There was an improperly formatted variable for publication {0}.  The ";
                szMsg += "minimum number of places contains some invalid characters (non-numbers).  ";
                szMsg += "Stamp will be formatted without any padding, alignment, and minimum spaces.";
                szMsg = string.Format(szMsg, pub.Name);

                logger.Warn(szMsg);
                return newValue;
            }
        }

        #endregion
    }
}
