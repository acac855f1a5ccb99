/*
 * Lifecycle command that appends a new leaf over a placeholder leaf in the selected submission.
 * HasPrivilege runs the base parameter and privilege checks and then this class's IsEnabled,
 * logging any exception and treating it as not enabled. IsEnabled adds a rule on top of the base
 * rules that rejects ELNEREN leaves. DoLifecycle resolves the target node and the parent folder in
 * the current submission, creating the folder when ParentFolder was not set. It then hands the
 * work to the explorer's placeholder operation with the Append operation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class LifeCyclePlaceholderAppendCommand : LifeCycleCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name
        {
            get
            {
                return "LifeCyclePlaceholderAppendCommandService";
            }
        }

        public override async Task<bool> HasPrivilege()
        {
            #region --check privileges--

            // Waits synchronously on the base check, which fills SelectedSubmission and
            // SelectedNode for IsEnabled.
            if (!base.HasPrivilege().Result)
            {
                return await Task.FromResult(false);
            }

            bool result;

            // Any exception thrown by the enable checks is logged and the command reports no
            // privilege.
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

                // ELNEREN leaves are never offered here, even where the base allows them because the
                // region requires ELNEREN.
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

            if (SelectedNode == null || SelectedSubmission == null)
            {
                return result;
            }

            // The base returns an empty list that is not used here.
            base.DoLifecycle();

            var curNode = SelectedNode;

            curNode = ApplicationExplorerBusiness().GetTargetEctdTreeNode(curNode);

            // Get parent node
            IFolderObject parentNode = ParentFolder;
            // A preset ParentFolder is used as is. Otherwise the folder is produced by
            // CreateNodeExtensions, and if that fails an error message is recorded and an empty
            // list returned.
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
            // Mirrors the IsEnabled rule, so an ELNEREN leaf yields an empty result instead of an
            // append.
            if (leaf.LeafType == LeafType.BinaryElneren)
            {
                return result;
            }

            // Append
            return ApplicationExplorerBusiness().LifeCyclePlaceholder(SelectedSubmission, SelectedNode, parentNode, Operation.Append);
        }
    }
}
