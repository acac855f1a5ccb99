using System;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Base of the viewer plugin's business classes that also show the viewer resources (taken on
    /// first use).
    /// </summary>
    public abstract class ViewerBaseBusiness : BaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ViewerBaseBusiness));

        /// <summary>
        /// The viewer setting that says whether an in-progress leaf opens from the publishing
        /// output location (default yes).
        /// </summary>
        private const string OpenFileFromOutputLocation = "OpenFileFromOutputLocation";

        private IStringLocalizer _viewerLocalizer;

        protected IStringLocalizer ViewerLocalizer
        {
            get
            {
                if (_viewerLocalizer == null)
                {
                    var context = DIContainerAccess.Instance.Resolve<IHttpContextAccessor>().HttpContext;
                    var factory = (IStringLocalizerFactory)context.RequestServices.GetService(typeof(IStringLocalizerFactory));
                    _viewerLocalizer = factory.Create(typeof(ViewerPluginResource));
                }

                return _viewerLocalizer;
            }
        }

        /// <summary>
        /// How many submissions (or dossiers) one page of the paged loads takes; the viewer setting
        /// "MaxProccesingSubmission", 10 when unset.
        /// </summary>
        protected int MaxProccesingSubmission => ViewerAppSettings.GetViewerConfigValue("MaxProccesingSubmission", 10);

        /// <summary>
        /// Whether the user's DMS credential reaches the volume of a path; a failed check is no.
        /// </summary>
        protected bool CanAccessVolume(string path, string dmsDriver = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                return DmsAccessUtil.CanAccessVolume(DmsCredential, path, dmsDriver);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to check the volume of '{path}'.", ex);
                return false;
            }
        }

        /// <summary>
        /// The module grants of the submission for "M1" to "M5"; any other module is open.
        /// </summary>
        protected bool CanAccessModule(Submission submission, string module)
        {
            var privilege = submission?.ModulePrivilege;
            if (privilege == null)
            {
                return true;
            }
            switch (module?.ToUpper())
            {
                case "M1": return privilege.M1;
                case "M2": return privilege.M2;
                case "M3": return privilege.M3;
                case "M4": return privilege.M4;
                case "M5": return privilege.M5;
                default: return true;
            }
        }

        /// <summary>
        /// Whether an in-progress leaf can open from its output location: the viewer setting allows
        /// it and the file is there. ELNEREN leaves are built, not read, so they always can.
        /// </summary>
        protected bool CanOpenInprogressLeaf(Leaf leaf)
        {
            if (leaf == null || leaf is ELNEREN)
            {
                return leaf != null;
            }
            try
            {
                return ViewerAppSettings.GetViewerConfigValue(OpenFileFromOutputLocation, true)
                    && DmsAccessUtil.GetFile(leaf.FullPath, CreateDmsCredential()) != null;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to find the in-progress leaf '{leaf.LeafId}'.", ex);
                return false;
            }
        }

        /// <summary>
        /// A leaf's file: its path, whether the user's module grants of the sequence reach it, and
        /// its DMS object id (empty when the leaf has none). Null when the leaf is not in the sequence.
        /// </summary>
        protected Tuple<string, bool, string> GetFilePath(EctdApplication application, string leafId, string sequenceNumber, string treeParentFullPath)
        {
            if (application?.Submissions == null || string.IsNullOrEmpty(sequenceNumber) || !application.Submissions.ContainsKey(sequenceNumber))
            {
                return null;
            }
            var submission = application.Submissions[sequenceNumber];
            var leaf = submission.AllNodeContent?.GetLeafContent(leafId, treeParentFullPath);
            if (leaf == null)
            {
                return null;
            }
            string objectId = null;
            leaf.EctdAttributes?.TryGetValue(LeafEctdAtrribute.DmsFileObjectId, out objectId);
            return Tuple.Create(leaf.FullPath, submission.CanAccess && CanAccessModule(submission, leaf.Module), objectId ?? string.Empty);
        }

        /// <summary>
        /// Records in the audit trail that the user opened the dossier.
        /// </summary>
        protected void LogOpeningDossiersAction(VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier)
        {
            var audit = new AuditTrailEntity
            {
                ActionType = VELTATIA.TRS.Viewer.Entity.ActionType.Open,
                AuditDateTime = DateTime.Now,
                Description = AuditTrailAction.DOSSIER_OPEN,
                ObjectType = VELTATIA.TRS.Viewer.Entity.ObjectType.Dossier,
                UserName = CurrentUser?.FullName,
                Parameters = dossier.Name + "[_Spt_]"
            };
            DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(audit));
        }

        /// <summary>
        /// The place of a document in the viewer's cache location (as the EAEU documents are cached).
        /// </summary>
        protected string GetCacheFilePath(string url)
        {
            return new EAEUHandler().GetCacheFilePath(url);
        }
    }
}
