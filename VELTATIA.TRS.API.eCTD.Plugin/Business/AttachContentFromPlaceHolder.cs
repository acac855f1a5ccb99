/*
 * Checks whether selected placeholder leaves of an eCTD submission may have content attached,
 * attaches them by adding the Normal flag, and sorts placeholders by whether they already carry a
 * file. Each public method first resolves the given leaf keys to tree nodes through the
 * ApplicationExplorer factory for the application and submission, then works on each node's leaf
 * object. The ITrsApplication is built from its factory on first use and cached in a field. After
 * each database update, an audit entry is sent through ServiceHelper's audit trail service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Security.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class AttachContentFromPlaceHolder : BaseLogic
    {
        ITrsApplication _trsApplication;
        FrameworkCommon _frameworkCommonLogic;
        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ///<summary>
        /// Function to retreive the ITrsApplication object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<ITrsApplication> GetTrsApplication
        {
            get;
            set;
        }
        /// <summary>
        /// Returns null while the factory is unset, and calls it again on each access until it has
        /// given a value.
        /// </summary>
        protected ITrsApplication TrsApplication
        {
            get
            {
                if (this._trsApplication == null)
                {
                    if (this.GetTrsApplication != null)
                    {
                        this._trsApplication = this.GetTrsApplication();
                    }
                }

                return this._trsApplication;
            }
        }

        ///<summary>
        /// Function to retreive the FrameworkCommon object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommonLogic
        {
            get;
            set;
        }
        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (this._frameworkCommonLogic == null)
                {
                    if (this.GetFrameworkCommonLogic != null)
                    {
                        this._frameworkCommonLogic = this.GetFrameworkCommonLogic();
                    }
                }

                return this._frameworkCommonLogic;
            }
        }

        ///<summary>
        /// Function to retreive the ApplicationExplorerBusiness object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerBusiness
        {
            get;
            set;
        }

        /// <summary>
        /// To check whether tree node enabled or not.
        /// This will perform if the selected node is an Leaf and
        /// Submission must be Current
        /// </summary>
        /// <param name="application"></param>
        /// <param name="submissionKey"></param>
        /// <param name="leafKey"></param>
        public bool IsEnabled(IEctdApplication application, long submissionKey, List<long> leafKey)
        {
            var applicationExplorerBusiness = this.ApplicationExplorerBusiness();

            // The submission is looked up by key here, while the other two public methods look it
            // up by submission number.
            ISubmission submission = (application.Submissions as SubmissionCollection).GetSubmission(submissionKey);
            if (submission == null)
                return false;
            List<EctdTreeNode> treeNodes = new List<EctdTreeNode>();
            // Keys with no matching node are skipped. So an empty key list, or one where no key
            // resolves, returns true as long as the submission and its privileges exist.
            foreach (long iLeafKey in leafKey)
            {
                var node = applicationExplorerBusiness.GetEctdNode(application.ID, submission.ID, iLeafKey);

                if (node != null)
                    treeNodes.Add(node);
            }
            IPrivileges appPrivSubmJust = submission?.Privileges;
            if (appPrivSubmJust == null)
                return false;

            // One failing node makes the whole selection disabled.
            foreach (EctdTreeNode treeNode in treeNodes)
            {
                var selectedLeaf = treeNode.LeafObject;
                if (selectedLeaf == null)
                    return false;

                if (selectedLeaf.Submission.ID != submission.ID)
                    return false;

                if (selectedLeaf.LeafNodeStatus != LeafStatus.Normal)
                    return false;

                // Only an explicit false blocks the leaf. If the region package or its
                // primary-submission logic is missing, the chain yields null and the check passes.
                if ((TrsApplication.FindRegionMefPackage(submission.Region, submission.Version) as IClientMefPackage)?.EctdPrimarySubmissionLogic?.IsPrimarySubmission(submission) == false)
                    return false;

                if (selectedLeaf.LeafType == LeafType.Deleted || selectedLeaf.LeafType == LeafType.Deactivated || selectedLeaf.LeafType == LeafType.ReferenceOnly)
                    return false;

                // Leaves that are neither deleted, deactivated nor reference-only may only be
                // placeholders, or leaves without a file.
                if (selectedLeaf.LeafType != LeafType.PlaceHolder && selectedLeaf.FileObject != null)
                    return false;

                if (!HasPrivilegeOnModule(selectedLeaf.Module, appPrivSubmJust))
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Function for Attach content from Placeholder turns the selected placeholders into normal leaves
        /// </summary>
        /// <param name="application"></param>
        /// <param name="selectedSubmissionNumber"></param>
        /// <param name="leafKeys"></param>
        public Task<bool> RunAttachContentHaveLeafObject(IEctdApplication application, string selectedSubmissionNumber, IEnumerable<long> leafKeys)
        {
            ILeafObject leafObject = null;

            var applicationExplorerBusiness = this.ApplicationExplorerBusiness();

            // The number is parsed before the try block, so a non-numeric value throws to the
            // caller instead of returning false.
            ISubmission submission = application.GetSubmission(Convert.ToInt32(selectedSubmissionNumber));

            List<EctdTreeNode> treeNodes = new List<EctdTreeNode>();
            try
            {
                // Nodes are added without a null check. A key that does not resolve makes the loop
                // below throw, and the method returns false.
                foreach (long iLeafKey in leafKeys)
                {
                    var node = applicationExplorerBusiness.GetEctdNode(application.ID, submission.ID, iLeafKey);
                    treeNodes.Add(node);
                }

                // Leaves updated before a failure keep their changes, because each one is saved as
                // soon as it is processed.
                foreach (EctdTreeNode treeNode in treeNodes)
                {
                    leafObject = treeNode.LeafObject;

                    if (leafObject.LeafType == LeafType.PlaceHolder)
                    {
                        // The Normal flag is added next to PlaceHolder instead of replacing it.
                        // Once a leaf has been attached, a second run no longer passes the exact
                        // equality check above.
                        leafObject.LeafType |= LeafType.Normal;
                        leafObject.UpdateDb();
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leafObject.ID, AuditAction.Modified,
                            "AuditTrail.Leaf.Attached.3", new string[] { leafObject.Name, leafObject.LeafID, leafObject.HRef }));

                        // Every leaf this placeholder references is set to exactly ReferenceOnly.
                        // Its audit entry is filed under the attached leaf's ID, carrying the
                        // referenced leaf's name, leaf id and href.
                        foreach (ILeafObject referencedLeaf in leafObject.ReferencedLeafs)
                        {
                            referencedLeaf.LeafType = LeafType.ReferenceOnly;
                            referencedLeaf.UpdateDb();
                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leafObject.ID, AuditAction.Modified,
                            "AuditTrail.Leaf.Attached.3", new string[] { referencedLeaf.Name, referencedLeaf.LeafID, referencedLeaf.HRef }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }


        /// <summary>
        /// Function to split the selected placeholder leaves into leaves with and without a file object
        /// </summary>
        /// <param name="application"></param>
        /// <param name="selectedSubmissionNumber"></param>
        /// <param name="leafKeys"></param>
        public Task<FileObjectLeavesResult> CheckIsFileObject(IEctdApplication application, string selectedSubmissionNumber, IEnumerable<long> leafKeys)
        {
            FileObjectLeavesResult fileObjectLeavesResult = new FileObjectLeavesResult();
            var applicationExplorerBusiness = this.ApplicationExplorerBusiness();
            ISubmission submission = application.GetSubmission(Convert.ToInt32(selectedSubmissionNumber));

            List<EctdTreeNode> treeNodes = new List<EctdTreeNode>();
            foreach (long iLeafKey in leafKeys)
            {
                var node = applicationExplorerBusiness.GetEctdNode(application.ID, submission.ID, iLeafKey);
                treeNodes.Add(node);
            }

            ILeafObject leafObject = null;

            foreach (EctdTreeNode treeNode in treeNodes)
            {
                leafObject = treeNode.LeafObject;

                // Only leaves whose type is exactly PlaceHolder are sorted, and other leaves are
                // left out of both lists. A placeholder that has already been attached carries an
                // extra flag, so it is left out as well.
                if (leafObject.LeafType == LeafType.PlaceHolder)
                {
                    if (leafObject.FileObject == null)
                    {
                        fileObjectLeavesResult.NoneFileObjectLeaves.Add(leafObject.ID);
                    }
                    else
                    {
                        fileObjectLeavesResult.FileObjectLeaves.Add(leafObject.ID);
                    }
                }
            }

            return Task.FromResult(fileObjectLeavesResult);
        }




        /// <summary>
        /// Edit rights mean DELETE or ADD_ALTER. For the five listed modules the matching module
        /// privilege is also needed, and any other module needs only edit rights. For example, with
        /// DELETE granted, ADD_ALTER denied and MSWORD denied, an MSWORD leaf gives true &amp;
        /// false, which is false.
        /// </summary>
        private bool HasPrivilegeOnModule(Modules module, IPrivileges priv)
        {
            bool isPriv = priv.GetPrivilege(AccessPrivileges.DELETE) | priv.GetPrivilege(AccessPrivileges.ADD_ALTER);

            switch (module)
            {
                case Modules.FORMS:
                    isPriv &= priv.GetPrivilege(AccessPrivileges.FORMS);
                    break;
                case Modules.READER:
                    isPriv &= priv.GetPrivilege(AccessPrivileges.READER);
                    break;
                case Modules.TEXT:
                    isPriv &= priv.GetPrivilege(AccessPrivileges.TEXT);
                    break;
                case Modules.MSWORD:
                    isPriv &= priv.GetPrivilege(AccessPrivileges.MSWORD);
                    break;
                case Modules.RTEXT:
                    isPriv &= priv.GetPrivilege(AccessPrivileges.RTEXT);
                    break;
            }

            return isPriv;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
