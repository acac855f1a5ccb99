/*
 * Base for building pad tree views of a submission. Subclasses supply the sorted node list and
 * fill a root PadTreeNode. This class converts leaf objects into PadTreeNode models and builds
 * composite hash keys. Collaborators come from injected factories, and FrameworkCommon is created
 * on first read and then reused. Convert2LeafNodeModel takes submission details from the parent
 * folder's owning submission when that chain exists and from the leaf's own submission otherwise.
 * It takes document-management details from the rendition, which comes from the reference leaf for
 * regional leaves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using log4net;
using Newtonsoft.Json;
using System.Reflection;

using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

using VELTATIA.TRS.API.eCTD.Plugin.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Pads
{
    public abstract class PadBase : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private EctdFrameworkCommon _frameworkCommon;

        /// <summary>
        /// Shared with subclasses; nothing in this class fills it.
        /// </summary>
        protected SortedList _sortedNodeList = new SortedList();

        protected abstract System.Collections.SortedList GetSortNodeList(ISubmission sub);

        protected abstract void BuildPadTreeView(PadTreeNode rootNode, ISubmission sub);

        [Dependency]
        public Func<IUser> GetTrsUser { get; set; }

        [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        [Dependency]
        public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        protected EctdFrameworkCommon FrameworkCommon
        {
            get
            {
                // Returns null while the factory is not injected, and tries again on later reads
                // until it is.
                if (_frameworkCommon == null && GetFrameworkCommon != null)
                {
                    _frameworkCommon = GetFrameworkCommon.Invoke();
                }
                return _frameworkCommon;
            }
        }

        protected virtual PadTreeNode Convert2LeafNodeModel(ILeafObject leafObject, bool isLeaf = false)
        {
            PadTreeNode padNode = new PadTreeNode(isLeaf);
            padNode.Name = leafObject.Name;
            padNode.FolderNodeKey = leafObject.FolderNodeKey;
            padNode.Id = leafObject.ID;
            padNode.Title = leafObject.Description;
            // Each link in this chain may be null; if any one is null, the values come from the
            // leaf's own submission instead.
            if (leafObject.ParentFolder?.NodeGroup?.OwnerSubmission != null)
            {
                padNode.SubmissionKey = leafObject.ParentFolder.NodeGroup.OwnerSubmission.ID;
                // Zero-padded to four digits, for example 7 becomes "0007".
                padNode.Sequence = leafObject.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber.ToString("0000");
                padNode.SequenceNumber = leafObject.ParentFolder.NodeGroup.OwnerSubmission.SequenceNumber;
            }
            else
            {
                padNode.SubmissionKey = leafObject.Submission?.ID ?? 0;
                // With no submission, Sequence is null while SubmissionKey and SequenceNumber fall
                // back to 0.
                padNode.Sequence = leafObject.Submission?.SequenceNumber.ToString("0000");
                padNode.SequenceNumber = leafObject.Submission?.SequenceNumber ?? 0;
            }
            padNode.SortOrder = leafObject.SortOrder;
            padNode.DmsRenditionKey = leafObject.DmsRenditionKey;
            padNode.CheckSum = leafObject.Checksum;
            padNode.Module = leafObject.Module.ToString();
            padNode.LeafID = leafObject.LeafID;
            padNode.Operation = leafObject.Operation.ToString();
            padNode.ModifiedFile = leafObject.ModifiedFile;
            padNode.ModifiedFileID = leafObject.ModifiedFileID;
            padNode.XlinkHref = leafObject.xlinkHref;
            padNode.LifecycleOrigin = leafObject.LifeCycleOrigin;
            padNode.ReferenceLeafNodeKey = leafObject.ReferenceLeafNodeKey;
            padNode.NodeGroupKey = leafObject.NodeGroupKey;
            padNode.LeafType = leafObject.LeafType.ToString();
            padNode.Filetag = leafObject.FileTag;
            padNode.SiteId = leafObject.SiteId;
            padNode.FileLocator = leafObject.FileLocator.ToString();
            padNode.LeafNodeStatus = leafObject.LeafNodeStatus.ToString();
            // The ApplicationExplorer factory is invoked separately for each image.
            padNode.FileTypeImage = ApplicationExplorer().GetFileTypeImage(leafObject);
            padNode.LinkFileImage = ApplicationExplorer().GetLinkFileImage(leafObject);
            padNode.CompiledPdfVersion = leafObject.CompiledPdfVersion;
            padNode.IsCompiled = leafObject.IsCompiled;
            if (!string.IsNullOrEmpty(padNode.CommentsImage))
            {
                padNode.HasComments = true;
            }
            ILeafObject reference = leafObject;
            // A regional leaf takes its rendition from its reference leaf; if that reference is
            // null, the rendition is null and the else branch runs.
            if (reference.LeafType == VELTATIA.TRS.Common.Data.Interface.Enums.LeafType.RegionalLeaf)
            {
                reference = reference.ReferenceLeaf;
            }
            IDmsRendition dmsRendition = reference?.DmsRendition;
            if (dmsRendition != null)
            {
                padNode.FullName = dmsRendition.FullName;
                padNode.Dms = dmsRendition.Dms;
                padNode.Volume = dmsRendition.Volume;
                padNode.ContentType = dmsRendition.ContentType;
                padNode.VersionLabel = dmsRendition.VersionLabel;
                padNode.InitialId = dmsRendition.InitialID;
                padNode.VersionId = dmsRendition.VersionID;
                // Version flags come from the original leaf, not from the reference leaf that
                // supplied the rendition.
                padNode.BindVersion = leafObject.BindVersion;
                padNode.LatestVersion = leafObject.LatestVersion;
                padNode.ReferencePath = dmsRendition.ReferencePath;
            }
            else
            {
                // Without a rendition, the content type is the href's extension without its dot,
                // so "docs/a.pdf" gives "pdf". An href with no extension gives an empty string,
                // and a null href gives null.
                padNode.ContentType = System.IO.Path.GetExtension(leafObject.xlinkHref)?.TrimStart('.');
            }
            return padNode;
        }

        /// <summary>
        /// Joins the keys with "|" and skips null or empty keys after the first. The first key is
        /// always kept: ("A", "", "C") gives "A|C", ("", "B") gives "|B", and a lone null gives
        /// null.
        /// </summary>
        protected virtual string GetHashKey(params string[] hashKeyList)
        {
            string hashKey = string.Empty;

            if (hashKeyList == null || hashKeyList.Length == 0)
            {
                return hashKey;
            }
            hashKey = hashKeyList[0];
            for (int i = 1; i < hashKeyList.Length; i++)
            {
                if (!string.IsNullOrEmpty(hashKeyList[i]))
                {
                    hashKey += "|" + hashKeyList[i];
                }
            }
            return hashKey;
        }

        public override void Dispose()
        {
            // The factory reference is dropped before the base class disposes.
            GetGrantedEctdApplication = null;
            base.Dispose();
        }
    }
}
