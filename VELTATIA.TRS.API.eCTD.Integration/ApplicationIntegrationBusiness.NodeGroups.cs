/*
 * Turns eCTD application objects (node groups, leaves, folders and submissions) into the
 * interaction models in this partial class. Every node group model starts from
 * ConvertToNodeGroupModelFirstLevel, which copies template and owner-submission data and leaves
 * the child lists empty. Callers then add metadata properties, child groups or filtered leaves.
 * The folder readers pick folders by template IDs per region or ICH module, and
 * BuildParentToFolderObjectModel attaches each folder's chain of ancestors. SearchLeafId
 * overwrites the instance field _logicRegional, and failures caught here are logged through _log.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    public partial class ApplicationIntegrationBusiness : IDisposable
    {
        /// <summary>
        /// Returns a first-level model of the node group whose Leaves list holds at most one leaf:
        /// the first match for leafId, or none. The nodegroup must not be null, because its Leaves
        /// are read directly after the conversion.
        /// </summary>
        private EctdNodeGroup SearchLeafId(IEctdApplication application, INodeGroup nodegroup, string leafId)
        {
            EctdNodeGroup nodegroupModel = ConvertToNodeGroupModelFirstLevel(nodegroup);

            List<EctdLeafObject> leavesModel = new List<EctdLeafObject>();

            ILeafObject leaf = null;
            long id = 0;
            // A leafId that parses as a long is matched against the numeric ID, so "42" or "0042"
            // both find ID 42. Any other text, such as "abc", is compared exactly with LeafID.
            if (long.TryParse(leafId, out id))
            {
                leaf = nodegroup.Leaves.Cast<ILeafObject>().FirstOrDefault(l => l.ID == id);
            }
            else
            {
                leaf = nodegroup.Leaves.Cast<ILeafObject>().FirstOrDefault(l => l.LeafID == leafId);
            }

            if (leaf != null)
            {
                var leafModel = CovertToLeafObjectMode(application, leaf, null, null, null, null);

                // Any failure here is logged and does not stop the search, and the leaf is still
                // returned. Possible failures include a package that is not a client package, a
                // missing DTD or logic, or an error while reading the language code. In that case
                // Langcode keeps whatever value the conversion gave it. A failed attempt can also
                // leave _logicRegional set to null for later users of that field.
                try
                {
                    var mefPackage = TrsApplication.Value.FindRegionMefPackage(leaf.Submission.Region, leaf.Submission.Version) as IClientMefPackage;
                    var regionDtd = mefPackage.EctdRegionDtd as ClientRegionDtd;
                    _logicRegional = regionDtd?.RegionalApplicationExplorerLogic();
                    leafModel.Langcode = _logicRegional.GetLanguageCode(leaf);
                }
                catch (Exception e)
                {
                    _log.Error("Failed to get Lang code", e);

                }



                // Runs whether or not the language code lookup succeeded.
                GetEAEULeafProperties(leafModel, leaf);

                leavesModel.Add(leafModel);
            }


            nodegroupModel.Leaves = leavesModel;

            return nodegroupModel;
        }

        /// <summary>
        /// Returns a first-level model holding every leaf of the group that IsNotInLeafId accepts.
        /// These leaves are converted without the language code or EAEU properties that
        /// SearchLeafId adds.
        /// </summary>
        private EctdNodeGroup SearchLifeCycleNotInLeafId(IEctdApplication application, INodeGroup nodegroup, string leafId)
        {
            EctdNodeGroup nodegroupModel = ConvertToNodeGroupModelFirstLevel(nodegroup);

            List<EctdLeafObject> leavesModel = new List<EctdLeafObject>();

            var leaves = new List<ILeafObject>();

            leaves = nodegroup.Leaves.Cast<ILeafObject>().Where(l => IsNotInLeafId(l, leafId)).ToList();

            foreach (var leaf in leaves)
            {


                var leafModel = CovertToLeafObjectMode(application, leaf, null, null, null, null);

                leavesModel.Add(leafModel);
            }


            nodegroupModel.Leaves = leavesModel;

            return nodegroupModel;

        }

        /// <summary>
        /// searchLeafId is a plain string, so Contains is a substring test: a LeafID "L1" counts as
        /// present in "L10". Non-add leaves pass when their own LeafID is absent, and non-delete
        /// leaves pass when their modified leaf's LeafID is absent. A replace-style leaf is tested
        /// both ways. For example, a leaf with LeafID "A" that modifies "B", searched with "A",
        /// fails the first test but passes the second, so it returns true.
        /// </summary>
        private bool IsNotInLeafId(ILeafObject leaf, string searchLeafId)
        {
            if (leaf.Operation != Operation.add) // IF Operation != ADD
            {

                if (!searchLeafId.Contains(leaf.LeafID))
                {
                    return true;
                }
            }
            

            if (leaf.Operation != Operation.delete) // IF Operation != DELETE
            {
                // Leaves without a modified leaf, or whose modified leaf has an empty LeafID,
                // cannot pass by this branch.
                if (leaf.ModifiedLeaf != null && !string.IsNullOrEmpty(leaf.ModifiedLeaf.LeafID))
                {
                    if (!searchLeafId.Contains(leaf.ModifiedLeaf.LeafID))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Id and SubmissionID both take the submission ID. The sequence number is zero-padded to
        /// four digits: 7 becomes "0007", and 12345 stays "12345".
        /// </summary>
        private SubmissionInteraction Convert2SubmissionModelViewer(ISubmission ectdSubmission, bool loadDescription = false)
        {

            SubmissionInteraction submission = new SubmissionInteraction
            {
                Id = ectdSubmission.ID,
                SubmissionID = ectdSubmission.ID,
                ApplicationKey = ectdSubmission.ApplicationKey,
                SequenceNumber = ectdSubmission.SequenceNumber.ToString("0000"),
                Destination = ectdSubmission.Destination,
                PrimarySubmissionKey = ectdSubmission.PrimarySubmissionKey
            };





            // Description stays at its default unless the caller asks for it.
            if (loadDescription)
                submission.Description = GetSequenceDescription(ectdSubmission);


            return submission;
        }

        #region Node Groups

        /// <summary>
        /// Returns null for a null group. Template values use null propagation, so a group without
        /// a template gets null template fields. OwnerSubmission is read directly in several
        /// places, so an owner submission is required. NodeGroups and SpecialFolders start as empty
        /// lists, and Properties are not filled here.
        /// </summary>
        private EctdNodeGroup ConvertToNodeGroupModelFirstLevel(INodeGroup nodegroup)
        {
            if (nodegroup == null)
            {
                return null;
            }

            EctdNodeGroup nodeGroupModel = new EctdNodeGroup();

            nodeGroupModel.TemplateVersion = nodegroup.Template?.Version;

            nodeGroupModel.TemplateCategory = nodegroup.Template?.Category;

            nodeGroupModel.TemplateType = nodegroup.Template?.Type;

            nodeGroupModel.TemplateName = nodegroup.Template?.Name;

            nodeGroupModel.MetadataVariables = nodegroup.Template?.MetadataVariables;

            nodeGroupModel.SubmissionDestination = nodegroup.OwnerSubmission?.Destination;

            nodeGroupModel.SubmissionSequenceNumber = nodegroup.OwnerSubmission.SequenceNumber;

            nodeGroupModel.SubmissionName = nodegroup.OwnerSubmission?.Name;

            nodeGroupModel.NodeGroups = new List<EctdNodeGroup>();

            nodeGroupModel.ParentTemplateNodeId = nodegroup.Template?.ParentTemplateNodeID;

            nodeGroupModel.SortOrder = nodegroup.SortOrder;

            nodeGroupModel.IsBelongToGroupSubmission = nodegroup.OwnerSubmission.IsBelongToGroupSubmission;

            nodeGroupModel.IsPrimarySubmission = nodegroup.OwnerSubmission.IsPrimarySubmission();

            nodeGroupModel.IsNonPrimarySubmission = nodegroup.OwnerSubmission.IsNonPrimarySubmission();

            nodeGroupModel.PrimarySubmissionCompiledPath = nodegroup.OwnerSubmission.PrimarySubmissionCompiledPath;

            nodeGroupModel.SpecialFolders = new List<EctdFolderObject>();


            // Only for non-primary submissions: the primary application is looked up by key, and
            // its name falls back to an empty string when no application is found.
            if (nodeGroupModel.IsNonPrimarySubmission)
            {
                var application = GetEctdApplicationService.Invoke().GetApplication(nodegroup.OwnerSubmission.PrimaryApplicationKey);
                nodeGroupModel.PrimaryApplicationName = application != null ? application.Name : "";
                nodeGroupModel.PrimarySequenceNumber = nodegroup?.OwnerSubmission?.PrimarySequenceNumber;
            }

            return nodeGroupModel;
        }

        /// <summary>
        /// Builds the group with its properties and one model per direct child. Children whose
        /// template category, upper-cased, equals METADATA are expanded three further levels (ng1,
        /// ng2, ng3). Anything below ng3 is not copied. Other children keep the empty NodeGroups
        /// list from the first-level conversion.
        /// </summary>
        private EctdNodeGroup ConvertToNodeGroupModel(INodeGroup nodegroup)
        {

            EctdNodeGroup nodeGroupModel = ConvertToNodeGroupModelFirstLevel(nodegroup);

            nodeGroupModel.Properties = ReadProperties(nodegroup);

            foreach (INodeGroup ng in nodegroup.NodeGroups.Cast<INodeGroup>())
            {
                EctdNodeGroup nodeGroup = ReadMetaDataNodeGroup(ng);

                //Recursive for METADATA, and build treeview
                if (ng.Template?.Category.ToUpper() == METADATA)
                {
                    // A child without a template yields null for the category test and is not
                    // expanded. nodeGroup1 is added to its parent only after its own children are
                    // filled, while nodeGroup2 is added first and filled afterwards. Both orders
                    // give the same tree because the lists hold references.
                    nodeGroup.NodeGroups = new List<EctdNodeGroup>();
                    foreach (INodeGroup ng1 in ng.NodeGroups.Cast<INodeGroup>())
                    {
                        EctdNodeGroup nodeGroup1 = ReadMetaDataNodeGroup(ng1);
                        nodeGroup1.NodeGroups = new List<EctdNodeGroup>();

                        foreach (INodeGroup ng2 in ng1.NodeGroups.Cast<INodeGroup>())
                        {
                            EctdNodeGroup nodeGroup2 = ReadMetaDataNodeGroup(ng2);
                            nodeGroup1.NodeGroups.Add(nodeGroup2);

                            nodeGroup2.NodeGroups = new List<EctdNodeGroup>();

                            foreach (INodeGroup ng3 in ng2.NodeGroups.Cast<INodeGroup>())
                            {
                                EctdNodeGroup nodeGroup3 = ReadMetaDataNodeGroup(ng3);
                                nodeGroup2.NodeGroups.Add(nodeGroup3);

                            }
                        }

                        nodeGroup.NodeGroups.Add(nodeGroup1);
                    }

                    // US 3.3 metadata groups also get the primary submission's metadata tree and
                    // the application number of the root group's owner application.
                    if (ng.OwnerSubmission.Region == "US" && ng.OwnerSubmission.RegionVersion == "3.3")
                    {
                        nodeGroup.PrimarydNodeGroup = GetMetadataNodeGroupOfPrimarySubmission(ng);
                        nodeGroup.Application = GetApplicationNumber(nodegroup.OwnerSubmission.Application);
                    }
                }



                nodeGroupModel.NodeGroups.Add(nodeGroup);
            }

            return nodeGroupModel;
        }
        /// <summary>
        /// Produces a first-level model plus properties, with no child groups filled in.
        /// </summary>
        private EctdNodeGroup ReadMetaDataNodeGroup(INodeGroup nodeGroup)
        {
            EctdNodeGroup nodeGroupModel = ConvertToNodeGroupModelFirstLevel(nodeGroup);


            nodeGroupModel.Properties = ReadProperties(nodeGroup);

            return nodeGroupModel;
        }

        /// <summary>
        /// Copies Name, Value and AttributeName for each metadata entry in source order. A group
        /// without properties gives an empty list.
        /// </summary>
        private List<EctdMetadataInteraction> ReadProperties(INodeGroup nodeGroup)
        {
            List<EctdMetadataInteraction> ectdMetadataInteractions = new List<EctdMetadataInteraction>();

            foreach (IMetaData metadata in nodeGroup.Properties.Cast<IMetaData>())
            {
                EctdMetadataInteraction metadataModel = new EctdMetadataInteraction
                {
                    Name = metadata.Name,
                    Value = metadata.Value,
                    AttributeName = metadata.AttributeName
                };

                ectdMetadataInteractions.Add(metadataModel);
            }

            return ectdMetadataInteractions;
        }

        /// <summary>
        /// Returns null unless the admin group's owner submission exists, has a positive
        /// PrimarySubmissionKey, and resolves to a primary submission. The primary submission is
        /// found through the first US_ADMIN_PRIMARY child of the admin group.
        /// </summary>
        private EctdNodeGroup GetMetadataNodeGroupOfPrimarySubmission(INodeGroup adminNodeGroup)
        {
            EctdNodeGroup primaryMetadataNodeGroup = null;
            var ectdSubmission = adminNodeGroup.OwnerSubmission;

            if (ectdSubmission != null && ectdSubmission.PrimarySubmissionKey > 0)
            {
                var usPrimaryModuleNodeGroup = GetChildNodeGroups(adminNodeGroup, US_ADMIN_PRIMARY).FirstOrDefault();
                // The primary submission is disposed at the end of this block, so every read from
                // it happens inside the block.
                using (var primarySubmission = ectdSubmission.GetSubmissionFromPrimaryApplicationNodeGroup(usPrimaryModuleNodeGroup))
                {
                    if (primarySubmission != null)
                    {
                        // Takes the first METADATA child for "US" under the primary submission's
                        // regional group and copies it with two levels of children below it.
                        var regionalNodeGroup = GetChildNodeGroups(primarySubmission.RegionalNodeGroup, METADATA, string.Empty, "US").FirstOrDefault();
                        primaryMetadataNodeGroup = ReadMetaDataNodeGroup(regionalNodeGroup);

                        //Recursive for METADATA, and build treeview
                        // Primary submission metadata
                        foreach (INodeGroup ng in regionalNodeGroup.NodeGroups)
                        {
                            EctdNodeGroup nodeGroup = ReadMetaDataNodeGroup(ng);
                            primaryMetadataNodeGroup.NodeGroups.Add(nodeGroup);
                            nodeGroup.NodeGroups = new List<EctdNodeGroup>();
                            foreach (INodeGroup ng1 in ng.NodeGroups)
                            {
                                EctdNodeGroup nodeGroup1 = ReadMetaDataNodeGroup(ng1);
                                nodeGroup.NodeGroups.Add(nodeGroup1);
                            }

                        }
                    }
                }
            }

            return primaryMetadataNodeGroup;
        }
        #endregion

        /// <summary>
        /// Chooses the template IDs per region and converts the matching folders. CH keeps
        /// non-collection galenic form folders that have leaves. EU and BA keep non-collection
        /// folders, using _Eu1xSpecialNodes for versions 1.4.1, 1.4, 1.3 and 1.2.1 and
        /// _EuSpecialNodes for all others. GC and JO keep non-collection folders. US 3.3 keeps
        /// visible folders, including collections. Any other region returns an empty list.
        /// </summary>
        private List<EctdFolderObject> ReadSepecialNodesForRegional(ISubmission sub)
        {
            List<EctdFolderObject> folderObjects = new List<EctdFolderObject>();
            IEnumerable<IFolderObject> folders = null;

            if (sub.Region == "CH")
            {
                folders = sub.RegionalNodeGroup
                    .FindFolders(new string[] { CH_M1_GALENIC_FORM })
                    .Where(e => e.FolderType != FolderType.collection && e.Leaves.Count > 0);
            }
            else if (sub.Region == "EU" || sub.Region == "BA")
            {
                string[] definitions = _EuSpecialNodes;
                if (sub.RegionVersion == "1.4.1" || sub.RegionVersion == "1.4" || sub.RegionVersion == "1.3" || sub.RegionVersion == "1.2.1")
                {
                    definitions = _Eu1xSpecialNodes;
                }

                folders = sub.RegionalNodeGroup
                    .FindFolders(definitions)
                    .Where(e => e.FolderType != FolderType.collection);
            }
            else if (sub.Region == "GC")
            {
                folders = sub.RegionalNodeGroup
                    .FindFolders(_GcSpecialNodes)
                    .Where(e => e.FolderType != FolderType.collection);
            }
            else if (sub.Region == "JO")
            {
                folders = sub.RegionalNodeGroup
                    .FindFolders(_JoSpecialNodes)
                    .Where(e => e.FolderType != FolderType.collection);
            }
            else if (sub.Region == "US" && sub.Version == "3.3")
            {
                folders = sub.RegionalNodeGroup
                    .FindFolders(_Us32SpecialNodes)
                   .Where(e => e.Visible);
            }

            if (folders != null)
            {
                foreach (IFolderObject item in folders)
                {
                    EctdFolderObject folderObject = ConvertEctdFolderObjectModel(item);

                    folderObject.NodeGroup = ReadMetaDataNodeGroup(item.NodeGroup);
                    folderObject.Visible = item.Visible;

                    // The child-node flag is computed only for US submissions.
                    if (sub.Region == "US")
                    {
                        folderObject.HasChildNodes = HasChildNodes(item);
                    }

                    folderObjects.Add(folderObject);

                    // IMPORTANT! Ensure the collection node's child nodes always display on UI
                    if (folderObject.TemplateNodeID.Equals(US_M1_15_2_1_MATERIAL))
                    {
                        // For the US material folder, its ancestor models are appended after it so
                        // that they reach the UI. If it has no ancestors, break ends the outer
                        // loop, so any folders after it are not added.
                        if (folderObject.ParentFolders == null || folderObject.ParentFolders.Count == 0)
                        {
                            break;
                        }

                        foreach (var folder in folderObject.ParentFolders)
                        {
                            folderObjects.Add(folder);
                        }
                    }
                }
            }

            return folderObjects;
        }

        /// <summary>
        /// Copies the basic folder fields, takes SortOrder from the folder's node group and builds
        /// the ancestor chain from the parent folder. Callers set NodeGroup and Visible themselves.
        /// </summary>
        private EctdFolderObject ConvertEctdFolderObjectModel(IFolderObject item)
        {
            EctdFolderObject folderObject = new EctdFolderObject();

            folderObject.FolderType = item.FolderType;
            folderObject.FullTitle = item.FullTitle;
            folderObject.ID = item.ID;
            folderObject.SortOrder = item.NodeGroup.SortOrder;
            folderObject.TemplateNodeID = item.TemplateNodeID;
            folderObject.ParentFolders = BuildParentToFolderObjectModel(item.ParentFolder);
            folderObject.Module = item.Module;

            return folderObject;
        }

        /// <summary>
        /// Returns an empty list for a null group. Otherwise it keeps non-collection folders
        /// matching templateIds whose Module string appears in modules, and it skips folders
        /// without child nodes.
        /// </summary>
        private List<EctdFolderObject> ReadIchProcessSpecialFolderObjects(INodeGroup ichNodeGroup, string[] templateIds, string[] modules)
        {
            List<EctdFolderObject> folders = new List<EctdFolderObject>();

            if (ichNodeGroup != null)
            {
                var ichFolders = ichNodeGroup.FindFolders(templateIds)
                    .Where(e => e.FolderType != FolderType.collection);

                ichFolders = ichFolders.Where(f => modules.Contains(f.Module.ToString()));

                foreach (IFolderObject item in ichFolders)
                {
                    if (!HasChildNodes(item))
                    {
                        continue;
                    }

                    EctdFolderObject folderObject = ConvertEctdFolderObjectModel(item);


                    folderObject.NodeGroup = ReadMetaDataNodeGroup(item.NodeGroup);
                    folderObject.IsAdvancedTemplate = item.NodeGroup.Template.IsAdvancedTemplate;
                    folderObject.MetadataVariables = item.NodeGroup.Template.MetadataVariables;
                    folderObject.Visible = item.Visible;


                    // For ICH_M32P folders, each nested non-collection ICH_M32P4 folder becomes a
                    // model that carries only its node group.
                    if (string.Equals(item.TemplateNodeID, ICH_M32P))
                    {
                        List<EctdFolderObject> ich_M32P4_Folders = new List<EctdFolderObject>();
                        var ich_M32P4_FolderObjects = item.FindFolders(new string[] { ICH_M32P4 }).Where(e => e.FolderType != FolderType.collection);

                        foreach (var ich_M32P4_FolderObject in ich_M32P4_FolderObjects)
                        {
                            EctdFolderObject ich_M32P4_EctdFolderObject = new EctdFolderObject();
                            ich_M32P4_EctdFolderObject.NodeGroup = ReadMetaDataNodeGroup(ich_M32P4_FolderObject.NodeGroup);
                            ich_M32P4_Folders.Add(ich_M32P4_EctdFolderObject);
                        }

                        folderObject.Ich_M32P4_Folders = ich_M32P4_Folders;
                    }

                    folders.Add(folderObject);
                }
            }

            return folders;
        }

        /// <summary>
        /// Walks upward from the given folder, so the result lists the folder itself first and then
        /// each ancestor. For example, folder C under B under A gives [C, B, A], and a null folder
        /// gives an empty list. Any exception is logged and the method returns null, which leaves
        /// the caller's ParentFolders null.
        /// </summary>
        private List<EctdFolderObject> BuildParentToFolderObjectModel(IFolderObject folder)
        {
            try
            {
                List<EctdFolderObject> listParentFolder = new List<EctdFolderObject>();

                var parentFolder = folder;
                while (parentFolder != null)
                {
                    EctdFolderObject model = new EctdFolderObject();
                    model.ID = parentFolder.ID;
                    model.FolderType = parentFolder.FolderType;
                    model.TemplateNodeID = parentFolder.TemplateNodeID;
                    model.TemplateNodeName = parentFolder.NodeGroup.Template?.GetElementName(parentFolder.TemplateNodeID);
                    model.FullTitle = parentFolder.FullTitle;
                    model.Name = parentFolder.Name;
                    model.Visible = parentFolder.Visible;
                    model.Module = parentFolder.Module;
                    model.NodeGroup = ReadMetaDataNodeGroup(parentFolder.NodeGroup);
                    model.SectionNumber = parentFolder.SectionNumber;

                    listParentFolder.Add(model);
                    parentFolder = parentFolder.ParentFolder;

                    // IMPORTANT! Ensure the collection node's child nodes always display on UI
                    if (folder.TemplateNodeID.Equals(US_M1_15_2_1_MATERIAL))
                    {
                        if (parentFolder == null)
                        {
                            break;
                        }

                        model.ParentFolders = BuildParentToFolderObjectModel(parentFolder);
                    }
                }

                return listParentFolder;

            }
            catch (Exception ex)
            {
                _log.Error("Failed to BuildParentToFolderObjectModel", ex);
                return null;
            }

        }

        /// <summary>
        /// Rewrites a sequence folder in the modified-file path to a submission name. The
        /// submission used is the first one whose PrimarySequenceNumber equals ModifiedSequence,
        /// and every "/&lt;sequence&gt;/" segment is replaced with "/&lt;name&gt;/". For example,
        /// "../0003/m1/a.pdf" with sequence "0003" and name "s3" becomes "../s3/m1/a.pdf". With no
        /// sequence, or no matching submission, the path is returned unchanged.
        /// </summary>
        private string GetModifiedFile(ILeafObject leaf, IEctdApplication application)
        {
            string originModifiedFile = leaf.ModifiedFile;
            if (!string.IsNullOrEmpty(leaf.ModifiedSequence))
            {
                var modifiedSequence = application.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.PrimarySequenceNumber == leaf.ModifiedSequence);
                if (modifiedSequence != null)
                {
                    originModifiedFile = originModifiedFile.Replace("/" + leaf.ModifiedSequence + "/", "/" + modifiedSequence.Name + "/");
                }
            }
            return originModifiedFile;
        }

    }

}
