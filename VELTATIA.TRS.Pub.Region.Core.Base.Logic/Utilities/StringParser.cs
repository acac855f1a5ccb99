using System;
using System.Collections;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using log4net;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Utilities
{
    /// <summary>
    /// Turns a list of level numbers with ranges into a sorted list of distinct numeric strings.
    /// </summary>
    public class StringParser : IStringParser
    {
        #region Public Functions
        /// <summary>
        /// Parses input string from the ELMS PDF file to store the values.
        /// </summary>
        /// <param name="levels">String Levels</param>
        /// <returns>Parsed values</returns>
        public ArrayList ParseLevelString(String levels)
        {
            // Keys are strings, so the order is by default string comparison, not by number. For
            // example "10" sorts before "2".
            System.Collections.SortedList sorted = new SortedList();
            // Holds the result. It is never empty on return, but null is returned for a bad range.
            ArrayList resultList = new ArrayList();
            if (levels == null)
            {
                // Null input gives ["0"], the same as input with no valid numbers.
                resultList.Add("0");
                return resultList;
            }

            //Single values or Multiple values within Levels are seperated by ComaS. ex:- 1, 11, etc... and stored into a string array.
            String[] temp = levels.Split(',');
            foreach (String item in temp)
            {
                // Spaces around each comma part are ignored.
                String trimItem = item.Trim();
                //If the value contains a "-" symbol, it means the values are specified as a range using something like 1-10, which is to be processed
                if (trimItem.IndexOf("-") >= 0)
                {
                    // An empty result means the range was not two numbers or was reversed.
                    String processed = ProcessRanges(trimItem);
                    if (processed.Length > 0)
                    {
                        // The list that ProcessRanges built is split back into single values.
                        String[] vars = processed.Split(',');
                        foreach (String vari in vars)
                        {
                            String trimVari = vari.Trim();
                            // Numbers already present from earlier items are skipped, so
                            // overlapping ranges give no duplicates.
                            if (!sorted.ContainsKey(trimVari) && this.IsNumber(trimVari))
                            {
                                // "05" and "5" are different keys and both stay.
                                sorted.Add(trimVari, trimVari);
                            }
                        }
                    }
                    else 
                    {
                        // One bad range fails the whole input with null, not just that part.
                        return null;
                    }
                }
                // A part that is not a number and has no dash is ignored quietly.
                if (trimItem.IndexOf("-") < 0 && this.IsNumber(trimItem))
                {
                    //Entry is not Duplicate. -So add it to the List.
                    if (!sorted.ContainsKey(trimItem))
                    {
                        // Key and value are the same string.
                        sorted.Add(trimItem, trimItem);
                    }
                }
            }

            //Move the Array List values to the array
            IDictionaryEnumerator en = sorted.GetEnumerator();
            // Values come out in the SortedList's key order.
            while (en.MoveNext())
            {
                // Every entry is a string.
                resultList.Add(en.Value);
            }

            //Handling the "ALL" values.
            if (levels.ToLower() == "all")
            {
                resultList.Add("all");
            }
            //Return 0 by default
            if (resultList.Count == 0)
            {
                // Empty or all-invalid input gives ["0"], never an empty list.
                resultList.Add("0");
            }

            // Returns null only for a bad range.
            return resultList;
        }

        /// <summary>
        /// Modified fn to include space as seperator (during Step 1 relay) in addition to comma
        /// </summary>
        /// <param name="levels">String Levels</param>
        /// <returns>Parsed values</returns>
        public ArrayList ParseLevelStringWithSpaces(String levels)
        {
            // Same as ParseLevelString, but the parts are split on single spaces as well as commas.
            System.Collections.SortedList sorted = new SortedList();
            ArrayList resultList = new ArrayList();
            if (levels == null)
            {
                // Null input gives ["0"].
                resultList.Add("0");
                return resultList;
            }

            //Modified for Step1 Relay, to include space as seperator in addition to comma
            //Single values or Multiple values within Levels are seperated by ComaS. ex:- 1, 11, etc... and stored into a string array.
            String[] temp = levels.Split(' ', ',');
            foreach (String item in temp)
            {
                // Repeated spaces give empty parts. These fail IsNumber and are skipped.
                String trimItem = item.Trim();

                //If the value contains a "-" symbol, it means the values are specified as a range using something like 1-10, which is to be processed
                if (trimItem.IndexOf("-") >= 0)
                {
                    // An empty result means the range was not two numbers or was reversed.
                    String processed = ProcessRanges(trimItem);
                    if (processed.Length > 0)
                    {
                        // The list that ProcessRanges built is split back into single values.
                        String[] vars = processed.Split(',');
                        foreach (String vari in vars)
                        {
                            String trimVari = vari.Trim();
                            // Duplicates across parts are skipped.
                            if (!sorted.ContainsKey(trimVari) && this.IsNumber(trimVari))
                            {
                                // Key and value are the same string.
                                sorted.Add(trimVari, trimVari);
                            }
                        }
                    }
                    else
                    {
                        // One bad range fails the whole input with null.
                        return null;
                    }
                }
                // A non-numeric part without a dash is ignored quietly.
                if (trimItem.IndexOf("-") < 0 && this.IsNumber(trimItem))
                {
                    //Entry is not Duplicate. -So add it to the List.
                    if (!sorted.ContainsKey(trimItem))
                    {
                        // Key and value are the same string.
                        sorted.Add(trimItem, trimItem);
                    }
                }
            }

            //Move the Array List values to the array
            IDictionaryEnumerator en = sorted.GetEnumerator();
            // Values come out in the SortedList's key order, which is string order.
            while (en.MoveNext())
            {
                // Every entry is a string.
                resultList.Add(en.Value);
            }

            //Handling the "ALL" values.
            if (levels.ToLower() == "all")
            {
                resultList.Add("all");
            }
            //Return 0 by default
            if (resultList.Count == 0)
            {
                // Empty or all-invalid input gives ["0"].
                resultList.Add("0");
            }

            // Returns null only for a bad range.
            return resultList;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Adds all the values specified in an input range string, generates a string with the complete list of values specified by the range as comma seperated string addition.
        /// </summary>
        /// <param name="input">Entered Range String</param>
        /// <returns>String</returns>
        private String ProcessRanges(String input)
        {
            // Builds a comma-separated list of the values, from start to end inclusive.
            String acumVal = String.Empty;
            int startInt = 0;
            int endInt = 0;
            // This array is replaced right away by the result of Split.
            String[] rangeVals = new String[2];

            //Splitting input into -
            rangeVals = input.Split('-');
            // "-5" gives an empty first part, which IsNumber rejects, so negative ranges return
            // empty.
            if (!IsNumber(rangeVals.GetValue(0).ToString()) || !IsNumber(rangeVals.GetValue(1).ToString()))
                return String.Empty;

            //Retrieving integer values from string object
            startInt = System.Convert.ToInt32(rangeVals.GetValue(0).ToString());
            // Converted the same way as the start. Leading zeros are accepted, so "05" becomes 5.
            endInt = System.Convert.ToInt32(rangeVals.GetValue(1).ToString());

            // A reversed range such as 5-1 is rejected rather than swapped.
            if (startInt > endInt)
                return String.Empty;

            //Computing the complete list of values specified as a range as a comma seperated values
            for (int i = startInt; i <= endInt; i++)
            {
                // Appends each value followed by a comma.
                acumVal = acumVal + i.ToString() + ",";
            }

            // Removes the comma after the last value.
            acumVal = acumVal.TrimEnd(',');
            // Never empty here, since start is at most end.
            return acumVal;
        }

        /// <summary>
        /// Checks and return true if the given value is number
        /// </summary>
        /// <param name="input">String input</param>
        /// <returns>Returns true if it is a number else returns false</returns>
        private Boolean IsNumber(String input)
        {
            // The length check is needed because the pattern "*" would also match an empty string.
            if (input.Length == 0)
            {
                // An empty string is not a number.
                return false;
            }
            // ASCII digits only. Signs, spaces and decimal points fail.
            Regex regex = new Regex("^[0-9]*$");

            // The whole string must match.
            if (regex.IsMatch(input))
                return true;
            // Anything other than digits fails.
            return false;

        }
        #endregion
    }
}
