/*
 * Turns selected placeholder-linked leafs in a submission into standalone content and checks
 * whether that action is allowed. IsEnabled resolves each leaf key to a tree node through the
 * injected ApplicationExplorer factory and requires every resolved leaf to pass a chain of status,
 * type, ownership and privilege checks. RunDetachContentPlaceholder resolves the same kind of keys
 * and changes each qualifying leaf's type to eContent. It rebuilds the leaf's href under its
 * parent folder, saves the leaf and audits it, and flags and saves every leaf that references it.
 * Collaborators come from Unity-injected factories, and two of them are created lazily and cached
 * per instance.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Configuration;
using Unity;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.eCTD.Core.Base;
using System.IO;
using LogManager = log4net.LogManager;
using Path = VELTATIA.TRS.Common.Win.IO.Path;


namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class DetachContentFromPlaceHolder : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }

        private ITrsApplication _trsApplication;

        /// <summary>
        /// Created on first access and cached. Returns null while no factory has been injected.
        /// </summary>
        protected ITrsApplication TrsApplication
        {
            get
            {
                if (_trsApplication == null && GetTrsApplication != null)
                {
                    _trsApplication = GetTrsApplication();
                }
                return _trsApplication;
            }
        }

        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }

        private FrameworkCommon _frameworkCommonLogic;

        /// <summary>
        /// Same lazy caching as TrsApplication. ResetHrefForProducts during a detach relies on it.
        /// </summary>
        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommonLogic == null && GetFrameworkCommonLogic != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommonLogic();
                }
                return _frameworkCommonLogic;
            }
        }

        /// <summary>
        /// Invoked on every call rather than cached, so each public method works with the explorer
        /// instance the factory returns.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerBusiness { get; set; }

        /// <summary>
        /// Returns true only if every node found for the keys passes all checks. Keys with no node
        /// are skipped, so if none resolve the result is true as long as the submission has
        /// privileges.
        /// </summary>
        public bool IsEnabled(IEctdApplication application, long submissionKey, List<long> leafKey)
        {
            ApplicationExplorer explorer = ApplicationExplorerBusiness();

            // Unlike the detach method, the submission is looked up by key through a cast to
            // SubmissionCollection.
            ISubmission sub = (application.Submissions as Common.Core.Logic.SubmissionCollection).GetSubmission(submissionKey);

            List<EctdTreeNode> leafs = new List<EctdTreeNode>();
            foreach (long lkey in leafKey)
            {
                EctdTreeNode selNode = explorer.GetEctdNode(application.ID, sub.ID, lkey, false);
                if (selNode != null)
                {
                    leafs.Add(selNode);
                }
            }

            // The null-conditional also covers a submission that was not found.
            Common.Security.Interface.IPrivileges priv = sub?.Privileges;
            if (priv == null)
            {
                return false;
            }

            foreach (var selNode in leafs)
            {
                ILeafObject selLeaf = selNode.LeafObject;

                if (selLeaf == null)
                {
                    return false;
                }

                if (selLeaf.Submission.ID != sub.ID)
                {
                    return false;
                }

                if (selLeaf.LeafNodeStatus != LeafStatus.Current)
                {
                    return false;
                }

                // Rejects only an explicit false. If no region package or primary-submission logic
                // is found, the expression is null and the check passes.
                if ((TrsApplication.FindRegionMefPackage(sub.Region, sub.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)?.EctdPrimarySubmissionLogic?.IsPrimarySubmission(sub) == false)
                {
                    return false;
                }

                // Exact equality, so a type value carrying any other flag in addition to these is
                // rejected.
                if (selLeaf.LeafType != LeafType.linkFromPlaceHolder && selLeaf.LeafType != LeafType.other)
                {
                    return false;
                }

                // Leafs that other leafs already reference cannot be detached here, although the
                // detach method does handle referencing leafs.
                if (selLeaf.ReferencedLeafs.Count > 0)
                {
                    return false;
                }

                if (!HasPrivilegeOnModule(selLeaf.Module, priv))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. It gives false if anything
        /// inside the try throws.
        /// </summary>
        public Task<bool> RunDetachContentPlaceholder(IEctdApplication application, string selectedSubmissionNumber, IEnumerable<long> leafKeys)
        {
            ILeafObject leafobject = null;
            string href = string.Empty;
            string leafTitle = string.Empty;
            string processedHref = string.Empty;

            ApplicationExplorer explorer = ApplicationExplorerBusiness();

            // The number is converted and the submission looked up outside the try, so a
            // non-numeric number throws to the caller instead of giving false.
            ISubmission sub = application.GetSubmission(Convert.ToInt32(selectedSubmissionNumber));

            List<EctdTreeNode> leafs = new List<EctdTreeNode>();

            try
            {
                // Nodes are not null-checked here, unlike in IsEnabled. A missing node makes the
                // loop throw, which the catch turns into false.
                foreach (var lkey in leafKeys)
                {
                    EctdTreeNode selNode = explorer.GetEctdNode(application.ID, sub.ID, lkey, false);
                    leafs.Add(selNode);
                }

                foreach (var selNode in leafs)
                {
                    leafobject = selNode.LeafObject;

                    // Leafs of any other type are left untouched, with no error.
                    if (leafobject.LeafType == LeafType.linkFromPlaceHolder || leafobject.LeafType == LeafType.other)
                    {
                        // Title and old href are captured before the type change because both are
                        // written to the audit entries.
                        leafTitle = leafobject.Name;
                        href = leafobject.HRef;
                        leafobject.LeafType = LeafType.eContent;

                        string folderPath = leafobject.ParentFolder.LeafPath;
                        string fileName = string.Empty;

                        // Only the file name of the old target is kept, and it is re-rooted under
                        // the parent folder's leaf path.
                        fileName = Path.GetFileName(href);
                        leafobject.PrepareHref(Path.Combine(folderPath, fileName), false);
                        leafobject.HRef = leafobject.xlinkHref;
                        // The captured title is written back after PrepareHref.
                        leafobject.Name = leafTitle;

                        // Restore the original target
                        processedHref = FrameworkCommonLogic.ResetHrefForProducts(leafobject);
                        // A non-empty product-specific href overrides the rebuilt one.
                        if (!StringHelper.IsNullOrEmpty(processedHref, true))
                        {
                            leafobject.HRef = processedHref;
                        }

                        // Make sure the xlink href is the same as the package assembly since we might
                        // be referencing a new version in the package
                        if (!StringHelper.Equals(leafobject.xlinkHref, leafobject.HRef, true, true, true))
                        {
                            // Re-prepares from the final HRef so that xlinkHref follows any
                            // override applied above.
                            leafobject.PrepareHref(leafobject.HRef, false);
                        }

                        leafobject.UpdateDb();
                        // The audit task is not awaited. The four arguments are the title, the old
                        // href, the application name and the submission number.
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leafobject.ID, (int)AuditProcessType.Leaf, "AuditTrail.Leaf.Detached.4", new string[] { leafTitle, href, application.Name, selectedSubmissionNumber }));

                        // Set for all detached leafs
                        foreach (ILeafObject refLeaf in leafobject.ReferencedLeafs)
                        {
                            // The flag is OR-ed in, so a referencing leaf keeps the type bits it
                            // already had.
                            refLeaf.LeafType |= LeafType.eContent;
                            refLeaf.UpdateDb();
                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(refLeaf.ID, (int)AuditProcessType.Leaf, "AuditTrail.Leaf.Detached.4", new string[] { leafTitle, href, application.Name, selectedSubmissionNumber }));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // No rollback is done here for leafs already saved by UpdateDb before the failure.
                Log.Error(e);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Requires ADD or MODIFY. For the five listed modules it also requires that module's
        /// MODIFY_ALLOW privilege, and other modules need only the base check.
        /// </summary>
        private bool HasPrivilegeOnModule(Modules module, Common.Security.Interface.IPrivileges priv)
        {
            var access = priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.ADD)
                | priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.MODIFY);

            switch (module)
            {
                case Modules.eTocs:
                    access &= priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.MODIFY_ALLOW_ETOCS);
                    break;

                case Modules.eLabel:
                    access &= priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.MODIFY_ALLOW_ELABEL);
                    break;

                case Modules.eLeaflet:
                    access &= priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.MODIFY_ALLOW_ELEAFLET);
                    break;

                case Modules.PI:
                    access &= priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.MODIFY_ALLOW_EPI);
                    break;

                case Modules.eForms:
                    access &= priv.GetPrivilege(Common.Data.Interface.Enums.AccessPrivileges.MODIFY_ALLOW_EFORMS);
                    break;

                default:
                    break;
            }

            return access;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
