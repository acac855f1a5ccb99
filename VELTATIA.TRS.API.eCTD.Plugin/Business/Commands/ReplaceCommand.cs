using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Lifecycle replace command. Every selection except a study leaf stays enabled once the base
    /// checks pass.
    /// </summary>
    public class ReplaceCommand : LifeCycleCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "ReplaceCommandService";
            }
        }

        /// <summary>
        /// The base privilege check runs first. An exception thrown while evaluating IsEnabled is
        /// logged and treated as no privilege.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            bool instHasPrivilege = await base.HasPrivilege();
            if (instHasPrivilege == false)
            {
                return false;
            }

            try
            {
                return IsEnabled;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check enability of " + this.Name + " command.", ex);
                return false;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                if (base.IsEnabled == false)
                {
                    return false;
                }

                // A node without a leaf object stays enabled. Only study leaves are excluded.
                var leaf = this.SelectedNode.LeafObject;
                if (leaf == null)
                {
                    return true;
                }

                return !(leaf.LeafType == LeafType.Study);
            }
        }
    }
}
