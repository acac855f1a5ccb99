/*
 * Declares a size rule for one file type: a limit, an error level, a log message, and a check of
 * an actual size.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface IValidFileSize
    {
        string ErrorLevel { get; set; }

        string FileType { get; set; }

        string LogMessage { get; set; }

        string Size { get; set; }

        long FileSize { get; }

        bool IsFileSizeValid(long actualFileSize);
    }
}
