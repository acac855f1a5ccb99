using System;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    /// <summary>
    /// Checks the PDF file of a leaf before the compiler copies it: a PDF that cannot be opened,
    /// or has no page, is reported through ShowLogPdfFailedLog. Other files pass unchecked.
    /// </summary>
    public class DocumentProcessor : IDocumentProcessor
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly IContext _context;

        [Dependency]
        public Func<Interface.Pdf.IDocument> CreateDocumentPdf { get; set; }

        public DocumentProcessor(IContext context)
        {
            _context = context;
        }

        public virtual void Execute(ILeaf leaf)
        {
            IFile file = leaf?.File?.DmsFile;
            if (file == null || !string.Equals(file.Extension?.TrimStart('.'), "pdf", StringComparison.OrdinalIgnoreCase))
                return;

            var settings = leaf.Submission?.Settings as ConfigurationSettings;
            bool valid;
            try
            {
                using (var document = CreateDocumentPdf()?.Open(file))
                {
                    valid = document != null && document.PageCount > 0;
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"PDF check failed for '{file.Name}'.", ex);
                valid = false;
            }

            if (!valid && settings != null)
                ShowLogPdfFailedLog(leaf, settings, file);
        }

        /// <summary>
        /// With AdditionalValidation on, a failed PDF check is a compile error of the leaf.
        /// </summary>
        protected virtual void ShowLogPdfFailedLog(ILeaf leaf, ConfigurationSettings settings, IFile file)
        {
            if (settings.Job.Options.AdditionalValidation)
                settings.Logger.CompileError(leaf.Handle, "Error.Validate.Pdf.Failed.1", "File Name:" + file.Name);
        }
    }
}
