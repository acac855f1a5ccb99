using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Compile
{
    /// <summary>
    /// Compile-time document processor for this region; it changes only how a failed PDF check is
    /// reported.
    /// </summary>
    public class DocumentProcessor : VELTATIA.TRS.eCTD.Core.Base.Compile.DocumentProcessor
    {
        /// <summary>
        /// Initializes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        public DocumentProcessor(IContext context) : base(context) { }

        /// <summary>
        /// Shows the log PDF failed log.
        /// </summary>
        /// <param name="leaf">The leaf.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="file">The file.</param>
        protected override void ShowLogPdfFailedLog(ILeaf leaf, ConfigurationSettings settings, IFile file)
        {
            // Adding Error Details if the PDF validation is included in Compile.
            if (settings.Job.Options.AdditionalValidation)
                ((VELTATIA.TRS.eCTD.Core.Base.ConfigurationSettings)settings).Logger.CompileError(leaf.Handle, "Error.Validate.Pdf.Failed.1", "File Name:" + file.Name);
        }
    }
}
