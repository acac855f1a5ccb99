/*
 * Turns repository leaves into EctdLeafObject transfer objects and reads region-specific values,
 * such as sequence descriptions and the US application number, from the metadata node groups of a
 * submission. CovertToLeafObjectMode builds on ConvertToLeafObejectFirstLevel, which normalises
 * tree paths with ReplaceTreeFullPath, derives EAEU section numbers and stamps audit dates taken
 * from GetLeafsHistoryByApp. That history is cached per application in CacheManager, so every leaf
 * of one application shares a single history load. Description lookups dispatch on the
 * submission's region code and then go through GetChildNodeGroups and GetMetadataValue. Several
 * helpers catch exceptions and return an empty, false or null result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Unity;
using LeafObject = VELTATIA.TRS.Common.Core.Logic.LeafObject;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    public partial class ApplicationIntegrationBusiness : IDisposable
    {

        #region Util Method

        /// <summary>
        /// Copies the plain leaf fields, DMS rendition and reference leaf into a new transfer
        /// object without ELNEREN expansion, then adds EAEU section data and UTC audit dates. The
        /// optional path arguments are normalised before they are stored.
        /// </summary>
        private EctdLeafObject ConvertToLeafObejectFirstLevel(IEctdApplication application, ILeafObject leaf, string fullPath = null,
            string extFolder = null, string specialFolders = null, Dictionary<string, string> sortOrders = null)
        {
            var leafObject = new EctdLeafObject();
            leafObject.ID = leaf.ID;
            leafObject.Destination = leaf.Submission.Destination;
            leafObject.LeafID = leaf.LeafID;
            leafObject.IsElneren = leaf.IsElneren;
            // ModifiedFile is worked out from both the leaf and its application.
            leafObject.ModifiedFile = GetModifiedFile(leaf, application);
            leafObject.LeafNodeStatus = leaf.LeafNodeStatus;
            leafObject.Module = leaf.Module;
            leafObject.ApplicationVersion = leaf.ApplicationVersion;
            leafObject.Operation = leaf.Operation;
            leafObject.HRef = leaf.HRef;
            leafObject.LeafType = leaf.LeafType;
            leafObject.Title = leaf.Title;
            leafObject.SortOrder = leaf.SortOrder;
            leafObject.SubmissionName = leaf.Submission.Name;
            // ReplaceTreeFullPath keeps null as null, so a call without fullPath, extFolder or
            // specialFolders leaves the matching properties null.
            leafObject.TreeParentFullPath = ReplaceTreeFullPath(fullPath);
            leafObject.NodesExtensions = ReplaceTreeFullPath(extFolder);
            leafObject.SpecialFolders = ReplaceTreeFullPath(specialFolders);
            if (sortOrders!=null && sortOrders.Count>0)
            {
                // Each dictionary entry becomes one FolderSortOrder, with the key as the folder
                // name and the value as its sort order. A null or empty dictionary leaves
                // FolderSortOders unset rather than empty.
                leafObject.FolderSortOders = sortOrders.Select(s =>
                    new FolderSortOrder() { Name = s.Key, SortOrder = s.Value }).ToList();
            }
            // The parent folder model is built only when no tree path was passed in, so callers
            // that supply fullPath get no ParentFolders.
            if (string.IsNullOrWhiteSpace(fullPath))
                leafObject.ParentFolders = BuildParentToFolderObjectModel(leaf.ParentFolder);
            leafObject.Checksum = leaf.Checksum;

            // Without a DMS rendition, FileObject stays null.
            if (leaf.DmsRendition != null)
            {
                leafObject.FileObject = new EctdDmsDocument();
                leafObject.FileObject.ContentType = leaf.DmsRendition.ContentType;
                leafObject.FileObject.Dms = leaf.DmsRendition.Dms;
                leafObject.FileObject.ReferencePath = leaf.DmsRendition.ReferencePath;
                leafObject.FileObject.InitialID = leaf.DmsRendition.InitialID;
                leafObject.FileObject.VersionLabel = leaf.DmsRendition.VersionLabel;
            }

            // A reference leaf is copied only when it has its own rendition, and only its file, ID
            // and names are copied. Destination comes from the referencing leaf's submission,
            // while the submission and application names come from the referenced leaf's.
            if (leaf.ReferenceLeaf != null && leaf.ReferenceLeaf.DmsRendition != null)
            {
                leafObject.ReferenceLeaf = new EctdLeafObject();
                leafObject.ReferenceLeaf.FileObject = new EctdDmsDocument();
                leafObject.ReferenceLeaf.FileObject.Dms = leaf.ReferenceLeaf.DmsRendition.Dms;
                leafObject.ReferenceLeaf.FileObject.ReferencePath = leaf.ReferenceLeaf.DmsRendition.ReferencePath;
                leafObject.ReferenceLeaf.FileObject.InitialID = leaf.ReferenceLeaf.DmsRendition.InitialID;
                leafObject.ReferenceLeaf.FileObject.VersionLabel = leaf.ReferenceLeaf.DmsRendition.VersionLabel;
                leafObject.ReferenceLeaf.Destination = leaf.Submission.Destination;
                leafObject.ReferenceLeaf.ID = leaf.ReferenceLeaf.ID;
                leafObject.ReferenceLeaf.SubmissionName = leaf.ReferenceLeaf.Submission.Name;
                leafObject.ReferenceLeaf.ApplicationName = leaf.ReferenceLeaf.Submission.Application.Name;
            }

            string sectionNumber = string.Empty;
            // The region check is an exact, case-sensitive comparison, and only EAEU leaves get
            // section numbers and the extra EAEU properties.
            if (leaf.Submission.Region == "EAEU")
            {
                // The parent folder model is built again here, independent of the fullPath check
                // above, so the section number is derived even when a tree path was passed in.
                sectionNumber = BuildTreeParentFullPathByParentFolders(leafObject, BuildParentToFolderObjectModel(leaf.ParentFolder));
                if (leaf.ParentFolder != null && leaf.ParentFolder.FolderType == FolderType.ExtensionSchemaFolder)
                {
                    var dictionary = string.Empty;
                    // Under an extension-schema folder, the NodesExtensions value set from
                    // extFolder earlier is discarded and rebuilt with section-number prefixes
                    // below.
                    leafObject.NodesExtensions = string.Empty;
                    if (!string.IsNullOrEmpty(extFolder))
                    {
                        // Extension folders arrive as "//"-separated paths. Only the last "/"
                        // segment of each is used, and its dots are escaped as "&#46;" so they
                        // cannot be read as section-number separators.
                        var arrFoder = extFolder.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                        // Worked example: sectionNumber "2.3" and extFolder "a/x.1//b/y" give the
                        // items "a/x.1" and "b/y". The first adds "//2.3.x&#46;1" to
                        // NodesExtensions, and the second adds "//2.3.x&#46;1.y". sectionNumber
                        // then becomes "2.3.x&#46;1.y".
                        foreach (var item in arrFoder)
                        {
                            var arrItem = item.Split('/');
                            var lastItem = arrItem.LastOrDefault().Replace(".", "&#46;");
                            // dictionary accumulates across items, so each NodesExtensions entry
                            // carries every earlier segment as well as its own.
                            dictionary = dictionary + "." + lastItem ;
                            leafObject.NodesExtensions += "//" +  sectionNumber + dictionary;
                        }
                        sectionNumber += dictionary;
                    }
                }
                // For EAEU leaves the section number replaces the normalised tree path set from
                // fullPath, even when fullPath was given.
                leafObject.TreeParentFullPath = sectionNumber;
                // SectionNumber is left unset for a leaf with no parent folder, although
                // TreeParentFullPath is still overwritten.
                if(leaf.ParentFolder!=null)
                {
                    leafObject.SectionNumber = sectionNumber;
                }
                // GetEAEULeafProperties receives the leaf object after its section number and tree
                // path are final.
                GetEAEULeafProperties(leafObject, leaf);

            }
            // The history is looked up by the new object's ID, which was copied from the leaf.
            var history = GetLeafsHistoryByApp(application.ID, leafObject.ID);
            // Both dates are converted to UTC. A leaf with no history gets DateTime.MinValue for
            // both.
            leafObject.CreatedDate = history != null ? history.CreateDate.ToUniversalTime() : DateTime.MinValue;
            leafObject.EctdModifiedDate = history != null ? history.ModifyDate.ToUniversalTime() : DateTime.MinValue;
            return leafObject;
        }

        /// <summary>
        /// Returns the audit history entry of one leaf, using a per-application dictionary of leaf
        /// histories keyed by leaf ID. Any exception is logged and null is returned.
        /// </summary>
        public IHistory GetLeafsHistoryByApp(long AppId, long leafId)
        {
            // One cache entry holds the whole application's history. For example, application 42
            // uses the key "42_historyLeaf" for all its leaves.
            var cacheKey = AppId + "_historyLeaf";
            try
            {
                var historyList = CacheManager.GetData(cacheKey) as Dictionary<long, IHistory>;
                if (historyList == null)
                {
                    historyList = GetServiceHelper().AuditTrailService.GetHistoryLeafListByAppId(AppId);
                    CacheManager.AddOrUpdate(cacheKey, historyList);
                }
                // A cached dictionary that lacks the leaf is treated as stale: the full history is
                // loaded from the audit trail service again and the cache entry is replaced before
                // the leaf is looked up a second time.
                if (historyList.ContainsKey(leafId))
                    return historyList[leafId];
                else
                {
                    historyList = GetServiceHelper().AuditTrailService.GetHistoryLeafListByAppId(AppId);
                    CacheManager.AddOrUpdate(cacheKey, historyList);
                    if (historyList != null)
                    {
                        return historyList[leafId];
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("GetLeafsHistoryByApp throw error: ", ex);
            }
            return null;
        }
        /// <summary>
        /// Normalises a tree path with a fixed chain of ordinal, case-sensitive substring
        /// replacements applied in order. Each one sees the output of the previous replacement.
        /// </summary>
        private string ReplaceTreeFullPath(string treeFullPath)
        {
            // Order matters. For example, "m1-gc/gc-m1-0-cover-specific/x" first becomes
            // "gc-m1-gc/gc-m1-0-cover-specific/x", and then the removal of
            // "/gc-m1-0-cover-specific" gives "gc-m1-gc/x". Entries ending in "/" collapse a
            // middle segment, for instance "a/Form/b" becomes "a/b", while entries without a
            // trailing "/" remove the text outright.
            return treeFullPath?.Replace("/us-form", "")
                .Replace("/Form/", "/")
                .Replace("/[NULL]/", "/")
                .Replace("/1.15.2.1 Material [[NULL]]/", "/")
                .Replace("/Galenic Form: [NULL]", "")
                .Replace("m1-gc/", "gc-m1-gc/")
                .Replace("/gc-m1-0-cover-specific", "")
                .Replace("/gc-m1-3-4-mockup/", "/")
                .Replace("/gc-m1-3-1-spc/", "/")
                .Replace("/gc-m1-3-2-label/", "/")
                .Replace("/gc-m1-3-3-1-pil/", "/")
                .Replace("/gc-m1-3-3-2-pil/", "/")
                .Replace("/gc-m1-additional-data-specific", "")
                .Replace("m1-jo/","jo-m1-jo/")
                .Replace("/SPC Document/", "/")
                .Replace("/LABEL Document/", "/")
                .Replace("/PIL Document/", "/")

                .Replace("/Countries/", "/")
                .Replace("/PI Document/", "/")

                .Replace("/wa-m1-0-1-cover-letter-specific/", "/")
                .Replace("/wa-m1-0-4-authority-correspondence-specific/", "/")
                .Replace("/wa-m1-0-5-response-specific/", "/")
                .Replace("/wa-m1-2-1-app-form-specific/", "/")
                .Replace("/wa-m1-2-2-fee-form-specific/", "/")
                .Replace("/wa-m1-3-1-smpc-specific/", "/")
                .Replace("/wa-m1-3-2-pil-specific/", "/")
                .Replace("/wa-m1-3-3-labels-specific/", "/")
                .Replace("/wa-m1-a-1-country-specific-data-specific/", "/");
        }

        /// <summary>
        /// Builds the leaf transfer object, and for ELNEREN leaves also adds the study ID, title,
        /// categories and document contents.
        /// </summary>
        private EctdLeafObject CovertToLeafObjectMode(IEctdApplication application, ILeafObject leaf, string fullPath = null,
            string extFolder = null, string specialFolders = null, Dictionary<string, string> sortOrders = null)
        {
            // The first-level object is always built. The ELNEREN steps below only add to it or
            // overwrite some of its fields.
            EctdLeafObject leafObject = ConvertToLeafObejectFirstLevel(application, leaf, fullPath, extFolder, specialFolders, sortOrders);

            if (leaf.IsElneren)
            {
                // The ELNEREN logic is chosen by the submission's ELNEREN version. If the version is
                // empty, the first DTD that is not out of date is used.
                IElneren elnerenLeaf = CreateElnerenLeaf(leaf.Submission);
                // When no ELNEREN logic can be resolved for the version, the leaf is returned with
                // first-level data only and no ELNEREN fields.
                if (elnerenLeaf == null)
                    return leafObject;
                // The returned object replaces the generic logic instance with one filled for this
                // particular leaf, and all later reads use it.
                elnerenLeaf = elnerenLeaf.GetElneren(leaf);
                leafObject.ElnerenVersion = leaf.Submission.ElnerenVersion;

                leafObject.StudyId = elnerenLeaf.StudyID;
                leafObject.StudyTitle = elnerenLeaf.Title;
                // For ELNEREN leaves, the title is taken from the study leaf and replaces the title
                // copied from the leaf itself.
                leafObject.Title = elnerenLeaf.StudyLeaf.Title;
                // This sets the same destination that the first-level conversion already set.
                leafObject.Destination = leaf.Submission.Destination;
                // Categories are copied in the order the ELNEREN leaf enumerates them, with one
                // entry per category.
                leafObject.ElnerenCategories = new List<EctdElnerenCategory>();
                foreach (IElnerenCategory elnerenCategory in elnerenLeaf.ElnerenCategories)
                {
                    var category = new EctdElnerenCategory
                    {
                        Name = elnerenCategory.Name,
                        InfoType = elnerenCategory.InfoType,
                        Value = elnerenCategory.Value
                    };
                    leafObject.ElnerenCategories.Add(category);
                }
                leafObject.ElnerenDocContents = new List<EctdElnerenDocContents>();
                // Each leaf node under the root folder of the ELNEREN node group becomes one
                // doc-contents entry.
                foreach (LeafObject elnerenDocContent in elnerenLeaf.NodeGroup.RootFolder.GetLeafNodes())
                {
                    var elnerenDc = new EctdElnerenDocContents
                    {
                        FileTag = elnerenDocContent.FileTag,
                        InfoType = elnerenDocContent.InfoType,
                        LeafId = elnerenDocContent.LeafID,
                        SiteId = elnerenDocContent.SiteId
                    };
                    if (elnerenDocContent.ReferenceLeaf != null)
                    {
                        // Referenced leaves are converted only at the first level, without ELNEREN
                        // expansion. specialFolders and sortOrders are not passed on.
                        elnerenDc.ReferenceLeaf = ConvertToLeafObejectFirstLevel(application, elnerenDocContent.ReferenceLeaf, fullPath, extFolder);
                    }
                    leafObject.ElnerenDocContents.Add(elnerenDc);
                }
            }

            return leafObject;
        }

        /// <summary>
        /// Resolves the ELNEREN logic object from the MEF package registered for the submission's
        /// ELNEREN version. It returns null when no package or DTD is found.
        /// </summary>
        private IElneren CreateElnerenLeaf(ISubmission selectedSubmission)
        {
            string elnerenVersion = selectedSubmission.ElnerenVersion;
            if (string.IsNullOrEmpty(elnerenVersion))
            {
                // If every DTD is out of date, or none is registered, the version stays null.
                elnerenVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
            }
            var package = (VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)TrsApplication.Value.FindElnerenMefPackage(elnerenVersion);
            // The null-conditional chain lets a missing package or DTD give null instead of
            // throwing. CovertToLeafObjectMode relies on that null result.
            return package?.EctdElnerenDtd?.ElnerenLogic();
        }

        /// <summary>
        /// Returns the value of the first property whose attribute name or display name exactly
        /// matches the key, using an ordinal, case-sensitive comparison. A null node or a missing
        /// property gives defaultValue.
        /// </summary>
        private string GetMetadataValue(INodeGroup node, string metadataKey, string defaultValue = "")
        {
            if (node == null) return defaultValue;
            var metaData = node.Properties.Cast<IMetaData>().FirstOrDefault(e => string.Equals(e.AttributeName, metadataKey) || string.Equals(e.Name, metadataKey));

            return metaData != null ? metaData.Value : defaultValue;
        }

        /// <summary>
        /// Finds the US application number: on the first qualifying submission, it reads the
        /// application node flagged as containing files. It returns an empty string when no
        /// submission, metadata node or flagged node is found.
        /// </summary>
        private string GetApplicationNumber(IEctdApplication ectdApplication)
        {
            // A submission qualifies when it reports itself as primary or does not report itself
            // as non-primary, and the first qualifying submission in collection order is used.
            var primarySubmission = ectdApplication.Submissions.Cast<ISubmission>().FirstOrDefault(e => e.IsPrimarySubmission() || !e.IsNonPrimarySubmission());
            var applicationNumber = string.Empty;
            if (primarySubmission != null)
            {
                // Only US-typed metadata node groups are searched, and only the first one found is
                // used.
                var metaDataNodeGroup = GetChildNodeGroups(primarySubmission.RegionalNodeGroup, METADATA, string.Empty, "US").FirstOrDefault();
                if (metaDataNodeGroup != null)
                {
                    var lifeCycleManagementApplications = metaDataNodeGroup.FindChildrenByTemplateNodeID(US_ADMIN_APPLICATION);
                    foreach (INodeGroup node in lifeCycleManagementApplications)
                    {
                        // A node without this metadata, or with a value that is not a boolean, is
                        // treated as not flagged. If several nodes are flagged, the last one
                        // wins.
                        if (bool.TryParse(GetMetadataValue(node, APPLICATION_CONTAINING_FILES, ""), out bool containsFiles) && containsFiles)
                        {
                            applicationNumber = GetMetadataValue(node, APPLICATION_NUMBER, "");
                        }
                    }
                }

            }
            return applicationNumber;
        }


        /// <summary>
        /// Reports whether a folder has leaves or, failing that, any node-extension folder found
        /// through FindFolders with false. A null folder, or an exception (which is logged), gives
        /// false.
        /// </summary>
        private bool HasChildNodes(IFolderObject folder)
        {
            var result = false;
            if (folder != null)
            {
                try
                {
                    result = (folder.Leaves != null && folder.Leaves.Count > 0);
                    if (!result)
                    {
                        result = folder.FindFolders(NodeExtensionTemplateNodeId, false).Any();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to check HasChildNodes", ex);
                }
            }
            return result;
        }
        /// <summary>
        /// Direct children whose template name matches, compared case-insensitively. A null parent
        /// gives an empty list, never null.
        /// </summary>
        private IList<INodeGroup> GetChildNodeGroups(INodeGroup parentNodeGroup, string templateName)
        {
            var nodeGroups = new List<INodeGroup>();
            if (parentNodeGroup != null)
            {
                var childNodeGroups = parentNodeGroup.Children.Where(e => string.Equals(e.Template.Name, templateName, StringComparison.InvariantCultureIgnoreCase));
                nodeGroups.AddRange(childNodeGroups);
            }
            return nodeGroups;
        }

        /// <summary>
        /// Node groups under parentTemplateNodeId whose template category and type both match
        /// case-insensitively. The callers in this file pass METADATA with an empty parent ID and a
        /// region code as the type.
        /// </summary>
        private IList<INodeGroup> GetChildNodeGroups(INodeGroup parentNodeGroup, string templateCategory, string parentTemplateNodeId, string templateType)
        {
            var nodeGroups = new List<INodeGroup>();
            if (parentNodeGroup != null)
            {
                var childNodeGroups = parentNodeGroup.GetNodeGroups(parentTemplateNodeId)
                        .Where(e => string.Equals(e.Template.Category, templateCategory, StringComparison.InvariantCultureIgnoreCase)
                            && string.Equals(e.Template.Type, templateType, StringComparison.InvariantCultureIgnoreCase));
                nodeGroups.AddRange(childNodeGroups);
            }
            return nodeGroups;
        }

        /// <summary>
        /// Same lookup as the overload above but filtered on category only, so node groups of every
        /// template type are returned.
        /// </summary>
        protected IList<INodeGroup> GetChildNodeGroups(INodeGroup parentNodeGroup, string templateCategory, string parentTemplateNodeId)
        {
            var nodeGroups = new List<INodeGroup>();
            if (parentNodeGroup != null)
            {
                var childNodeGroups = parentNodeGroup.GetNodeGroups(parentTemplateNodeId)
                        .Where(e => string.Equals(e.Template.Category, templateCategory, StringComparison.InvariantCultureIgnoreCase));
                nodeGroups.AddRange(childNodeGroups);
            }
            return nodeGroups;
        }


        /// <summary>
        /// Wraps each lock record of the submission in a LockSection as its DataModel, keeping the
        /// service's order. A null result or an exception (logged) gives an empty list.
        /// </summary>
        private List<LockSection> GetLockSectionList(long subId)
        {
            var lockSectionList = new List<LockSection>();
            try
            {
                var folderLockList = LockSectionService.GetLockSection(subId);
                if (folderLockList != null)
                {
                    foreach (var folderLock in folderLockList)
                    {
                        var lockSection = new LockSection();
                        lockSection.DataModel = folderLock;
                        lockSectionList.Add(lockSection);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("GetLockSectionList throws exception", ex);
            }
            return lockSectionList;
        }

        /// <summary>
        /// Sets the status of the listed leaves in memory on the matching submission of the
        /// application. The new status is stored only on the in-memory leaf objects.
        /// </summary>
        public void UpdateLeavesStatus(IEctdApplication ectdApp, ISubmission ectdSubmisison, List<UpdateLeafStatus> updateLeaves)
        {
            try
            {
                if (ectdApp != null)
                {
                    // The submission is matched by ID against the application's own collection, so
                    // the argument only supplies the ID.
                    var selectedSubmission = ectdApp.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == ectdSubmisison.ID);
                    if (selectedSubmission != null)
                    {
                        foreach (var updateLeaf in updateLeaves)
                        {
                            ILeafObject leaf = null;
                            // Regional leaves are searched before ICH leaves, so an ID present in
                            // both updates only the regional leaf. IDs found in neither are
                            // skipped.
                            leaf = selectedSubmission.RegionalNodeGroup.Leaves.Cast<ILeafObject>().FirstOrDefault(l => l.ID == updateLeaf.LeafID);
                            if (leaf == null)
                                leaf = selectedSubmission.IchNodeGroup.Leaves.Cast<ILeafObject>().FirstOrDefault(l => l.ID == updateLeaf.LeafID);
                            if (leaf != null)
                            {
                                leaf.LeafNodeStatus = updateLeaf.UpdateStatus;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Updates made before an exception stay applied. The remaining entries are not
                // processed.
                _log.Error("UpdateLeavesStatus throws exception", ex);
            }
        }



        /// <summary>
        /// Picks the sequence description reader by region code. An unlisted region, a null
        /// submission or any exception gives an empty string, and exceptions are discarded without
        /// logging.
        /// </summary>
        private string GetSequenceDescription(ISubmission ectdSubmission)
        {
            string sequenceDescription = "";
            if (ectdSubmission == null)
                return sequenceDescription;
            try
            {
                switch (ectdSubmission.Region)
                {
                    case "TH":
                        sequenceDescription = GetTHSequenceDescription(ectdSubmission);
                        break;
                    case "EU":
                        // EU and BA share the reader that looks in the EU country envelope node.
                        sequenceDescription = GetSequenceDescription(ectdSubmission, "EU");
                        break;
                    case "CH":
                        sequenceDescription = GetCHSequenceDescription(ectdSubmission);
                        break;
                    case "GC":
                        sequenceDescription = GetGCSequenceDescription(ectdSubmission);
                        break;
                    case "ZA":
                        sequenceDescription = GetZASequenceDescription(ectdSubmission);
                        break;
                    case "JO":
                        sequenceDescription = GetJOSequenceDescription(ectdSubmission);
                        break;
                    case "CN":
                        sequenceDescription = GetCNSequenceDescription(ectdSubmission);
                        break;
                    case "US":
                        sequenceDescription = GetUSSequenceDescription(ectdSubmission);
                        break;
                    case "CA":
                        sequenceDescription = GetCASequenceDescription(ectdSubmission);
                        break;
                    case "TW":
                        sequenceDescription = GetTWSequenceDescription(ectdSubmission);
                        break;
                    case "AU":
                        sequenceDescription = GetAUSequenceDescription(ectdSubmission);
                        break;
                    case "WHOPQT":
                        sequenceDescription = GetWHOQPTSequenceDescription(ectdSubmission);
                        break;
                    case "UA":
                        sequenceDescription = GetUASequenceDescription(ectdSubmission);
                        break;
                    case "WA":
                        sequenceDescription = GetWASequenceDescription(ectdSubmission);
                        break;
                    case "SG":
                        sequenceDescription = GetSGSequenceDescription(ectdSubmission);
                        break;
                    case "TN":
                        sequenceDescription = GetTNSequenceDescription(ectdSubmission);
                        break;
                    case "BA":
                        sequenceDescription = GetSequenceDescription(ectdSubmission, "BA");
                        break;
                }
            }
            catch (Exception)
            { }
            return sequenceDescription;
        }

        /// <summary>
        /// Returns the first non-empty submission type found among the nodes, checked in list
        /// order, or an empty string when none has one.
        /// </summary>
        private string GetSubmissionTypes(IList<INodeGroup> nodes)
        {
            string submissionType = "";
            foreach (var item in nodes)
            {
                var result = GetMetadataValue(item, SUBMISSION_TYPE, "");
                if (!string.IsNullOrEmpty(result))
                {
                    submissionType = result;
                    break;
                }
            }
            return submissionType;
        }

        /// <summary>
        /// Turns a metadata code into its descriptive text from the region's metadata file. When no
        /// entry matches, or the first match has an empty description, it falls back to the code
        /// itself.
        /// </summary>
        private string GetMetadataDescription(string region, string regionVersion, string metadataname, string metadataCode
            , string metadataVersion = "", bool latestVersion = true)
        {
            string description = metadataCode;
            VELTATIA.TRS.Common.Package.Interface.IClientMefPackage mefPackage = TrsApplication.Value.FindRegionMefPackage(region, regionVersion);
            IRegionDTDInfo regionDTDInfo = TrsApplication.Value.RegionDtdInfos.Where(r => r.RegionDTDVersion == regionVersion && string.Compare(r.RegionName, region, StringComparison.InvariantCultureIgnoreCase) == 0)
                    .FirstOrDefault();
            // IMetaData is resolved from the Unity container registered under the DTD info's full
            // name for this region and version. The region name is compared case-insensitively and
            // the version exactly.
            IMetaData data = PluginContainer.Resolve<IUnityContainer>(regionDTDInfo.FullName).Resolve<IMetaData>();
            string metadataPath = data.GetMetaDataFile(region, regionVersion);
            var resualt = data.GetDescriptiveMetaData(metadataname, metadataPath, latestVersion);
            // Entries are matched by exact name, and by exact version only when a version is
            // given. Only the first match is considered, so a later entry with a description is
            // never used.
            var tempResult = resualt.Cast<DescriptiveObject>().Where(t => t.Name == metadataCode);
            if (!string.IsNullOrEmpty(metadataVersion))
            {
                tempResult = tempResult.Where(t => t.Version == metadataVersion);
            }
            var searchFirst = tempResult.FirstOrDefault();
            if (searchFirst != null && !string.IsNullOrEmpty(searchFirst.Description))
            {
                description = searchFirst.Description;
            }
            return description;
        }

        /// <summary>
        /// Reads "Sequence Description" directly from the first TH metadata node group, with no
        /// envelope child and no fallback to the submission description.
        /// </summary>
        private string GetTHSequenceDescription(ISubmission ectdSubmission)
        {
            string sequenceDescription = string.Empty;
            var children = GetChildNodeGroups(ectdSubmission.RegionalNodeGroup, METADATA, string.Empty, "TH");
            var metaDataNodeGroup = children.FirstOrDefault();
            if (metaDataNodeGroup != null)
            {
                sequenceDescription = GetMetadataValue(metaDataNodeGroup, "Sequence Description", "");
            }
            return sequenceDescription;
        }

        /// <summary>
        /// Reads the submission description from the first EU country envelope child of the
        /// region's metadata node group. It is empty when either node is missing.
        /// </summary>
        private string GetSequenceDescription(ISubmission ectdSubmission, string region)
        {
            string sequenceDescription = "";
            var children = GetChildNodeGroups(ectdSubmission.RegionalNodeGroup, METADATA, string.Empty, region);
            var metaDataNodeGroup = children.FirstOrDefault();
            if (metaDataNodeGroup != null)
            {
                var euenvNodeGroup = metaDataNodeGroup.FindChildrenByTemplateNodeID(EU_EUENV_COUNTRY_ENV).Cast<INodeGroup>().FirstOrDefault();
                sequenceDescription = GetMetadataValue(euenvNodeGroup, SUBMISSION_DESCRIPTION, "");
            }
            return sequenceDescription;
        }

        /// <summary>
        /// The description on the region's envelope: the envelopeTemplateNodeId child of the region's METADATA node
        /// group (the METADATA node group itself when none is named), its Sequence Description, else its Submission
        /// Description. Empty when the node or both values are missing.
        /// </summary>
        private string GetEnvelopeDescription(ISubmission ectdSubmission, string region, string envelopeTemplateNodeId = null)
        {
            var metaDataNodeGroup = GetChildNodeGroups(ectdSubmission.RegionalNodeGroup, METADATA, string.Empty, region).FirstOrDefault();
            // When a template node ID is given but no child matches, envelope is null and both
            // reads below return an empty string. There is no fallback to the metadata node group
            // in that case.
            var envelope = metaDataNodeGroup == null || string.IsNullOrEmpty(envelopeTemplateNodeId) ? metaDataNodeGroup
                : metaDataNodeGroup.FindChildrenByTemplateNodeID(envelopeTemplateNodeId).Cast<INodeGroup>().FirstOrDefault();
            // An empty Sequence Description, whether missing or blank, falls through to Submission
            // Description.
            var description = GetMetadataValue(envelope, SEQUENCE_DESCRIPTION, "");
            return string.IsNullOrEmpty(description) ? GetMetadataValue(envelope, SUBMISSION_DESCRIPTION, "") : description;
        }

        /// <summary>
        /// CN, CA, WHOPQT, UA, WA, SG and TN pass no envelope node ID, so they read both values
        /// straight from the metadata node group.
        /// </summary>
        private string GetCHSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "CH", CH_CHENV_ENV);
        private string GetGCSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "GC", GC_ENVELOPE_TEMPLATE_ENV);
        private string GetZASequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "ZA", SUBMISSION_TEMPLATE);
        private string GetJOSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "JO", JO_ENVELOPE_TEMPLATE_ENV);
        private string GetCNSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "CN");
        private string GetUSSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "US", US_ADMIN_SUBMISSION);
        private string GetCASequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "CA");
        private string GetTWSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "TW", TW_ENVELOPE_TEMPLATE_ENV);
        private string GetWHOQPTSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "WHOPQT");
        private string GetUASequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "UA");
        private string GetWASequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "WA");
        private string GetSGSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "SG");
        private string GetTNSequenceDescription(ISubmission ectdSubmission) => GetEnvelopeDescription(ectdSubmission, "TN");

        /// <summary>
        /// AU codes the description: the Sequence Description code (with its version) on the sequence-type node
        /// gives the text from the region's metadata file, followed by the free text of the description-data nodes.
        /// </summary>
        private string GetAUSequenceDescription(ISubmission ectdSubmission)
        {
            // Without an AU metadata node group the result is empty, and no free-text data is
            // read.
            var metaDataNodeGroup = GetChildNodeGroups(ectdSubmission.RegionalNodeGroup, METADATA, string.Empty, "AU").FirstOrDefault();
            if (metaDataNodeGroup == null)
                return string.Empty;
            // If no sequence-type child exists, the code and its version are read from the
            // metadata node group itself.
            var sequenceType = metaDataNodeGroup.FindChildrenByTemplateNodeID(SEQUENCE_TYPE_TEMPLATE).Cast<INodeGroup>().FirstOrDefault() ?? metaDataNodeGroup;
            var code = GetMetadataValue(sequenceType, SEQUENCE_DESCRIPTION_CODE, "");
            // An empty code skips the metadata file lookup. An empty version matches entries of
            // any version.
            var description = string.IsNullOrEmpty(code) ? string.Empty
                : GetMetadataDescription("AU", ectdSubmission.RegionVersion, SEQUENCE_DESCRIPTION_CODE, code, GetMetadataValue(sequenceType, SEQUENCE_DESCRIPTION_CODE_VERSION, ""));
            // Free text is collected from every description-data child in node order.
            var data = metaDataNodeGroup.FindChildrenByTemplateNodeID(DATA_TEMPLATE).Cast<INodeGroup>().Select(n => GetMetadataValue(n, DATA, ""));
            // Empty parts are dropped before joining. For example, a description "X" with data
            // "a", "" and "b" gives "X a b", and an empty description gives "a b" with no leading
            // space.
            return string.Join(" ", new[] { description }.Concat(data).Where(v => !string.IsNullOrEmpty(v)));
        }
        #endregion
    }
}
