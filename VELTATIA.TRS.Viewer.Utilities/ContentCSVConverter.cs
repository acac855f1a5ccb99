using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace VELTATIA.TRS.Viewer
{
    /// <summary>
    /// Base of the CSV exports: a subclass builds the content, this class escapes values and
    /// writes the file (UTF-8 with a byte order mark, so spreadsheet programs read it right).
    /// </summary>
    public abstract class ContentCSVConverter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected abstract StringBuilder GetContent();

        /// <summary>Doubles the quotes of a value that is written between quotes.</summary>
        protected string ConvertSpecialCharacter(string value)
        {
            return value?.Replace("\"", "\"\"") ?? string.Empty;
        }

        public bool SaveContent(StringBuilder content, string fileName)
        {
            try
            {
                var folder = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllText(fileName, content?.ToString() ?? string.Empty, new UTF8Encoding(true));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error($"Cannot write the CSV file {fileName}", ex);
                return false;
            }
        }
    }
}
