/*
 * Offers and performs a Replace lifecycle operation on a placeholder leaf taken from another
 * sequence. HasPrivilege runs the base parameter check, which fills SelectedSubmission and
 * SelectedNode, and then evaluates IsEnabled. DoLifecycle resolves the target node and the parent
 * folder, then passes the work to ApplicationExplorer's LifeCyclePlaceholder with
 * Operation.Replace. Its early exits return an empty list, and only the missing-folder case also
 * records a message in ErrorMessages.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Carries out a Replace lifecycle operation on the placeholder leaf selected from another
    /// sequence.
    /// </summary>
    public class LifeCyclePlaceholderReplaceCommand : LifeCycleCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name
        {
            get
            {
                return "LifeCyclePlaceholderReplaceCommandService";
            }
        }

        public override async Task<bool> HasPrivilege()
        {
            #region --check privileges--

            // The base check must run first; it sets SelectedSubmission and SelectedNode, which
            // IsEnabled reads.
            if (!base.HasPrivilege().Result)
            {
                return await Task.FromResult(false);
            }

            bool result;

            // Exceptions thrown while evaluating IsEnabled are logged and turned into a refusal.
            try
            {
                result = IsEnabled;
            }
            catch (Exception ex)
            {
                Log.Error(
                  "Failed to check enability of " + Name + " command.", ex);
                result = false;
            }

            return await Task.FromResult(result);

            #endregion end check privileges
        }

        public override bool IsEnabled
        {
            get
            {
                if (!base.IsEnabled)
                    return false;

                // ELNEREN leaves are excluded here even when the base check would accept them.
                if (SelectedNode.LeafObject.LeafType == LeafType.BinaryElneren)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// DoLifeCycle
        /// </summary>
        /// <returns></returns>
        public override List<EctdTreeNode> DoLifecycle()
        {
            var result = new List<EctdTreeNode>();

            // Both are normally set by HasPrivilege. If either is missing, an empty list is
            // returned and no error message is recorded.
            if (SelectedNode == null || SelectedSubmission == null)
            {
                return result;
            }

            base.DoLifecycle();

            var curNode = SelectedNode;

            // This is the same lookup IsEnabled used to find its target node, so the leaf and
            // folder examined below match the ones IsEnabled checked.
            curNode = ApplicationExplorerBusiness().GetTargetEctdTreeNode(curNode);

            // Get parent node
            IFolderObject parentNode = ParentFolder;
            // A ParentFolder set by the caller takes precedence. Otherwise CreateNodeExtensions
            // must supply the folder in the selected submission, and if it fails the message below
            // is recorded.
            if (parentNode == null && !FrameworkCommonLogic.CreateNodeExtensions(SelectedSubmission, curNode, true, out parentNode))
            {
                ErrorMessages.Add("Folder doesn't exist in current submission.");
                return result;
            }

            var leaf = curNode.LeafObject;
            if (leaf == null)
            {
                return result;
            }
            // This checks the target leaf, while IsEnabled checked the selected node's leaf. A
            // direct call that skips IsEnabled still does not replace an ELNEREN target.
            if (leaf.LeafType == LeafType.BinaryElneren)
            {
                return result;
            }

            // Replace
            return ApplicationExplorerBusiness().LifeCyclePlaceholder(SelectedSubmission, SelectedNode, parentNode, Operation.Replace);
        }
    }
}
