/*
 * Decides whether a cut of the selected leaves is allowed. Initialize reads the application key, a
 * submission value, the selected leaves as a JSON string and a table-of-contents flag.
 * HasPrivilege refuses a bare number or an empty list, and refuses if any selected leaf is
 * edit-locked by another user. Otherwise the clipboard service's IsEnabledCut gives the final
 * answer. Business services are created lazily from injected factories and then kept for the life
 * of the command. Run does no work and returns true.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    // Note: CommandService
    public class CutCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Application _applicationBusiness;
        private ApplicationExplorer _applicationExplorerBusiness;
        

        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        /// applicationBusiness
        /// </summary>
        [Dependency]
        public Func<Application> GetApplicationBusiness { get; set; }


        /// <summary>
        /// Once the factory has produced a non-null service, every read returns that same instance.
        /// With no factory injected it returns null.
        /// </summary>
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

        /// <summary>
        /// clipBoard
        /// </summary>
        [Dependency]
        public Func<Clipboard> ClipboardBusiness { get; set; }

        /// <summary>
        /// applicationExplorerBusiness
        /// </summary>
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

        /// <summary>
        /// GetSubmissionStatusBusiness
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }


        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness();
                }
                return _submissionStatusBusiness;
            }
        }

        public override string Name { get { return "CutCommandService"; } }
        protected long ApplicationKey { get; set; }

        /// <summary>
        /// Holds the submission id as text; HasPrivilege converts it with Convert.ToInt64 at each
        /// use.
        /// </summary>
        protected string SubmissionNumber { get; set; }

        /// <summary>
        /// Expected to hold a JSON array of EctdNodeDataObject entries, which HasPrivilege parses.
        /// </summary>
        protected string SelectedLeaves { get; set; }

        protected bool isTOCMode { get; set; }

        /// <summary>
        /// Missing parameters fall back to 0, empty strings and false. For example ["5", "3",
        /// "[{...}]"] gives ApplicationKey 5, SubmissionNumber "3", the JSON leaf list and
        /// isTOCMode false. A non-numeric key or a non-boolean flag throws here.
        /// </summary>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            ApplicationKey = Parameters.Length > 0 ? Convert.ToInt64(Parameters[0]) : 0;
            SubmissionNumber = Parameters.Length > 1 ? Parameters[1] : string.Empty;
            SelectedLeaves = Parameters.Length > 2 ? Parameters[2] : string.Empty;
            isTOCMode = Parameters.Length > 3 ? Convert.ToBoolean(Parameters[3]) : false;
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                List<EctdNodeDataObject> selectedLeaves;
                int selectedNodeId;
                // A value that parses as a plain integer is refused; only a JSON leaf list can be
                // cut.
                if (int.TryParse(SelectedLeaves, out selectedNodeId))
                {
                    return await Task.FromResult(false);
                }
                else
                {
                    // An empty string, "null" or "[]" deserializes to null or an empty list and
                    // gives false. Malformed JSON throws into the catch.
                    selectedLeaves = JsonConvert.DeserializeObject<List<EctdNodeDataObject>>(SelectedLeaves);
                    if (selectedLeaves == null || selectedLeaves.Count < 1)
                    {
                        return await Task.FromResult(false);
                    }
                }

                // One leaf that another user is editing is enough to refuse the whole cut, and the
                // loop stops at the first such leaf.
                foreach (var ectdNodeDataObject in selectedLeaves)
                {
                    var ectdNode = ApplicationExplorerBusiness.GetEctdNode(ApplicationKey, Convert.ToInt64(SubmissionNumber), ectdNodeDataObject.LeafId);

                    if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(ectdNode))
                    {
                        return false;
                    }
                }

                // ApplicationKey is already a long, so its conversion keeps the value unchanged.
                // SubmissionNumber must also parse as a long here.
                return await ClipboardBusiness().IsEnabledCut(Convert.ToInt64(ApplicationKey), Convert.ToInt64(SubmissionNumber), selectedLeaves, isTOCMode);
            }
            catch (Exception exception)
            {
                // Parse, lock-check and clipboard failures are all logged and reported as no
                // privilege.
                Log.Error("HasPrivilege throws exception", exception);
                return await Task.FromResult(false);
            }
        }

        public override Task<bool> Run()
        {
            return Task.FromResult(true);
        }
    }
}
