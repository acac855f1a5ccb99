using System;
using System.Collections;
using System.Collections.Specialized;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Splits PDF text into lines that fit within a given width.
    /// </summary>
    public interface IMultiLineHelper
    {
        /// <summary>
        /// Returns how many characters of the remaining text fit in the width when numOfCharsToAdd
        /// more are tried.
        /// </summary>
        int GetNumCharsInWidth(int numOfCharsToAdd, int width, string textRemaining, IText pdfText);
        /// <summary>
        /// failSafeCount limits the splitting loop; manualBreakChar forces a line break where it
        /// appears.
        /// </summary>
        StringCollection GetMultilineLabelTableEx(  IText pdfText, char manualBreakChar, int width, int numOfLines, int breakIdx, int failSafeCount, params char[] seps);        
        /// <summary>
        /// seps are the characters the text may be broken at; numOfLines is the largest number of
        /// lines produced.
        /// </summary>
        StringCollection GetMultilineLabelTable(IText pdfText, int width, int numOfLines, int numBetweenBreak, params char[] seps);
        
        /// <summary>
        /// This function accepts a text with a width.  The function will return a collection of text where each line will extend
        /// to the width given but will not truncate words.
        /// </summary>
        /// <param name="pdfText">Single Line of text to be split</param>
        /// <param name="width">Maximum width desired.</param>
        /// <returns></returns>
        IList GetMultilineLabel(IText pdfText, int width);
        
        /// <summary>
        /// This function accepts a text with a width.  The function will return a collection of text where each line will extend
        /// to the width given but will not truncate words.  Additionally, it will attempt to avoid splitting parenthesis across
        /// lines.
        /// </summary>
        /// <param name="pdfText">Single Line of text to be split</param>
        /// <param name="width">Maximum width desired.</param>
        /// <returns></returns>
        IList GetMultilineLabelEx(IText pdfText, int width);
    }
}
