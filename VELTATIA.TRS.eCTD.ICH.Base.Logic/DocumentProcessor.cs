/*
 * ICH compile document processor that changes only how a failed PDF validation is reported.
 */
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class DocumentProcessor : VELTATIA.TRS.eCTD.Core.Base.Compile.DocumentProcessor
    {
        public DocumentProcessor(IContext context): base(context)
        {
        }

        /// <summary>
        /// Reports nothing unless the job's additional validation option is on. The submission's
        /// IsLogWarnLevelForPDFCompileFailed flag then chooses a compile warning over a compile
        /// error. Both use the same message key and file name.
        /// </summary>
        protected override void ShowLogPdfFailedLog(ILeaf leaf, ConfigurationSettings settings, IFile file)
        {
            if (leaf.Submission.Handle.IsLogWarnLevelForPDFCompileFailed)
            {
                if (settings.Job.Options.AdditionalValidation)
                {
                    settings.Logger.CompileWarning(leaf.Handle, "Error.Validate.Pdf.Failed.1", "File Name:" + file.Name);
                }
            }
            else
            {
                if (settings.Job.Options.AdditionalValidation)
                {
                    settings.Logger.CompileError(leaf.Handle, "Error.Validate.Pdf.Failed.1", "File Name:" + file.Name);
                }
            }
        }
    }
}
