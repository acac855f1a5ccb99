/*
 * Declares read-only string values for letter and A4 paper sizes in several forms, a default
 * output variable, and two node title format strings.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPublishHelper
    {
        /// <summary>
        /// Every size is a string, including the Int variants, so callers must parse them before
        /// doing arithmetic.
        /// </summary>
        string LetterSizeInCM { get; }
        string A4SizeInCM { get; }
        string LetterSize { get; }
        string A4Size { get; }
        string LetterSizeInCMInt { get; }
        string A4SizeInCMInt { get; }
        string LetterSizeInt { get; }
        string A4SizeInt { get; }
        string DefaultOutputVariable { get; }
        string FormatNodeTitle { get; }
        string FormatNodeNumberNodeTitle { get; }
    }
}
