using System;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    /// <summary>
    /// The PDF version a compile writes, read from the job options ("1.4", "PDF 1.7", ...).
    /// Major and Minor stay 0 when the option names no version (for example "Default").
    /// </summary>
    public class PDFVersion
    {
        public PDFVersion(IJobOptions options)
        {
            var match = Regex.Match(options?.CompiledPDFVersion ?? string.Empty, @"(\d+)\.(\d+)");
            if (match.Success)
            {
                Major = int.Parse(match.Groups[1].Value);
                Minor = int.Parse(match.Groups[2].Value);
            }
        }

        public int Major { get; }

        public int Minor { get; }
    }
}
