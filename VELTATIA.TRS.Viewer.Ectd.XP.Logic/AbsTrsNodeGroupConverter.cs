using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using LeafStatus = VELTATIA.TRS.Common.Data.Interface.Enums.LeafStatus;
using Modules = VELTATIA.TRS.Common.Data.Interface.Enums.Modules;
using Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation;

namespace VELTATIA.TRS.Viewer.Ectd.XP.Logic
{
    /// <summary>
    /// Converts the node groups of an in-progress (eCTD XPress) submission into the viewer's tree
    /// content, the way the archived parsers convert a backbone: contents are grouped in
    /// AllNodeContent by their parent path ("m1/m1-eu/..."), and every path gets a title entry.
    /// </summary>
    public abstract class AbsTrsNodeGroupConverter
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AbsTrsNodeGroupConverter));

        protected string _languageCode = "en";

        /// <summary>
        /// Template node ids whose leaves are not read with the other leaves.
        /// </summary>
        protected abstract IList<string> SpecialNodes { get; }

        protected abstract AbsTemplateNodeIdMapping TemplateNodeIdMapping { get; set; }

        protected virtual bool ValidateSource(object source)
        {
            return source is EctdNodeGroup;
        }

        /// <summary>
        /// Reads only the first leaf of the module, so the first tree level can be shown without
        /// reading every leaf.
        /// </summary>
        protected virtual void ProcessFirstNode(Submission submission, EctdNodeGroup node, Modules module)
        {
            var firstLeaf = node?.Leaves?.FirstOrDefault(e => e.Module == module);
            if (firstLeaf != null)
            {
                ProcessLeaf(submission, firstLeaf, module);
            }
        }

        /// <summary>
        /// Special folders of the node group that SpecialNodes names become folders of the tree.
        /// </summary>
        protected virtual void ProcessSpecialNodes(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            if (node?.SpecialFolders == null) return;
            foreach (var folder in node.SpecialFolders.Where(f => SpecialNodes.Contains(f.TemplateNodeID)
                && (modules == null || modules.Length == 0 || modules.Contains(f.Module.ToString(), StringComparer.InvariantCultureIgnoreCase))))
            {
                ProcessNodeExtension(submission, folder, folder.Module);
            }
        }

        protected virtual void ProcessLeaf(Submission submission, EctdLeafObject leafObject, Modules module)
        {
            var leaf = CreateLeaf(leafObject, submission, module);
            if (leaf == null) return;

            // Titles are registered only when the parent path is first seen.
            if (!submission.AllNodeContent.ContainsKey(leaf.TreeParentFullPath))
            {
                AddTreeTitle(submission, leaf.TreeParentFullPath);
            }
            AddNodeContent(submission.AllNodeContent, leaf);
        }

        /// <summary>
        /// Maps the in-progress leaf onto a viewer leaf; the eCTD attributes the viewer reads (ID,
        /// operation, xlink:href, checksum, modified-file) are filled from the leaf's fields.
        /// </summary>
        protected virtual Leaf CreateLeaf(EctdLeafObject leaf, Submission nerdSub, Modules module, string parentFullPath = "")
        {
            var newLeaf = new Leaf(nerdSub, true, true);
            newLeaf.EctdAttributes.Add("ID", leaf.LeafID ?? string.Empty);
            newLeaf.EctdAttributes.Add("operation", ToEctdOperation(leaf.Operation));
            newLeaf.EctdAttributes.Add("xlink:href", leaf.HRef ?? string.Empty);
            newLeaf.EctdAttributes.Add("checksum", leaf.Checksum ?? string.Empty);
            if (!string.IsNullOrEmpty(leaf.ModifiedFile))
            {
                newLeaf.EctdAttributes.Add("modified-file", leaf.ModifiedFile);
            }
            newLeaf.Title = leaf.Title;
            newLeaf.SequenceNumber = nerdSub.SequenceNumber;
            newLeaf.Module = module.ToString();
            newLeaf.TreeParentFullPath = !string.IsNullOrEmpty(parentFullPath) ? parentFullPath : leaf.TreeParentFullPath ?? string.Empty;
            newLeaf.SortOrder = leaf.SortOrder.ToString(CultureInfo.InvariantCulture);
            newLeaf.TrsLeafNodeId = leaf.ID;
            newLeaf.Destination = leaf.Destination;
            newLeaf.CreatedDate = leaf.CreatedDate;
            newLeaf.EctdModifiedDate = leaf.EctdModifiedDate;
            newLeaf.LeafStatus = leaf.LeafNodeStatus == LeafStatus.Locked ? LeafEctdStatus.Locked : LeafEctdStatus.Unlocked;
            if (leaf.FileObject != null)
            {
                newLeaf.ReferenceSource = new ReferenceSource(leaf.FileObject.Dms, leaf.FileObject.ReferencePath);
            }
            return newLeaf;
        }

        /// <summary>
        /// The backbone spelling of the operation: new, append, replace or delete; anything else is
        /// no operation (empty).
        /// </summary>
        protected static string ToEctdOperation(Operation operation)
        {
            switch (operation.ToString().ToLowerInvariant())
            {
                case "new":
                case "add":
                case "added":
                case "create":
                    return "new";
                case "append":
                    return "append";
                case "replace":
                    return "replace";
                case "delete":
                case "deleted":
                    return "delete";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A node extension or special folder becomes an extension folder under the path of its
        /// parent folders (ParentFolders lists the folder itself first, then its parents).
        /// </summary>
        protected virtual void ProcessNodeExtension(Submission submission, EctdFolderObject folder, Modules module)
        {
            var title = !string.IsNullOrEmpty(folder.Title) ? folder.Title
                : !string.IsNullOrEmpty(folder.Name) ? folder.Name
                : (folder.FullTitle ?? string.Empty).Split('/').Last();
            var parents = (folder.ParentFolders ?? new List<EctdFolderObject>()).Skip(1).Reverse()
                .Select(f => !string.IsNullOrEmpty(f.TemplateNodeName) ? f.TemplateNodeName : f.Name)
                .Where(n => !string.IsNullOrEmpty(n));
            var extensionFolder = new ExtensionFolder(submission)
            {
                Title = title,
                NodeExtensionTitle = title,
                TreeParentFullPath = string.Join("/", parents),
                Module = module.ToString(),
                SortOrder = folder.SortOrder.ToString(CultureInfo.InvariantCulture)
            };
            if (!submission.AllNodeContent.ContainsKey(extensionFolder.TreeParentFullPath))
            {
                AddTreeTitle(submission, extensionFolder.TreeParentFullPath);
            }
            AddNodeContent(submission.AllNodeContent, extensionFolder);
        }

        /// <summary>
        /// Adds the content under its parent path; NodeContentDictionary.Add merges into an
        /// existing list.
        /// </summary>
        protected virtual void AddNodeContent(NodeContentDictionary allNodeContent, IContent content)
        {
            allNodeContent.Add(content.TreeParentFullPath ?? string.Empty, new List<IContent> { content });
        }

        /// <summary>
        /// Registers every path of AllNodeContent (and its ancestors) in the title lists.
        /// </summary>
        protected virtual void GetTitleAndIdList(Submission submission)
        {
            try
            {
                foreach (var path in submission.AllNodeContent.Keys.ToList())
                {
                    AddTreeTitle(submission, path);
                }
            }
            catch (Exception ex)
            {
                _log.Error("There is an error while building the tree titles of submission " + submission.SequenceNumber, ex);
            }
        }

        /// <summary>
        /// Each ancestor prefix of the path is registered once: for "a/b/c" that is "a", "a/b" and
        /// "a/b/c". The title is the template node's title for the segment, else the segment.
        /// </summary>
        protected virtual void AddTreeTitle(Submission nerdSub, string leafParentTreePath)
        {
            if (string.IsNullOrEmpty(leafParentTreePath)) return;
            if (nerdSub.TreeNodeTitleList == null) nerdSub.TreeNodeTitleList = new List<string>();
            if (nerdSub.TreeNodeTitleIdList == null) nerdSub.TreeNodeTitleIdList = new Dictionary<string, List<DescriptionTitle>>();

            var segments = leafParentTreePath.Split('/');
            for (int i = 1; i <= segments.Length; i++)
            {
                var path = string.Join("/", segments.Take(i));
                if (nerdSub.TreeNodeTitleList.Contains(path)) continue;
                nerdSub.TreeNodeTitleList.Add(path);

                var segment = segments[i - 1].Replace("&47;", "/").Replace("&92;", "\\");
                var templateNode = TemplateNodeIdMapping?.GetTemplateNodeFromId(segment, _languageCode);
                if (!nerdSub.TreeNodeTitleIdList.ContainsKey(path))
                {
                    nerdSub.TreeNodeTitleIdList.Add(path, new List<DescriptionTitle>());
                }
                nerdSub.TreeNodeTitleIdList[path].Add(new DescriptionTitle
                {
                    Code = _languageCode,
                    Description = templateNode != null ? templateNode.Title : segment,
                    Value = segment
                });
            }
        }

        /// <summary>
        /// Direct child node groups of the given template category under the given parent template
        /// node id (null and empty ids are the same).
        /// </summary>
        protected virtual List<EctdNodeGroup> GetChildNodeGroups(EctdNodeGroup nodeGroup, string templateCategory, string parentTemplateId)
        {
            if (nodeGroup?.NodeGroups == null) return new List<EctdNodeGroup>();
            return nodeGroup.NodeGroups.Where(e => string.Equals(e.TemplateCategory, templateCategory, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(e.ParentTemplateNodeId ?? string.Empty, parentTemplateId ?? string.Empty)).ToList();
        }

        /// <summary>
        /// Values of the metadata named metadataName (by attribute name or name) in the node groups,
        /// in order; empty values are skipped.
        /// </summary>
        protected virtual IEnumerable<string> GetMetadataValues(IEnumerable<EctdNodeGroup> metadata, string metadataName)
        {
            return metadata.Where(e => e.Properties != null)
                .SelectMany(e => e.Properties)
                .Where(p => string.Equals(p.AttributeName, metadataName) || string.Equals(p.Name, metadataName))
                .Select(p => p.Value)
                .Where(v => !string.IsNullOrEmpty(v))
                .ToList();
        }
    }
}
