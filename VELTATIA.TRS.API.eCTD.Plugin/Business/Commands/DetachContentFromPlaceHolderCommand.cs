/*
 * Decides whether content can be detached from placeholders for a set of leaves. HasPrivilege
 * reads the application key, the submission key and one or more leaf keys directly from
 * Parameters, and loads the application. It refuses if any leaf is edit-locked by another user,
 * and otherwise defers to the detach logic's IsEnabled. Run always returns false.
 */
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    // Note: CommandService
    public class DetachContentFromPlaceHolderCommand : BaseCommand
    {
        private ApplicationExplorer _applicationExplorerBusiness;
        private SubmissionStatus _submissionStatusBusiness;
        
        /// <summary>
        /// applicationBusiness
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        /// <summary>
        /// applicationExplorerBusiness
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorerBusiness { get; set; }


        /// <summary>
        /// Creates the explorer service on the first read and reuses it; returns null when no
        /// factory was injected.
        /// </summary>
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

        [Dependency]
        public Lazy<DetachContentFromPlaceHolder> GetDetachContent { get; set; }

        public override async Task<bool> HasPrivilege()
        {
            var enabled = false;

            // At least three entries are needed, and with fewer the result stays false. For
            // example ["2", "8", "40", "41"] gives application 2, submission 8 and leaf keys 40
            // and 41.
            if (Parameters.Length > 2)    //mandatory parameters in first command
            {
                var appKey = Convert.ToInt64(Parameters[0]);
                var submissionKey = Convert.ToInt64(Parameters[1]);
                var leafKeys = new List<long>();

                for (var i = 2; i < Parameters.Length; i++)
                {
                    // Each entry must be a numeric string; a bad value throws, because nothing
                    // here catches it.
                    leafKeys.Add(Convert.ToInt64(Parameters[i].ToString()));
                }

                var eCTDApplicationLogic = await GetApplication.Value.GetApplication(appKey);

                // An unknown application key refuses the command before any lock is checked.
                if (eCTDApplicationLogic == null)
                {
                    return await Task.FromResult(false);
                }

                if (leafKeys != null)
                {
                    // Stops at the first leaf that another user is editing.
                    foreach (var leafKey in leafKeys)
                    {
                        var ectdNode = ApplicationExplorerBusiness.GetEctdNode(appKey, submissionKey, leafKey);

                        if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(ectdNode))
                        {
                            return false;
                        }
                    }
                }

                // Passes the loaded application, the submission key and all leaf keys to the
                // detach logic, whose answer is final.
                enabled = GetDetachContent.Value.IsEnabled(eCTDApplicationLogic,
                    submissionKey, leafKeys);
            }
            return await Task.FromResult(enabled);
        }

        public override Task<bool> Run()
        {
            // Reports false and does no work.
            return Task.FromResult(false);
        }
        /// <summary>
        /// Clears the two Lazy dependencies; the explorer and status factories, and any services
        /// they have cached, stay set.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            GetApplication = null;
            GetDetachContent = null;
        }

        public override string Name { get; } = "DetachContentFromPlaceholderCommandService";
    }
}
