using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Win.IO;
using Unity;

namespace VELTATIA.TRS.eCTD.Placeholder.Logic
{
    /// <summary>
    /// Takes document contents out of the study tagging files of a submission: either only the
    /// contents go, or the documents they reference are moved back to their module folder as well.
    /// </summary>
    public class SubmissionCommonService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// Removes the document contents with these leaf keys from their ELNEREN; keys of no document
        /// content of the submission are skipped. Returns the keys removed.
        /// </summary>
        public Task<long[]> RemoveDocumentContents(ISubmission submission, IList<long> leafKeys)
        {
            return Task.FromResult(RemoveContents(submission, leafKeys, false));
        }

        /// <summary>
        /// Removes the document contents like RemoveDocumentContents, and gives each referenced document
        /// of this submission its href in its own module folder again (the study folder mapping is undone).
        /// </summary>
        public Task<long[]> MoveBackFilesToModuleFolder(ISubmission submission, IList<long> leafKeys)
        {
            return Task.FromResult(RemoveContents(submission, leafKeys, true));
        }

        private long[] RemoveContents(ISubmission submission, IList<long> leafKeys, bool moveBack)
        {
            var removed = new List<long>();
            IElneren elnerenLogic = ElnerenLogic(submission);
            if (elnerenLogic == null || leafKeys == null)
                return removed.ToArray();
            foreach (long leafKey in leafKeys.Distinct())
            {
                ILeafObject content = submission.Application?.GetLeaf(leafKey);
                if (content == null || content.LeafType != LeafType.ELNEREN_Document || content.Submission?.ID != submission.ID)
                    continue;
                IElneren elneren = elnerenLogic.GetElneren(content);
                if (elneren == null)
                    continue;
                ILeafObject document = content.ReferenceLeaf;
                elneren.RemoveDocContent(content);
                removed.Add(leafKey);
                if (moveBack && document?.ParentFolder != null && document.Submission?.ID == submission.ID)
                {
                    string fileName = document.GetFileNameFromHref(document.HRef);
                    document.PrepareHref(Path.Combine(document.ParentFolder.LeafPath, fileName), false);
                    document.HRef = document.xlinkHref;
                    document.UpdateDb();
                    Log.InfoFormat("Document {0} moved back to {1}", document.ID, document.HRef);
                }
            }
            return removed.ToArray();
        }

        /// <summary>
        /// The ELNEREN logic of the submission's ELNEREN version, else of the current ELNEREN DTD.
        /// </summary>
        private IElneren ElnerenLogic(ISubmission submission)
        {
            string version = submission.ElnerenVersion;
            if (string.IsNullOrEmpty(version))
                version = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
            var package = TrsApplication.Value.FindElnerenMefPackage(version) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
            return package?.EctdElnerenDtd?.ElnerenLogic();
        }
    }
}
