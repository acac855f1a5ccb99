/*
 * Declares a disposable PDF document agent that wraps a common PDF handle and reports its page
 * count. It opens either from settings and a file path or from a DMS file.
 */
using System;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    /// <summary>
    /// A PDF document opened from the DMS.
    /// </summary>
    public interface IDocument : IDisposable
    {
        /// <summary>
        /// Handle is the common PDF library document, a separate type from this interface.
        /// </summary>
        VELTATIA.TRS.Common.PDF.Interface.IDocument Handle { get; }
        int PageCount { get; }
        IDocument Open(IConfigurationSettings settings, IFilePath path);
        IDocument Open(VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile file);
    }
}
