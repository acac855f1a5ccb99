using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Logging;
using Newtonsoft.Json;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Paste is enabled only when the clipboard holds leaves, the target section is not locked for
    /// edit by another user, and the clipboard business allows the paste.
    /// </summary>
    public class PasteCommand : BaseCommand
    {
        private Application _applicationBusiness = null;
        private ApplicationExplorer _applicationExplorerBusiness = null;
        private SubmissionStatus _submissionStatusBusiness = null;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<Clipboard> ClipboardBusiness { get; set; }

        [Dependency]
        public Func<Application> GetApplicationBusiness { get; set; }

        protected Application ApplicationBusiness
        {
            get
            {
                if (_applicationBusiness == null && GetApplicationBusiness != null)
                {
                    _applicationBusiness = GetApplicationBusiness();
                }

                return _applicationBusiness;
            }
        }

        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorerBusiness { get; set; }

        protected ApplicationExplorer ApplicationExplorerBusiness
        {
            get
            {
                if (_applicationExplorerBusiness == null && GetApplicationExplorerBusiness != null)
                {
                    _applicationExplorerBusiness = GetApplicationExplorerBusiness();
                }

                return _applicationExplorerBusiness;
            }
        }

        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        protected SubmissionStatus SubmissionStatusBusiness
        {
            get {
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness();
                }
                return _submissionStatusBusiness;
            }
        }

        public override string Name => "PasteCommandService";

        protected long ApplicationKey { get; set; }
        protected string SubmissionNumber { get; set; }
        protected string CopiedLeaves { get; set; }
        protected string TargetNode { get; set; }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Reads the base Parameters property after base.Initialize. Slots are application key,
            // submission number, copied-leaves JSON and target-node JSON. Missing strings become
            // empty.
            ApplicationKey = (Parameters.Length >= 1) ? Convert.ToInt64(Parameters[0]) : 0;
            SubmissionNumber = (Parameters.Length >= 2) ? Parameters[1] : string.Empty;
            CopiedLeaves = (Parameters.Length >= 3) ? Parameters[2] : string.Empty;
            TargetNode = (Parameters.Length >= 4) ? Parameters[3] : string.Empty;
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // there may have other request while doing nodes copy. Need to disable the paste command if there is no copied leaves
                if (Int32.TryParse(CopiedLeaves, out int index))
                {
                    return await Task.FromResult(false);
                }

                var eCtdNodeDataObjects = JsonConvert.DeserializeObject<List<EctdNodeDataObject>>(CopiedLeaves);
                var targetNode = JsonConvert.DeserializeObject<EctdNodeDataObject>(TargetNode);
                // A null target, a null list or an empty list all disable paste.
                if (targetNode == null || eCtdNodeDataObjects == null || eCtdNodeDataObjects.Count < 1)
                {
                    return await Task.FromResult(false);
                }

                // A non-numeric submission number throws here and ends in the catch, which returns
                // false.
                EctdTreeNode node = ApplicationExplorerBusiness.GetEctdNode(ApplicationKey, Convert.ToInt64(SubmissionNumber), targetNode.LeafId);
                // A section locked by another user blocks paste before the clipboard check runs.
                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(node))
                {
                    return false;
                }

                return await ClipboardBusiness()
                    .IsEnabledPaste(Convert.ToInt64(ApplicationKey), Convert.ToInt64(SubmissionNumber), targetNode, eCtdNodeDataObjects);
            }
            catch (Exception ex)
            {
                // Any parse, lookup or clipboard failure is logged and treated as disabled.
                Log.Error("HasPrivilege throws exception", ex);
                return await Task.FromResult(false);
            }
        }

        public override Task<bool> Run()
        {
            return Task.FromResult(true);
        }
    }
}
