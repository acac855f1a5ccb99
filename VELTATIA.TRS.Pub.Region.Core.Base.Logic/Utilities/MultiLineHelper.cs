using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using Unity;
using Unity;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using log4net;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Utilities
{
    /// <summary>
    /// Measures label text with IText widths and splits it into lines that fit PDF cells of a given
    /// width.
    /// </summary>
    public class MultiLineHelper : IMultiLineHelper
    {
        /// <summary>
        /// Unity injects this factory. GetMultilineLabel and GetMultilineLabelEx call it and throw
        /// if it was never set.
        /// </summary>
        [Dependency]
        public Func<IText> CreatePdfText { get; set; }

        /// <summary>
        /// Only GetMultilineLabelTableEx logs, and only when its failsafe loop count is exceeded.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(MultiLineHelper));

        #region CH2-SPRING12
        /// <summary>
        /// Determines the beginning break point character that determines
        /// where to start looking for seperator characters if no manual break
        /// point is found (i.e. '#').  Based on the number of characters that can
        /// be placed within the width of a given cell, we assume that the
        /// 1st line of any cell should have a minimum        of 75% of the
        /// characters filled before looking for a seperator character.
        /// </summary>
        /// <param name="breakIdx"></param>
        /// <param name="numCharsInWidth"></param>
        /// <returns></returns>
        private int GetBreakIndex(int breakIdx, int numCharsInWidth)
        {
            // For example, 40 characters per width gives floor(30.0) = 30, so a separator must be
            // at index 30 or later to count.
            var bi = (int)Math.Floor(numCharsInWidth * 0.75);
            // The caller's value is only ever raised, never lowered.
            return ((breakIdx < bi) ? bi : breakIdx);
        }

        /// <summary>
        /// Returns the index of the 1st seperator character found - seperator chars
        /// must be contained within the 'seps' variable and will be found by a reverse
        /// string search.  Note that the seperator should be the same character as
        /// the character or else they will be stripped.
        /// </summary>
        /// <param name="curText"></param>
        /// <param name="seps"></param>
        /// <returns></returns>
        private int GetSeperatorIndex(string curText, char[] seps)
        {
            // The search runs from the end, so the last whitespace or separator is returned, which
            // makes the first line as long as possible.
            for (int i = (curText.Length - 1); i >= 0; i--)
            {
                char c = curText[i];
                // Whitespace always counts as a separator, even when seps is empty.
                if (Char.IsWhiteSpace(c) || (Array.IndexOf(seps, c) > -1))
                    return i;
            }

            // -1 means no separator anywhere in the text.
            return -1;
        }

        /// <summary>
        /// <newpara>
        /// Given a starting 'numOfCharsToAdd' and available 'width', returns the number of characters that fit in
        /// 'textRemaining' param. </newpara>
        /// <newpara>This method was written to correct a situation in which default 'FixedCellHeight' of 25, that was
        /// hard-coded in the fixed text-box proviso, which caused LBC Match Cells containing full 200 character string
        /// to wrap within a cell that was 134 pt wide and 168 pt high.   The method we were using to compute the
        /// number of characters that fit within the cell, multiplied the average lower-cell (non-capita) char width
        /// by the Width of the Text Cell.  The logic for 'GetMultilineLabelTableEx()' method was correct, however,
        /// the logic to determine the width of any given line depended solely on the 'GetNumCharsInWidth()' *(method),
        /// and this does not appear have been thoroughly tested against cell containing capital letters   (i.e.
        /// 'GetNumCharsInWidth() returns the full lengthof the string even though it exceeds the required width).</newpara>
        /// </summary>
        /// <param name="numOfCharsToAdd"></param>
        /// <param name="width"></param>
        /// <param name="textRemaining"></param>
        /// <param name="pdfText"></param>
        /// <returns></returns>
        public int GetNumCharsInWidth(int numOfCharsToAdd, int width, string textRemaining, IText pdfText)
        {
            // Set when the request reaches past the text. The widening loop then stops early
            // because nothing is left to add.
            bool endOfLimit = false;
            string fitString;
            /*   In case the number to chars to add is longer than the textRemaining, we shorten.   NOTE, we need set
                 boolean flag to inidate we are at the end of cell, otherwise the we don't test eqauls/less than  */
            if (numOfCharsToAdd < textRemaining.Length)
            {
                // numOfCharsToAdd is an estimate from average character width. The loops below
                // correct it using measured widths.
                fitString = textRemaining.Substring(0, numOfCharsToAdd);
            }
            else
            {
                endOfLimit = true;
                fitString = textRemaining;
                // The starting count is clamped to the text length, so Substring never goes past
                // the end.
                numOfCharsToAdd = fitString.Length;
            }

            // Determine the actual width
            var actWidth = pdfText.GetWidthOfText(fitString);
            // For example, a 134-point cell with an estimate of 30 that measures 140 shrinks one
            // character at a time until it measures 134 or less.
            var numOfCharsThatFit = numOfCharsToAdd;

            // If width is greater than the width, decrement charAmnt until they fit
            if (actWidth > width)
            {
                do
                {
                    // If even one character is too wide, this reaches 0 and returns 0, which the
                    // caller treats as a failure.
                    numOfCharsThatFit--;
                    fitString = textRemaining.Substring(0, numOfCharsThatFit);
                    actWidth = pdfText.GetWidthOfText(fitString);
                } while (actWidth > width);
                // The result is the largest prefix no wider than the width.
                return numOfCharsThatFit;
            }
            // If width is less than the width, keep incrementing starring char positing until they don't
            else if (actWidth < width)
            {
                // If we're at end of the limit, then the are no more chars to add.
                if (endOfLimit) return numOfCharsThatFit;

                // Otherwise, we're not sure how many actual characters fit.
                bool continueTest;
                // The count grows until the measured width reaches the target or the text runs
                // out.
                do
                {
                    numOfCharsThatFit++;
                    fitString = textRemaining.Substring(0, numOfCharsThatFit);
                    actWidth = pdfText.GetWidthOfText(fitString);
                    // Stops once a measure reaches the width. The same check also stops at the end
                    // of the text.
                    continueTest = ((actWidth < width) && (numOfCharsThatFit < textRemaining.Length));
                } while (continueTest);

                // Returns one less than the last count tried only when that count measured over
                // the width; an exact fit or the end of the text keeps the last count.
                return (actWidth > width) ? numOfCharsThatFit - 1 : numOfCharsThatFit;
            }
            // Special case.  If they equal, the exact amount of chars fit the width                            
            else
            {
                // An exact match means the whole estimate fits.
                return numOfCharsThatFit;
            }
        }

        /// <summary>
        /// Specialized needed to handle variable-width labels with specific line count requirements inside
        /// a table or other primitive - this algorithm is a bit faster and is targeted towards LBC match
        /// labels where we prefer to try to break on the manual break chars ('#') or whitespaces.  If we
        /// don't find these characters, we extend the string to the next character (left-to-right) and break
        /// it (this causes the wierd line wrapping (i.e. starts at the edge and wraps around to the left
        /// after the 1st character instead of the traditional method of wrapping on a the previous token)
        /// </summary>
        /// <param name="pdfText"></param>
        /// <param name="manualBreakChar"></param>
        /// <param name="width"></param>
        /// <param name="numOfLines"></param>
        /// <param name="breakIdx"></param>
        /// <param name="failSafeCount"></param>
        /// <param name="seps"></param>
        /// <returns></returns>
        public StringCollection GetMultilineLabelTableEx(IText pdfText, char manualBreakChar, int width, int numOfLines, int breakIdx, int failSafeCount, params char[] seps)
        {
            // Returns at most numOfLines entries. Text past that limit is dropped.
            var retVals = new StringCollection();
            // Assumes pdfText.Text is not null.
            string curText = pdfText.Text.Trim();

            // Check for the empty string
            if (StringHelper.IsNullOrEmpty(curText, false))
            {
                // An empty or blank label returns one empty line, so callers always get at least
                // one entry.
                retVals.Add(curText);
                return retVals;
            }
            // The estimate uses the width of the first character only, so text that starts with a
            // narrow or wide letter makes the guess less accurate. GetNumCharsInWidth corrects it.
            var symWidth = pdfText.GetWidthOfText(curText[0].ToString());
            // A first character of zero width would divide by zero here.
            var numCharsInWidth = (width / symWidth);

            // Change default break index to account for percentage 1st line occupied
            breakIdx = GetBreakIndex(breakIdx, numCharsInWidth);
            // Perform the line break algorithm
            var parts = curText.Split(new[] { '\n' });
            // Lines separated by "\n" in the source are wrapped separately. All of them share
            // numOfLines and breakIdx.
            foreach (var line in parts)
            {
                curText = line;
                // The failsafe count restarts for each source line.
                int failSafeInc = 0;
                // Must perform an 'infinite loop' algorithm here to perform line breaking at the correct break points
                while (true)
                {
                    // Calculate the number of characters that can actually fit in the line
                    int numCharsToAdd = GetNumCharsInWidth(numCharsInWidth, width, curText, pdfText);
                    // Fails loudly rather than looping forever without consuming any text.
                    if (numCharsToAdd < 1) throw new Exception("Width of text box not able to hold a single character. Failing.");

                    // Five cases follow, in priority order: the rest fits, the next char is
                    // whitespace, a late separator, a short or final line, or a forced break with
                    // manualBreakChar.
                    string retText = curText.Substring(0, numCharsToAdd);
                    // Computed before any branch, but only used by the first and third cases.
                    int sepIdx = GetSeperatorIndex(retText, seps);
                    // If we're returning the whole string, no need to perform a break
                    if ((curText.Length == numCharsToAdd) || ((sepIdx > -1) && (sepIdx == (numCharsToAdd - 1))))
                    {
                        // The remaining text fits, or the cut already falls right after a
                        // separator, so the line is taken as it is.
                        retVals.Add(retText.Trim());
                        // Substring and Remove use the same count, so no text is lost between
                        // lines.
                        curText = curText.Remove(0, numCharsToAdd);
                    }
                    // If the next character is a 'whitespace', remove this and move on, no need to display it
                    else if (Char.IsWhiteSpace(curText[numCharsToAdd]))
                    {
                        // The whitespace at the cut is dropped so that the next line does not
                        // start with it.
                        retVals.Add(retText.Trim());
                        // Removes one extra character to take out that whitespace.
                        curText = curText.Remove(0, (numCharsToAdd + 1));
                    }
                    // If there is a legal seperator, then use it to perform the text break.
                    else if ((sepIdx > -1) && (sepIdx >= breakIdx) && (retText.Length > 3))
                    {
                        // Keeps the separator on this line. Example: "AB-CD-EF" cut at 7 with a
                        // separator at index 5 gives "AB-CD-".
                        retText = retText.Substring(0, sepIdx + 1);
                        // Only separators at or past breakIdx are used, so the first line is at
                        // least 75% full.
                        retVals.Add(retText.Trim());
                        // retText.Length is used here because it was shortened to the separator.
                        curText = curText.Remove(0, retText.Length);
                    }
                    // If we're at the end of the limit or we   can't add any more chars because of maxLines constraint...
                    //   or the character length is less then 3 (stops at 3 char limit for tones/levels)
                    else if ((retText.Length <= 3) || (retVals.Count == (numOfLines - 1)))
                    {
                        // Short pieces of 3 characters or fewer, and the last allowed line, are
                        // cut hard without a break mark.
                        retVals.Add(retText.Trim());
                        // When this was the last allowed line, the count check below returns, and
                        // the rest is dropped.
                        curText = curText.Remove(0, (numCharsToAdd));
                    }
                    // Back the line up by one so there is an opening to place the manual break character
                    else
                    {
                        // Gives up the last character to make room for the break mark, so the line
                        // still fits the width.
                        retText = curText.Substring(0, (numCharsToAdd - 1));
                        // Unlike the other branches, this line is not trimmed before it is added.
                        retText = retText + manualBreakChar;
                        retVals.Add(retText);
                        // The character that was given up starts the next line.
                        curText = curText.Remove(0, (numCharsToAdd - 1));
                    }

                    // Trim spaces
                    curText = curText.Trim();

                    // If we have reached out line limit, exit loop
                    if (retVals.Count == numOfLines)
                        return retVals;

                    // If there is no more text to parse, exit while loop
                    if (curText == string.Empty)
                        break;

                    // This is just a failsafe loop control mechanism so that we don't
                    // end up with an infinite loop
                    failSafeInc++;

                    // If we've exceeded a TRS failsafe count - this is a
                    // just a backup precaution for known conditions that might
                    // arise so that the system tracer can help locate the error
                    // Will live with a cut-off string for now.
                    if (failSafeInc > failSafeCount)
                    {
                        // Reaching this means a source line needed more than failSafeCount+1
                        // passes. The lines built so far are returned, and later source lines are
                        // skipped.
                        _logger.Warn("Failsafe for infinite loop encountered.  Returning Labels");
                        // Returns early, so source lines not yet processed are dropped.
                        return retVals;
                    }
                }
            }

            // Reached only when every source line is used up before numOfLines is reached.
            return retVals;
        }

        /// <summary>
        /// Breaks up a text string into evenly spaced cells based on the
        /// width given along with the maximum number of lines that we're
        /// allowed to break the text into.  This method figures out where to
        /// place the break points and tries to be as accomodating as possible
        /// in order to breaking the text up (ie. try to break at seperator
        /// characters, if none found, break at hyphens; break at words, etc...)
        /// </summary>
        /// <param name="pdfText">IText object</param>
        /// <param name="width">Lateral width of cell</param>
        /// <param name="numOfLines">Number of lines we can display</param>
        /// <param name="numBetweenBreak">Number of characters between breaks</param>
        /// <param name="seps">Line seperators</param>
        /// <returns>StringCollection containing line items</returns>
        public StringCollection GetMultilineLabelTable(IText pdfText, int width, int numOfLines, int numBetweenBreak, params char[] seps)
        {
            // This method changes pdfText.Text while measuring. Every return path puts the trimmed
            // original back.
            var retVals = new StringCollection();
            // The stored text is the trimmed copy, so leading or trailing whitespace in the
            // caller's text is lost on return.
            string curText = pdfText.Text.Trim();
            // The break spacing is adjusted only once, at the first overflow.
            bool broke = false;
            // Holds the line being built. Its position in curText is i - charInc.
            StringBuilder curBuf = new StringBuilder();
            // The separator position is stored relative to the current buffer, not the whole text.
            int sepIdx = -1;
            // Counts the characters already given to earlier lines and the start of the current
            // buffer.
            int charInc = 0;

            // Look at each character one at a time
            for (int i = 0; i < curText.Length; i++)
            {
                // The separator is found before the character is added, so it is at index sepIdx
                // of the buffer.
                char cur = curText[i];
                if (Char.IsWhiteSpace(cur) || (Array.IndexOf(seps, cur) > -1))
                    sepIdx = (i - charInc);

                // Each added character is measured by assigning the buffer to pdfText.Text.
                curBuf.Append(cur);
                pdfText.Text = curBuf.ToString();

                // The new character made the line too wide, so everything before it is a candidate
                // line.
                if (pdfText.Width > width)
                {
                    if (!broke)
                    {
                        // Characters that fit on the first line. For example, 20 gives 10.
                        int actVal = curBuf.Length - 1;

                        // NOTE - this was done to correct a problem where
                        // when we are talking about the first two lines of
                        // a multi-line label, the 1st one can hold about
                        // 3-4x as much as the second one can.  So if we were
                        // given a breaking factor of 5 - this wouldn't cut
                        // it because it meant that we had to break the 1st
                        // line at like '(DBS-LC-) V' which would look stupid.
                        // The work around then is to statically change the breaking
                        // factor to half of the size of the string so that we will
                        // almost always match against a sep index.
                        if (numBetweenBreak >= (actVal / 2))
                            numBetweenBreak = (actVal / 2);

                        // Later overflows keep the spacing set here.
                        broke = true;
                    }

                    // Let's find a separator that was within our acceptable limits of the last one
                    // Note the algorithm compares which char is the lastest seperator, so earlier
                    // one's are ignored if there are multiple seperators
                    if (sepIdx > -1)
                    {
                        // The separator must be within numBetweenBreak characters of the cut, and
                        // must not be the overflowing character itself unless that character is
                        // whitespace.
                        if ((sepIdx >= ((i - charInc) - numBetweenBreak)) && (Char.IsWhiteSpace(curBuf.ToString()[sepIdx]) || (sepIdx < (i - charInc))))
                        {
                            // A whitespace separator is dropped, while any other separator stays
                            // at the end of the line.
                            if (Char.IsWhiteSpace(curBuf[sepIdx]))
                            {
                                // Excludes the whitespace at the break. The next pass starts on it
                                // again.
                                string actText = curBuf.ToString(0, sepIdx);
                                // charInc counts only the characters placed on lines, so a skipped
                                // space is seen again by the next buffer.
                                charInc += actText.Length;
                                // The line added here is not trimmed.
                                retVals.Add(actText);
                            }
                            else
                            {
                                // The separator itself stays on this line.
                                string actText = curBuf.ToString(0, (sepIdx + 1));
                                charInc += actText.Length;
                                retVals.Add(actText);
                            }

                            // WHen we hit our maximum line count, stop dealing with the string
                            if (retVals.Count == numOfLines)
                            {
                                // The original text is put back before an early return.
                                pdfText.Text = curText;

                                // Text after the limit is dropped.
                                return retVals;
                            }

                            // Wipe out the current buffer and start afresh
                            curBuf.Remove(0, curBuf.Length);

                            // Set the counter back to the new correct position so that the next iteration
                            // will set i back to the correct amount (i.e. add indexes and set counters to
                            // the new positions)
                            i = charInc - 1;

                            // Set the seperator return value back to its default.
                            sepIdx = -1;

                            // Here i is charInc-1, so the loop's i++ restarts reading at the first
                            // character not yet placed.
                            continue;
                        }
                    }

                    // If we're at our limit, don't try to do any rocket science, add the current remainder
                    // of the buffer to its own line and let it overflow if need be!
                    if (numOfLines == (retVals.Count + 1))
                    {
                        // On the last allowed line the overflowing character is dropped, and the
                        // rest of the text is dropped too.
                        retVals.Add(curBuf.ToString(0, (curBuf.Length - 1)));

                        // The original text is put back before this return as well.
                        pdfText.Text = curText;
                        return retVals;
                    }

                    // Now break at the current position and add a hyphen linker
                    string curVal = curBuf.ToString(0, curBuf.Length - 2);

                    // Track the current size so that we get things moving along swimmingly
                    charInc += curVal.Length;

                    // Adds the hyphen that marks a word broken without a separator.
                    retVals.Add(curVal + "-");

                    // The old separator position is reset because it belonged to the buffer that
                    // was just cut.
                    sepIdx = -1;

                    // Move the counter back into position
                    i = charInc - 1;

                    // Reset the line buffer
                    curBuf.Remove(0, curBuf.Length);
                }
            }

            // Reset back the pdftext object into what we originally got !!!
            pdfText.Text = curText;

            // Add the remainder buffer onto this list
            retVals.Add(curBuf.ToString());

            // Can return more than numOfLines entries when the loop ends exactly at the line
            // limit.
            return retVals;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Gets the multiline label.
        /// </summary>
        /// <param name="pdfText">The pdf text.</param>
        /// <param name="width">The width.</param>
        /// <returns></returns>
        public IList GetMultilineLabel(IText pdfText, int width)
        {
            // Lines may contain more than one word or one chunk of a split word. A word wider than
            // width is cut character by character.
            ArrayList returnString = new ArrayList();

            // A separate measuring object with the same font settings, so pdfText is never
            // changed.
            IText tempText = CreatePdfText();
            tempText.Alignment = pdfText.Alignment;
            tempText.Angle = pdfText.Angle;
            tempText.FontFamily = pdfText.FontFamily;
            tempText.FontSize = pdfText.FontSize;
            tempText.LineSpacing = pdfText.LineSpacing;
            tempText.StrokeColor = pdfText.StrokeColor;

            string savePart = string.Empty;
            string originalText = pdfText.Text;

            // Splits only on Environment.NewLine and drops blank lines. A lone "\n" stays inside a
            // line.
            string[] lines = originalText.Split(
                new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                // Each space splits a word, so runs of spaces give empty words. These are measured
                // and joined as one space.
                string[] splitText = line.Split(' ');

                int i = 0;
                while (i < splitText.Length)
                {
                    // Single characters still count as words here.
                    string returnText = (splitText[i] != string.Empty) ? splitText[i] : " ";

                    i++;
                    tempText.Text = returnText;

                    // Words are added while the measured width stays strictly under the limit.
                    if (tempText.Width < width)
                    {
                        while (i < splitText.Length)
                        {
                            tempText.Text = returnText + " " + ((splitText[i] != string.Empty) ? splitText[i] : " ");
                            if (tempText.Width < width)
                            {
                                // The joined text only replaces returnText when it still fits.
                                returnText = tempText.Text;
                                i++;
                            }
                            else
                            {
                                // The word that does not fit starts the next line.
                                break;
                            }
                        }
                        // Adds the line here, so savePart only holds a leftover after an oversized
                        // word.
                        returnString.Add(returnText);
                        // A fitted line clears any leftover from an earlier oversized word.
                        savePart = string.Empty;
                    }
                    else
                    {
                        // A separate measurer is used so tempText still holds the whole oversized
                        // word while it is chunked.
                        IText tempText2 = CreatePdfText();
                        tempText2.Alignment = pdfText.Alignment;
                        tempText2.Angle = pdfText.Angle;
                        tempText2.FontFamily = pdfText.FontFamily;
                        tempText2.FontSize = pdfText.FontSize;
                        tempText2.LineSpacing = pdfText.LineSpacing;
                        tempText2.StrokeColor = pdfText.StrokeColor;

                        // Builds up characters until the width is reached or passed. Each chunk
                        // therefore ends on a character that is as wide as the limit or wider.
                        for (int j = 0; j < tempText.Text.Length; j++)
                        {
                            tempText2.Text += tempText.Text.Substring(j, 1);
                            // Uses >= here, while fitting words uses <.
                            if (tempText2.Width >= width)
                            {
                                returnString.Add(tempText2.Text);
                                tempText2.Text = string.Empty;
                            }
                        }
                        // The tail that is under width, which may be empty.
                        savePart = tempText2.Text;
                        // The tail is joined to the next word so the rest of the word is wrapped
                        // along with it.
                        if (i <= splitText.Length - 1)
                        {
                            // An empty tail still puts a space before the next word.
                            splitText[i] = savePart + " " + splitText[i];
                        }
                        else if (savePart.Length > 0)
                        {
                            returnString.Add(savePart);
                            savePart = string.Empty;
                        }
                    }
                }
            }

            // A tail left at the end of a source line is added where it occurs. This check runs
            // once, after all lines.
            if (savePart.Length > 0)
            {
                // The final leftover becomes its own line.
                returnString.Add(savePart);
            }
            // Returns an empty list for empty or newline-only text.
            return returnString;
        }

        /// <summary>
        /// Wraps on single spaces only. A word wider than width becomes its own line and overflows,
        /// with no character splitting and no newline handling.
        /// </summary>
        public IList GetMultilineLabelEx(IText pdfText, int width)
        {
            ArrayList returnString = new ArrayList();

            // A separate measuring object, so pdfText is never changed.
            IText tempText = CreatePdfText();
            tempText.Alignment = pdfText.Alignment;
            tempText.Angle = pdfText.Angle;
            tempText.FontFamily = pdfText.FontFamily;
            tempText.FontSize = pdfText.FontSize;
            tempText.LineSpacing = pdfText.LineSpacing;
            tempText.StrokeColor = pdfText.StrokeColor;

            string originalText = pdfText.Text;
            // The whole text is split on spaces. Embedded newlines stay inside words and are
            // measured as part of them.
            string[] splitText = originalText.Split(' ');

            int i = 0;
            while (i < splitText.Length)
            {
                // An empty entry, from repeated spaces, is measured and added as a single space.
                string returnText = (splitText[i] != string.Empty) ? splitText[i] : " ";

                i++;
                tempText.Text = returnText;

                // A word wider than width skips joining and is still added below.
                if (tempText.Width < width)
                {
                    while (i < splitText.Length)
                    {
                        tempText.Text = returnText + " " + ((splitText[i] != string.Empty) ? splitText[i] : " ");
                        if (tempText.Width < width)
                        {
                            // The joined text is kept only while it stays under width.
                            returnText = tempText.Text;
                            i++;
                        }
                        else
                        {
                            // The word that does not fit starts the next line.
                            break;
                        }
                    }
                }

                // Every pass adds exactly one line.
                returnString.Add(returnText);
            }

            // An empty string gives a single line with one space.
            return returnString;
        }
        #endregion
    }
}
