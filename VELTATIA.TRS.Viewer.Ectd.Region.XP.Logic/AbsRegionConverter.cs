/*
 * Converts an eCTD node group into the regional parts of a Submission, driven by the processing
 * mode passed to Process. Process validates the source, stores the read mode and processing mode
 * on the instance, and runs a mode-specific mix of information, metadata, content and title steps.
 * It finishes by deriving the submission path. Content processing filters leaves and extension
 * folders by module and skips leaves of nodes whose parent template id is listed in SpecialNodes.
 * Derived classes supply the abstract information and metadata steps and can override
 * LoadMetadatas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.XP.Logic;
using Modules = VELTATIA.TRS.Common.Data.Interface.Enums.Modules;
using log4net;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic
{
    public abstract class AbsRegionConverter : AbsTrsNodeGroupConverter
    {
        /// <summary>
        /// Starts empty and is only exposed through SpecialNodes, so unless a derived class
        /// overrides that property, no node's leaves are skipped.
        /// </summary>
        private readonly IList<string> _specialNodes = new List<string>();
        /// <summary>
        /// Set by Process on every call and read later by ProcessMetadataAndContent, so the value
        /// stays on the instance between calls.
        /// </summary>
        protected ReadModeType _readMode = ReadModeType.Normal;
        protected EctdProcessMode _processingMode = EctdProcessMode.Information;
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected abstract void ProcessInformation(Submission submission, object source);

        protected abstract void ProcessMetadata(Submission submission, EctdNodeGroup node);
        
        protected override IList<string> SpecialNodes
        {
            get { return _specialNodes; }
        }

        /// <summary>
        /// A source that fails ValidateSource makes this method return without touching the
        /// submission. Information runs metadata then LoadMetadatas. Both Regional modes run
        /// information, metadata with content, and title lookup, then LoadMetadatas.
        /// GroundInformation runs only the information step. Any other mode throws
        /// NotSupportedException before the submission path is updated.
        /// </summary>
        public virtual void Process(Submission submission, object source, ref string langCode,
            EctdProcessMode mode = EctdProcessMode.Information, string expandNodeId = "",
            ReadModeType readMode = ReadModeType.Normal, int nextLeaf = -1,string module = "")
        {
            if (!ValidateSource(source))
            {
                return;
            }
            _readMode = readMode;
            _processingMode = mode;
            switch (mode)
            {
                case EctdProcessMode.Information:
                    ProcessMetadata(submission, source as EctdNodeGroup);
                    LoadMetadatas(submission.RegionInformation);
                    break;
                case EctdProcessMode.Regional:
                case EctdProcessMode.RegionalWithoutAllLeafs:
                    ProcessInformation(submission, source);
                    ProcessMetadataAndContent(submission, source as EctdNodeGroup, expandNodeId, module);
                    GetTitleAndIdList(submission);
                    LoadMetadatas(submission.RegionInformation);
                    break;
                case EctdProcessMode.GroundInformation:
                    ProcessInformation(submission, source);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Runs after every supported mode, so SubmissionPath is derived from the node group's
            // destination whatever was processed.
            UpdateSubmissionInfo(submission, source as EctdNodeGroup);
        }

        protected virtual void UpdateSubmissionInfo(Submission submission, EctdNodeGroup nodeGroup)
        {
            if (nodeGroup != null)
            {
                try
                {
                    // Forward slashes are turned into backslashes first so that the pattern, which
                    // only looks for a backslash, four digits and a backslash, matches either
                    // separator style.
                    var submissionDestination = nodeGroup.SubmissionDestination ?? string.Empty;
                    submissionDestination = submissionDestination.Replace('/', '\\');
                    string pattern = @"(?<sequenceNumber>\\[0-9]{4})\\";
                    Match match = Regex.Match(submissionDestination, pattern);
                    if (match != null && match.Success)
                    {
                        string sequenceNumber = match.Groups["sequenceNumber"].Value;
                        if (!string.IsNullOrEmpty(sequenceNumber))
                        {
                            // The path is cut right after the matched sequence folder, for example
                            // "C:/subs/app/0003/m1" becomes "C:\subs\app\0003".
                            submission.SubmissionPath = submissionDestination.Substring(0, submissionDestination.IndexOf(sequenceNumber) + sequenceNumber.Length);
                        }
                    }
                    else
                    {
                        // With no four-digit folder in the destination, the path is built as
                        // destination, then application name, then sequence number.
                        submission.SubmissionPath = Path.Combine(Path.Combine(submissionDestination, submission.ApplicationName), submission.SequenceNumber);
                    }
                    _log.Info("******Submission Path: " + submission.SubmissionPath);
                }
                catch (Exception ex)
                {
                    // Errors while building the path are logged and swallowed, leaving
                    // SubmissionPath as it was.
                    _log.Error("Cannot update submission infomration", ex);
                }
            }
        }

        protected override AbsTemplateNodeIdMapping TemplateNodeIdMapping { get; set; }

        protected virtual void ProcessMetadataAndContent(Submission submission, EctdNodeGroup node, string expandNodeId = "", string module = "")
        {
            try
            {
                // No module list means M1 only; otherwise the comma-separated names are used as
                // given, without trimming.
                string[] modules = string.IsNullOrEmpty(module) ? new[] { Modules.M1.ToString() } : module.Split(',');

                // Direct view in Regional mode with no node to expand processes only the first M1
                // node and skips the full metadata and content pass. RegionalWithoutAllLeafs never
                // takes this shortcut.
                if (string.IsNullOrEmpty(expandNodeId) && _readMode == ReadModeType.DirectView && _processingMode == EctdProcessMode.Regional)
                {
                    ProcessFirstNode(submission, node, Modules.M1);
                    return;
                }

                ProcessMetadata(submission, node);
                ProcessContent(submission, node, modules);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// An empty searchLeaf processes every leaf. Otherwise only the first leaf whose LeafID or
        /// numeric ID text equals it is processed, and a miss does nothing. Leaves of nodes whose
        /// parent template id is in SpecialNodes are never processed.
        /// </summary>
        protected virtual void ProcessGetLeaf(Submission submission, EctdNodeGroup node, string searchLeaf = "")
        {
            try
            {
                if (node != null && node.Leaves != null)
                {
                    if (!SpecialNodes.Any(x => x == node.ParentTemplateNodeId))
                    {
                        if (string.IsNullOrEmpty(searchLeaf))
                        {
                            foreach (var leaf in node.Leaves)
                            {
                                ProcessLeaf(submission, leaf, Modules.M1);
                            }
                        }
                        else
                        {
                            var leaf = node.Leaves.FirstOrDefault(i => i.LeafID == searchLeaf || i.ID.ToString() == searchLeaf);
                            if (leaf != null) ProcessLeaf(submission, leaf, Modules.M1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }

        protected virtual void ProcessContent(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            // Content is built only when the module filter is empty or names M1, compared ignoring
            // case. Otherwise leaves, extensions and special nodes are all skipped.
            if (modules != null && modules.Length > 0 && !modules.Contains(Modules.M1.ToString(), StringComparer.InvariantCultureIgnoreCase))
            {
                return;
            }
            ProcessLeafs(submission, node, modules);
            ProcessNodeExtensions(submission, node, modules);
            ProcessSpecialNodes(submission, node, modules);
        }

        protected virtual void ProcessNodeExtensions(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            // Null leaves count as none, but node itself must not be null. A leaf counts only if
            // it has extension text and, when modules are given, its module is in the list.
            var leafHasExtensions = (node.Leaves ?? new List<EctdLeafObject>()).Where(l => !string.IsNullOrEmpty(l.NodesExtensions) && (modules == null || modules.Length == 0 || modules.Contains(l.Module.ToString(), StringComparer.InvariantCultureIgnoreCase)));
            foreach (var leaf in leafHasExtensions)
            {
                // The extension text holds paths separated by "//". In each path, the last "/"
                // segment is the folder and the rest is its parent, so "m1/regional/Extra" gives
                // tree "m1/regional" and folder "Extra".
                string[] extFolders = leaf.NodesExtensions.Split(new string[] { @"//" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var extPath in extFolders)
                {
                    string[] squash = extPath.Split('/');
                    string tree = string.Join(@"/", squash.Take(squash.Length - 1));
                    string folderName = squash.LastOrDefault();
                    // The sort order is looked up by the still-escaped folder name, so this must
                    // run before the "&47;" and "&92;" escapes are turned back into "/" and "\".
                    var sortOrder = leaf.FolderSortOders?.FirstOrDefault(n => n.Name == folderName)?.SortOrder;
                    folderName = folderName.Replace("&47;", "/").Replace("&92;", "\\");
                    var nodeExtensionFolder = new ExtensionFolder(submission)
                    {
                        NodeExtensionTitle = folderName,
                        TreeParentFullPath = tree,
                        Module = leaf.Module.ToString(),
                        Title = folderName,
                        SortOrder = sortOrder
                    };
                    AddNodeContent(submission.AllNodeContent, nodeExtensionFolder);
                }
            }
            if (node.ExtensionFolders == null) return;
            // Only extension folders of type OtherFilesFolder are processed here; other folder
            // types on the node are left alone.
            foreach (var extFolder in node.ExtensionFolders)
            {
                if (extFolder.FolderType == FolderType.OtherFilesFolder)
                {
                    ProcessNodeExtension(submission, extFolder, Modules.M1);
                }
            }
        }

        protected virtual void ProcessLeafs(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            if (node != null && node.Leaves != null)
            {
                if (!SpecialNodes.Any(x => x == node.ParentTemplateNodeId))
                {
                    // The module filter works the same way as in ProcessNodeExtensions: an empty
                    // or null list lets every leaf through.
                    foreach (var leaf in node.Leaves.Where(i => modules == null || modules.Length == 0 || modules.Contains(i.Module.ToString(), StringComparer.InvariantCultureIgnoreCase)))
                    {
                        ProcessLeaf(submission, leaf, Modules.M1);
                    }
                }
            }
        }

        protected virtual IList<string> GetRegionalMetadataValues(EctdNodeGroup nodeGroup, string parentTemplateId, string metadataName)
        {
            var values = new List<string>();
            // Values are read only from node groups whose category is exactly "REGIONAL" in a
            // case-sensitive comparison. Any other case returns an empty list, never null.
            if (nodeGroup != null && string.Equals(nodeGroup.TemplateCategory, "REGIONAL"))
            {
                var metadata = GetChildNodeGroups(nodeGroup, TemplateNodeType.METADATA.ToString(), parentTemplateId);
                if (metadata != null && metadata.Count > 0)
                {
                    values.AddRange(GetMetadataValues(metadata, metadataName));
                }
            }
            return values;
        }

        /// <summary>
        /// Empty hook, called after the Information and both Regional modes once the metadata step
        /// is done.
        /// </summary>
        protected virtual void LoadMetadatas(IRegion region) {}
    }

}
