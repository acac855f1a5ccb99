/*
 * Answers viewer requests about one leaf of an eCTD dossier and about the study data of a
 * sequence, and always packs the outcome into an ApiResult. Each public method loads the dossier
 * from the cache through DossierManager, then narrows it through GetSubmission and GetLeaf, which
 * check the sequence and module grants. Every refusal goes through Fail, which marks the result
 * unsuccessful and adds an error; the helper then returns null, so the caller hands the result
 * back as it is. ViewCDISStudyData and ExportCDIS share GetStudyDataRows and differ only in how
 * they deliver the rows. Resource texts come from a dictionary the caller supplies, and a missing
 * entry falls back to its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;
using VELTATIA.TRS.API.Viewer.Plugin.Models.CdisStudyData;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.EAEU;
using VELTATIA.TRS.Viewer.Ectd4.Logic;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using ApiResult = VELTATIA.TRS.API.Core.Models.ApiResult;
using ErrorMessage = VELTATIA.TRS.API.Core.Models.ErrorMessage;
using MessageType = VELTATIA.TRS.API.Core.Models.MessageType;
using EctdApplication = VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The attributes of a leaf of the dossier view (its eCTD attributes, the DMS properties of its
    /// file), the versions of its life cycle, and the CDISC study data files of a study folder.
    /// </summary>
    public class NodeAttributeBusiness : ViewerBaseBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NodeAttributeBusiness));

        private readonly bool _isTransaction;
        private DossierManager _dossierManager;

        public NodeAttributeBusiness(bool isTransaction)
        {
            _isTransaction = isTransaction;
        }

        /// <summary>
        /// The manager is taken from the container on first use, and every later call on this
        /// object reuses that same instance.
        /// </summary>
        private DossierManager DossierManager
        {
            get
            {
                if (_dossierManager == null)
                {
                    _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
                }

                return _dossierManager;
            }
        }

        #region Node attribute
        /// <summary>
        /// The eCTD attributes of the leaf and the DMS properties of its file. A leaf whose file
        /// cannot be read (no user mapping, not compiled yet, not there) keeps its eCTD attributes
        /// and carries the notification that tells why.
        /// </summary>
        public ApiResult GetNodeAttribute(NodeAttributeModel model, Dictionary<string, string> resources)
        {
            var result = new ApiResult();
            // FindLeaf validates the request, loads only the requested sequence and checks its
            // grants. A null leaf means the result already holds the error, so nothing below may
            // run.
            var leaf = FindLeaf(model, result, out var application);
            if (leaf == null)
            {
                return result;
            }

            // Document descriptions exist only on EAEU leaves, and updated text attributes only on
            // eCTD 4 leaves. Any other leaf gets empty lists, so the response always carries both
            // lists.
            var nodeAttribute = new NodeAttribute
            {
                ApplicationAttribute = GetApplicationAttributes(leaf),
                DmsAttribute = new List<Property>(),
                DocumentDescription = (leaf as EAEULeaf)?.DocumentDescriptions ?? new List<DocumentDescription>(),
                UpdatedAtrtibute = (leaf as Ectd4Leaf)?.UpdateTextAttributes ?? new List<string>()
            };
            // The result is marked successful before the file is checked, so a missing mapping or
            // missing file becomes a warning on a successful result and never a failure.
            result.Success = true;
            result.Result = new List<object> { nodeAttribute };

            string objectId = null;
            // objectId stays null when the leaf has no attribute dictionary or no DMS object id
            // entry. In the first case the null-conditional call skips TryGetValue entirely.
            leaf.EctdAttributes?.TryGetValue(LeafEctdAtrribute.DmsFileObjectId, out objectId);
            var notification = string.Empty;
            // The checks run in this order, and the first that applies decides. An in-progress
            // ELNEREN leaf is reported as not compiled whatever its mapping. Another in-progress
            // leaf that cannot be opened gets one of two texts, chosen by whether its volume is
            // reachable. After that come an unreachable volume, then a file the DMS cannot return.
            // Only when all of these pass are the DMS properties read, so DmsAttribute stays an
            // empty list whenever a notification is set.
            if (application.Stage == DossierStage.InProgress && leaf is ELNEREN)
            {
                notification = Resource(resources, "ELNEREN.ViewNodeAttribute.NotCompiled");
            }
            else if (application.Stage == DossierStage.InProgress && !CanOpenInprogressLeaf(leaf))
            {
                notification = CanAccessVolume(leaf.FullPath)
                    ? Resource(resources, "OutlineTree.ViewAttribute.OpenSourceFileNotCompiledWithUserMappingNotification")
                    : Resource(resources, "OutlineTree.OpenDocument.InProgress.NotMapping.NotCompile.Compile");
            }
            else if (!CanAccessVolume(leaf.FullPath))
            {
                notification = Resource(resources, "OutlineTree.ViewAttribute.OpenSourceFileCompiledWithNoUserMappingNotification");
            }
            else if (DmsAccessUtil.GetFile(leaf.FullPath, DmsCredential, objectId) == null)
            {
                notification = Resource(resources, "OutlineTree.OpenDocument.OpenSourceFileNotExistNotification");
            }
            else
            {
                // When the leaf carries no object id, an empty string is passed instead of null.
                nodeAttribute.DmsAttribute = DmsAccessUtil.GetFileProperties(DmsCredential, leaf.FullPath, objectId ?? string.Empty);
            }

            if (!string.IsNullOrEmpty(notification))
            {
                // Success = true on the message keeps it a warning attached to a successful
                // result.
                result.Messages.Add(new ErrorMessage { Success = true, MessageSubject = "Notification", Message = notification, Type = MessageType.Warning });
            }

            return result;
        }

        /// <summary>
        /// The leaf's eCTD attributes in the order the backbone gives them, its title first. The
        /// DMS object id is the DMS's, not the application's.
        /// </summary>
        private static List<Property> GetApplicationAttributes(Leaf leaf)
        {
            // The title always comes first; a leaf without one gets an empty value.
            var properties = new List<Property> { new Property("title", leaf.Title ?? string.Empty) };
            if (leaf.EctdAttributes != null)
            {
                // Empty values are dropped along with the DMS object id. For example, title
                // "Report" with attributes language "en", checksum "" and a DMS object id gives
                // just title "Report" and language "en".
                properties.AddRange(leaf.EctdAttributes
                    .Where(a => a.Key != LeafEctdAtrribute.DmsFileObjectId && !string.IsNullOrEmpty(a.Value))
                    .Select(a => new Property(a.Key, a.Value)));
            }

            return properties;
        }
        #endregion

        #region Versions
        /// <summary>
        /// The versions of the leaf's document: every leaf of the dossier's sequences in the same
        /// life cycle (the leaves it modifies and the leaves that modify it), oldest first. Versions
        /// in a sequence or module the user may not open are named without their file.
        /// </summary>
        public ApiResult ViewVersion(NodeAttributeModel model, IStringLocalizer localizer)
        {
            var result = new ApiResult();
            if (!IsValid(model, result))
            {
                return result;
            }

            // Unlike FindLeaf, no sequence list is passed here; the versions are gathered from
            // every submission the loaded application holds.
            var application = DossierManager.GetFullEctdDossier(model.dossierKey, EctdProcessMode.GetFromCache, model.dossierType, "",
                null, model.leafId, model.moduleNumber?.ToUpper(), ReadModeType.RandomSubmissionWhenModuleView);
            var leaf = GetLeaf(application, model, result);
            if (leaf == null)
            {
                return result;
            }

            // Every leaf of every submission is paired with the submission that holds it, so each
            // version can later be checked for access and given a sequence. Submissions without
            // node content add nothing.
            var leaves = application.Submissions.Values
                .Where(s => s.AllNodeContent != null)
                .SelectMany(s => s.AllNodeContent.Values.SelectMany(c => c.OfType<Leaf>()).Select(l => new { Leaf = l, Submission = s }))
                .ToList();
            // A leaf without its own sequence number takes the sequence number of its submission.
            var sequenceOf = new Func<Leaf, string>(l => string.IsNullOrEmpty(l.SequenceNumber) ? l.Submission?.SequenceNumber : l.SequenceNumber);

            // Back to the leaf that began the life cycle, then forward through the leaves that
            // modify each version.
            var first = leaf;
            var seen = new HashSet<Leaf> { first };
            // Each step follows ModifiedLeafId to the leaf with that id, ignoring case, and is
            // limited to ModifiedLeafSequence when that is set. For example, C in 0003 modifies B
            // in 0002, which modifies A in 0001; the walk goes C, B, A and ends with first = A.
            while (!string.IsNullOrEmpty(first.ModifiedLeafId))
            {
                var modifiedSequence = first.ModifiedLeafSequence;
                var prior = leaves.Select(l => l.Leaf).FirstOrDefault(l => string.Equals(l.LeafId, first.ModifiedLeafId, StringComparison.InvariantCultureIgnoreCase)
                    && (string.IsNullOrEmpty(modifiedSequence) || sequenceOf(l) == modifiedSequence));
                // The walk stops where the referenced leaf is not loaded or was already visited,
                // so a cycle of references ends instead of looping. first is then the oldest leaf
                // reached.
                if (prior == null || !seen.Add(prior))
                {
                    break;
                }
                first = prior;
            }

            var versions = new List<object>();
            var current = first;
            // The visited set starts again for the forward walk, which adds one version per step,
            // beginning with the oldest leaf.
            seen = new HashSet<Leaf> { first };
            while (current != null)
            {
                // The submission holding the version decides whether its file path may be shown.
                var submission = leaves.First(l => l.Leaf == current).Submission;
                // A version whose sequence or module is not granted keeps its sequence, id,
                // operation and title, but its path is empty.
                var canOpen = submission.CanAccess && CanAccessModule(submission, current.Module);
                // "selected" is "true" only for the requested leaf and "false" for all the others.
                versions.Add(new List<Property>
                {
                    new Property("sequence", sequenceOf(current)),
                    new Property("leafId", current.LeafId),
                    new Property("operation", current.Operation ?? string.Empty),
                    new Property("title", current.Title ?? string.Empty),
                    new Property("path", canOpen ? current.FullPath ?? string.Empty : string.Empty),
                    new Property("selected", (current == leaf).ToString().ToLower())
                });
                // Only one successor is followed: among the unvisited leaves that name the current
                // leaf as the one they modify (and name its sequence, when they name one), the one
                // with the lowest sequence in text order. For example, if B in 0002 and D in 0004
                // both modify A, the walk continues with B, and D is not listed as a successor of
                // A.
                var next = leaves.Select(l => l.Leaf).Where(l => !seen.Contains(l)
                    && string.Equals(l.ModifiedLeafId, current.LeafId, StringComparison.InvariantCultureIgnoreCase)
                    && (string.IsNullOrEmpty(l.ModifiedLeafSequence) || l.ModifiedLeafSequence == sequenceOf(current)))
                    .OrderBy(sequenceOf).FirstOrDefault();
                // Marking the successor as visited stops a leaf from being listed twice when
                // references loop back.
                if (next != null)
                {
                    seen.Add(next);
                }
                current = next;
            }

            // A single version means the leaf has no other versions. The information message is
            // added only when a localizer is given.
            if (versions.Count == 1 && localizer != null)
            {
                result.Messages.Add(new ErrorMessage { Success = true, MessageSubject = "NoVersion", Message = localizer["OutlineTree.ViewVersion.NoOtherVersion"].Value, Type = MessageType.Information });
            }
            result.Success = true;
            result.Result = versions;
            return result;
        }
        #endregion

        #region CDISC study data
        /// <summary>
        /// The study data files of the study folder of a sequence, one row each, in the order of
        /// their priority number. A file whose life cycle does not hold, or that is in the folder
        /// twice, tells so in its description.
        /// </summary>
        public ApiResult ViewCDISStudyData(CdisStudyDataModel model, CancellationToken token, Dictionary<string, string> resources)
        {
            var result = new ApiResult();
            // A null list means GetStudyDataRows has already recorded the failure in the result.
            var rows = GetStudyDataRows(model, token, resources, result);
            if (rows != null)
            {
                result.Success = true;
                result.Result = rows.Cast<object>().ToList();
            }

            return result;
        }

        /// <summary>
        /// The rows of the study data view as a workbook: its file name and its content (base 64).
        /// </summary>
        public ApiResult ExportCDIS(CdisStudyDataModel model, CancellationToken token, Dictionary<string, string> resources)
        {
            var result = new ApiResult();
            var rows = GetStudyDataRows(model, token, resources, result);
            if (rows == null)
            {
                return result;
            }

            // The rows are turned into a data table, and the table into workbook bytes.
            var content = ExcelHandler.ExportDataTableToExcel(ExcelHandler.ToDataTable(rows));
            // The name joins the sequence number and the local time to the second. For example,
            // sequence 0005 gives "CDIS_0005_", then fourteen digits, then ".xlsx".
            var fileName = $"CDIS_{model.SequenceNumber}_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
            // The export is recorded in the audit trail, with the sequence number and the file
            // name joined by "[_Spt_]".
            DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e => e.Add(new AuditTrailEntity
            {
                ActionType = ActionType.Export,
                AuditDateTime = DateTime.Now,
                Description = AuditTrailAction.EXPORT_CDIS,
                ObjectType = ObjectType.Submission,
                UserName = CurrentUser?.FullName,
                Parameters = model.SequenceNumber + "[_Spt_]" + fileName
            }));
            result.Success = true;
            // The client receives the file name first and the base 64 content second.
            result.Result = new List<object> { fileName, Convert.ToBase64String(content) };
            return result;
        }

        private List<CDISExportModel> GetStudyDataRows(CdisStudyDataModel model, CancellationToken token, Dictionary<string, string> resources, ApiResult result)
        {
            // Only the dossier key and the sequence number are required; the module, tree parent
            // path, template node and study data path are optional.
            if (model == null || model.DossierKey <= 0 || string.IsNullOrEmpty(model.SequenceNumber))
            {
                Fail(result, "InvalidRequest", "A dossier key and a sequence number are required.");
                return null;
            }

            // Without a study data path, the expand argument is the template node id alone, or
            // empty when there is none. With a path, both values are sent as a JSON
            // Ectd4ExpandModel.
            var expandNode = string.IsNullOrEmpty(model.CDISInfoPath) ? model.TemplateNodeId ?? string.Empty
                : JsonConvert.SerializeObject(new Ectd4ExpandModel { TemplateNodeId = model.TemplateNodeId, CDISInfoPath = model.CDISInfoPath });
            // Only the requested sequence is loaded, in the study data read mode and in the
            // requested language.
            var application = DossierManager.GetFullEctdDossier(model.DossierKey, EctdProcessMode.GetFromCache, model.DossierType, model.LangCode ?? string.Empty,
                new[] { model.SequenceNumber }, expandNode, model.ModuleNumber?.ToUpper(), ReadModeType.ViewStudyData);
            var submission = GetSubmission(application, model.SequenceNumber, result);
            if (submission == null)
            {
                return null;
            }

            // Cancellation is checked once, after the dossier is loaded and before the rows are
            // built. A cancelled token throws OperationCanceledException.
            token.ThrowIfCancellationRequested();
            // A leaf is kept when its tree parent path starts with the requested one (ignoring
            // case, and with no filter when none is given) and its module is granted. Distinct
            // drops a leaf met more than once across the content lists.
            var leaves = (submission.AllNodeContent?.Values.SelectMany(c => c.OfType<Leaf>()) ?? Enumerable.Empty<Leaf>())
                .Where(l => string.IsNullOrEmpty(model.TreeParentFullPath) || (l.TreeParentFullPath ?? string.Empty).StartsWith(model.TreeParentFullPath, StringComparison.InvariantCultureIgnoreCase))
                .Where(l => CanAccessModule(submission, l.Module))
                .Distinct()
                .ToList();

            // For example, priorities "10", "2" and "x" in one sequence come out as 2, 10, x; rows
            // with equal priorities are ordered by file name.
            var rows = new List<CDISExportModel>();
            foreach (var leaf in leaves)
            {
                var fileName = FileName(leaf);
                var description = string.Empty;
                // A life-cycle error takes precedence over a duplicate. It applies to a leaf whose
                // operation is set and is not new but which names no modified leaf.
                if (!string.IsNullOrEmpty(leaf.Operation) && leaf.Operation != Ectd4Constants.LeafOperation.New && string.IsNullOrEmpty(leaf.ModifiedLeafId))
                {
                    description = Resource(resources, "Invalid.LifeCycle.EmptyModifiedId");
                }
                else if (leaves.Any(l => l != leaf && l.TreeParentFullPath == leaf.TreeParentFullPath
                    && string.Equals(FileName(l), fileName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // When two leaves under the same tree parent path share a file name (ignoring
                    // case), both get this text, each filled with its own leaf id and title.
                    description = string.Format(Resource(resources, "Document.Duplicate"), leaf.LeafId, leaf.Title);
                }

                // The priority comes from an eCTD 4 leaf's own property. When that property is
                // null, or the leaf is of another type, it comes from the attribute instead, and a
                // missing attribute gives empty text.
                rows.Add(new CDISExportModel
                {
                    FileName = fileName,
                    FileTitle = leaf.Title,
                    PriorityNumber = (leaf as Ectd4Leaf)?.PriorityNumber ?? Attribute(leaf, EctdConstant.PRIORITYNUMBER),
                    Operations = leaf.Operation,
                    ContextOfUser = leaf.TreeParentFullPath,
                    SourceFileLocation = submission.CanAccess ? leaf.FullPath : string.Empty,
                    StudyCategory = Attribute(leaf, Ectd4Constants.STUDYCATEGORY_SHORTNAME),
                    AnalysisType = Attribute(leaf, Ectd4Constants.ANALYSISTYPE_SHORTNAME),
                    TerminologyTabulation = Attribute(leaf, Ectd4Constants.TERMINOLOGYTABULATION_SHORTNAME),
                    TerminologyAnalysis = Attribute(leaf, Ectd4Constants.TERMINOLOGYANALYSIS_SHORTNAME),
                    StudyGroupOrder = Attribute(leaf, Ectd4Constants.ICH_STUDY_GROUP_ORDER),
                    Description = description,
                    SequenceNumber = string.IsNullOrEmpty(leaf.SequenceNumber) ? submission.SequenceNumber : leaf.SequenceNumber,
                    JapaneseCharacterCode = Attribute(leaf, EctdConstant.CHARSET)
                });
            }

            // Priority numbers are text: a number sorts by its value, what is not a number after.
            return rows.OrderBy(r => r.SequenceNumber)
                .ThenBy(r => int.TryParse(r.PriorityNumber, out var priority) ? priority : int.MaxValue)
                .ThenBy(r => r.FileName)
                .ToList();
        }

        /// <summary>
        /// The file name of the leaf's href; DMS paths name their folders with '\\'.
        /// </summary>
        private static string FileName(Leaf leaf)
        {
            // "m5/datasets/ts.xpt" and "m5\datasets\ts.xpt" both give "ts.xpt". An href with no
            // separator comes back whole, because LastIndexOfAny returns -1, and a leaf with no
            // href gives an empty name.
            var href = leaf.XlinkHref ?? string.Empty;
            return href.Substring(href.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        private static string Attribute(Leaf leaf, string name)
        {
            // A missing dictionary and a missing entry both give an empty string, never null.
            string value = null;
            leaf.EctdAttributes?.TryGetValue(name, out value);
            return value ?? string.Empty;
        }
        #endregion

        #region Helpers
        private static bool IsValid(NodeAttributeModel model, ApiResult result)
        {
            // The module number and the tree parent path are optional.
            if (model == null || model.dossierKey <= 0 || string.IsNullOrEmpty(model.leafId) || string.IsNullOrEmpty(model.sequenceNumber))
            {
                Fail(result, "InvalidRequest", "A dossier key, a sequence number and a leaf id are required.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The leaf of the request in its sequence, loaded as the outline tree opens a leaf.
        /// </summary>
        private Leaf FindLeaf(NodeAttributeModel model, ApiResult result, out EctdApplication application)
        {
            application = null;
            if (!IsValid(model, result))
            {
                return null;
            }

            // Only the requested sequence is loaded, expanded toward the requested leaf.
            application = DossierManager.GetFullEctdDossier(model.dossierKey, EctdProcessMode.GetFromCache, model.dossierType, "",
                new[] { model.sequenceNumber }, model.leafId, model.moduleNumber?.ToUpper(), ReadModeType.RandomSubmissionWhenModuleView);
            return GetLeaf(application, model, result);
        }

        private Leaf GetLeaf(EctdApplication application, NodeAttributeModel model, ApiResult result)
        {
            var submission = GetSubmission(application, model.sequenceNumber, result);
            if (submission == null)
            {
                return null;
            }

            // The leaf is looked up by its id and tree parent path within the sequence's content;
            // a sequence without content also ends in not found.
            var leaf = submission.AllNodeContent?.GetLeafContent(model.leafId, model.treeParentFullPath);
            if (leaf == null)
            {
                Fail(result, "LeafNotFound", $"The sequence {model.sequenceNumber} has no leaf '{model.leafId}'.");
                return null;
            }
            // A leaf that is found but sits in a module the user is not granted is refused as
            // well.
            if (!CanAccessModule(submission, leaf.Module))
            {
                Fail(result, "AccessDenied", $"The module {leaf.Module} of the sequence {model.sequenceNumber} is not granted.");
                return null;
            }

            return leaf;
        }

        private static Submission GetSubmission(EctdApplication application, string sequenceNumber, ApiResult result)
        {
            // The checks run in order: dossier loaded, sequence present, sequence granted. The
            // first one that fails decides the error subject.
            if (application == null)
            {
                Fail(result, "DossierNotFound", "The dossier is not there.");
                return null;
            }
            if (application.Submissions == null || !application.Submissions.TryGetValue(sequenceNumber, out var submission))
            {
                Fail(result, "SequenceNotFound", $"The dossier {application.Name} has no sequence {sequenceNumber}.");
                return null;
            }
            if (!submission.CanAccess)
            {
                Fail(result, "AccessDenied", $"The sequence {sequenceNumber} is not granted.");
                return null;
            }

            return submission;
        }

        private static string Resource(Dictionary<string, string> resources, string name)
        {
            // A missing dictionary or entry yields the key itself, so a notification text is never
            // empty.
            return resources != null && resources.TryGetValue(name, out var value) ? value : name;
        }

        private static void Fail(ApiResult result, string subject, string message)
        {
            // Messages accumulate on the result, and this is the only place in the class where
            // Success becomes false.
            result.Success = false;
            result.Messages.Add(new ErrorMessage { Success = false, MessageSubject = subject, Message = message, Type = MessageType.Error });
        }
        #endregion
    }
}
