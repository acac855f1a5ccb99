/*
 * Maps node-extension folders of an eCTD submission onto a target submission, creates their
 * backing node groups and copies EAEU leaf attributes into leaf properties. A node extension's
 * title, folder name, leaf path, nesting level and sub-folder flag are metadata entries on its
 * node group, keyed by the names in NodeExtensionVariable. GetCompatibleNodeFrom either defers to
 * the parent folder or finds the target parent, opens or creates a matching node extension there,
 * and returns that extension's first subfolder. The first subfolder also receives new leaves
 * through CreateLeaf. A caller-owned dictionary caches one sort-order offset per target folder ID
 * across successive mapping calls.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Unity;

using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using VELTATIA.TRS.eCTD.Core.Base.Clone;
using System.Reflection;
using System.Runtime.Caching;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using System.Xml;
using System.IO;
using System.Data;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using Path = System.IO.Path;
using Newtonsoft.Json;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;

using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.FirstDoc.Services;
using System.Xml.Linq;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.INodeExtension;
using IDirectory = VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// Folder whose identity and placement come from its node group rather than from its own
    /// handle.
    /// </summary>
    public class NodeExtension : Folder, INodeExtension
    {
        /// <summary>
        /// Used only to log failures while parsing or saving the DocumentDescription details in
        /// SetEAEUProperties.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Leaf property field names that SetEAEUProperties writes; each is a value in its
        /// keyProperty map.
        /// </summary>
        private const string FileIndProperty = "FileInd";
        private const string RegDocCodeProperty = "RegDocCode";
        private const string RegDocNameProperty = "RegDocName";
        private const string RegFileCodeProperty = "RegFileCode";
        private const string ValidityDateProperty = "ValidityDate";
        private const string BusEntityNameProperty = "BusEntityName";
        private const string AnyDetailsProperty = "AnyDetails";
        private const string RegFileNameProperty = "RegFileName";
        private const string CreationDateProperty = "CreationDate";
        private const string AttEnumTextProperty = "AttEnumText";
        private const string DocIdProperty = "DocId";
        private const string DocNameProperty = "DocName";
        /// <summary>
        /// Source keys for SetEAEUProperties; lowercasing the first character gives the XML
        /// attribute read, so DocId becomes docId. DocumentDescription and the last five keys serve
        /// as both key and property name.
        /// </summary>
        private const string RegistrationFileIndicator = "RegistrationFileIndicator";
        private const string DocId = "DocId";
        private const string DocName = "DocName";
        private const string DrugRegistrationDocCode = "DrugRegistrationDocCode";
        private const string DrugRegistrationDocName = "DrugRegistrationDocName";
        private const string DrugRegistrationFileCode = "DrugRegistrationFileCode";
        private const string DrugRegistrationFileName = "DrugRegistrationFileName";
        private const string DocCreationDate = "DocCreationDate";
        private const string DocValidityDate = "DocValidityDate";
        private const string BusinessEntityName = "BusinessEntityName";
        private const string DrugAttributeEnumText = "DrugAttributeEnumText";
        private const string AnyDetails = "AnyDetails";
        private const string DocumentDescription = "DocumentDescription";
        /// <summary>
        /// AttKindName values whose first occurrence is dropped from the document details when the
        /// binaryMode attribute is absent.
        /// </summary>
        private const string Checksumm = "CHECKSUMM";
        private const string CheckAlg = "CHECK_ALG";
        /// <summary>
        /// XML attribute name; a non-empty value keeps all CHECKSUMM and CHECK_ALG entries.
        /// </summary>
        private const string BinaryMode = "binaryMode";
        private const string ActiveSubstanceName = "ActiveSubstanceName";
        private const string AuxiliarySubstanceName = "AuxiliarySubstanceName";
        private const string DrugProductName = "DrugProductName";
        private const string IndicationText = "IndicationText";
        private const string ManufacturerName = "ManufacturerName";

        /// <summary>
        /// Unity-injected factory; its product creates a new leaf property when a leaf has none.
        /// </summary>
        [Dependency()]
        public Func<VELTATIA.TRS.Common.Core.Logic.Property> GetPropertyCommon { get; set; }

        /// <summary>
        /// Unity-injected factory whose product saves the parsed document-detail list for a
        /// property.
        /// </summary>
        [Dependency()]
        public Func<ILeafProperty> LeafPropertyFunc { get; set; }

        /// <summary>
        /// Unity-injected factory; GetCompatibleNodeFrom calls it twice, once to select the target
        /// folder and once to wrap it.
        /// </summary>
        [Dependency()]
        public Func<IFolder> CreateFolder { get; set; }

        /// <summary>
        /// Supplies the metadata key names used for every read and write of node-extension metadata
        /// here.
        /// </summary>
        public NodeExtensionVariable GetNodeExtensionVariable
        {
            get
            {
                return _nodeExtensionVariable;
            }
        }


        private NodeExtensionVariable _nodeExtensionVariable = new NodeExtensionVariable();
        /// <summary>
        /// Marks this parameterless constructor as the one Unity uses when resolving the type.
        /// </summary>
        [InjectionConstructor()]
        public NodeExtension() : base()
        {

        }

        public NodeExtension(IFolderObject rawFolder, ISubmissionBase submission) : base(rawFolder, submission)
        {

        }

        /// <summary>
        /// Sort order comes from the node group's handle, the same value GetCompatibleNodeFrom may
        /// shift by an offset.
        /// </summary>
        public virtual double SortOrder
        {
            get
            {
                return NodeGroup.Handle.SortOrder;
            }
        }

        private string _title = null;
        /// <summary>
        /// Cached on first success; while the node group is missing or the value is blank, the
        /// field stays null and every access retries the lookup.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_title == null)
                {
                    VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup nodeGroup = NodeGroup;
                    if (nodeGroup != null)
                    {
                        string value = nodeGroup.GetMetadataValue(GetNodeExtensionVariable.Title);
                        if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(value, true))
                            _title = value;
                    }
                }

                return _title;
            }
        }

        private string _folderName = null;
        /// <summary>
        /// Same lazy caching as Title, over the FolderName metadata entry.
        /// </summary>
        public virtual string FolderName
        {
            get
            {
                if (_folderName == null)
                {
                    VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup nodeGroup = NodeGroup;
                    if (nodeGroup != null)
                    {
                        string value = nodeGroup.GetMetadataValue(GetNodeExtensionVariable.FolderName);
                        if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(value, true))
                            _folderName = value;
                    }
                }

                return _folderName;
            }
        }

        /// <summary>
        /// Explicit interface view: the parent is the node group's parent folder.
        /// </summary>
        INode INodeExtension.Parent
        {
            get { return NodeGroup.ParentFolder; }
        }

        /// <summary>
        /// Any read throws NotSupportedException unless a derived class overrides it.
        /// </summary>
        public virtual bool IsRegional
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Leaves are never placed directly in the extension folder but in the first subfolder of
        /// its node group's folder; an empty subfolder array throws on index 0.
        /// </summary>
        public override ILeafObject CreateLeaf(ILeafElement leaf, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            IFolder[] subFolders = NodeGroup.Folder.SubFolders;
            IFolder subFolderD = subFolders[0];

            return subFolderD.CreateLeaf(leaf, targetDocumentType, targetVersion);
        }

        public override ILeafObject CreateLeaf(ILeafElement leaf, IDirectory submissionFolder, DocumentType targetDocumentType, NextVersion targetVersion)
        {

            return base.CreateLeaf(leaf, submissionFolder, targetDocumentType, targetVersion);

        }

        /// <summary>
        /// Any exception in the lookup, including a missing node group, becomes null, so a caller
        /// cannot tell a failure from an absent entry.
        /// </summary>
        public virtual string GetMetadataValue(string name)
        {
            try
            {
                return NodeGroup.GetMetadataValue(name);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the target-submission folder handle that should receive this node extension's
        /// content, or null when no target parent is found.
        /// </summary>
        public override IFolderObject GetCompatibleNodeFrom(ISubmissionBase submission, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // With the node-extension setting off, only a ZA32R node-extension folder whose job
            // region and regional DTD version match the submission keeps its own mapping. Any
            // other node extension, and any ZA32R folder that does not match, climbs to its parent
            // folder's mapping.
            if (!Context.CurrentContext.CurrentSettings.NodeExtension)
            {
                var settings = Context.CurrentContext.CurrentSettings as ConfigurationSettings;
                if (Handle.IsZA32RNodeExtensionFolder)
                {
                    if (settings.Job.Options.Region.ToLower() != Handle.Submission.Region.ToLower() || settings.Job.Options.RegionalDtdVersion != Handle.Submission.RegionVersion.ToLower())
                    {
                        return ParentFolder.GetCompatibleNodeFrom(submission, ref offsetSortOrderDic);
                    }
                }
                else
                {
                    return ParentFolder.GetCompatibleNodeFrom(submission, ref offsetSortOrderDic);
                }
            }
            else
            {
                // With the setting on, a clone job also climbs to the parent once this folder's ID
                // is recorded as already converted.
                if(Context.CurrentContext.CurrentSettings.Job.JobType == JobQueueType.CloneSubmission)
                {
                    if ((Context.CurrentContext.CurrentSettings as Clone.ConfigurationSettings).HasNodeExtensionConverted(Handle.ID))
                        return ParentFolder.GetCompatibleNodeFrom(submission, ref offsetSortOrderDic);
                }
            }

            // The target parent is located by the template node ID of this folder's own parent.
            IFolderObject targetParentFolderObj = Handle.ParentFolder;
            string targetParentNodeID = targetParentFolderObj.TemplateNodeID;
            IFolderObject[] targetFolderObjNodes = null;
            if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(targetParentNodeID, true))
            {
                // This NodeExtension folder ModuleX/m1-node-extension_FLD is a subfolder of another NodeExtension folder ModuleX/m1-node-extension_FLD/m1-node-extension_fld_FLD
                // so we need to wind up.
                IFolderObject parent = ParentFolder.GetCompatibleNodeFrom(submission, ref offsetSortOrderDic);
                // When the parent node extension cannot be mapped, this one cannot be either.
                if (parent == null)
                {
                    return null;
                }
                targetFolderObjNodes = new IFolderObject[] { parent };
            }
            else
            {
                // Several folders may share the template node ID; Select below picks one, using
                // the source parent and the submission settings.
                targetFolderObjNodes = submission.Handle.FindFolders(new string[] { targetParentNodeID });
            }

            var targetFolderObj = CreateFolder.Invoke().Select(targetFolderObjNodes, targetParentFolderObj, submission.Settings);

            if (targetFolderObj == null) return null;

            IFolder targetFolder = CreateFolder.Invoke().CreateInstance(targetFolderObj, submission);

            // An existing matching extension in the target folder is reused; a new one is created
            // only when none is found.
            VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup nod = targetFolder.OpenNodeExtension(this);
            if (nod == null)
            {
                // The offset is the target folder's highest sort order, computed once per folder
                // ID. If it exceeds this group's sort order, the group is moved past it: own 2 and
                // target max 5 give 7, while own 10 and max 5 stay 10. The change is made on this
                // source group's handle.
                double offsetSortOrder = CalculateOffsetSortOrder(targetFolder.Handle, ref offsetSortOrderDic);
                if (offsetSortOrder > NodeGroup.Handle.SortOrder)
                {
                    NodeGroup.Handle.SortOrder += offsetSortOrder;
                }
                nod = targetFolder.CreateNodeExtension(this);
            }
            // Returns the first subfolder, matching where CreateLeaf puts new leaves.
            var subFolders = nod.Folder.SubFolders;
            return subFolders[0].Handle;
        }

        /// <summary>
        /// Returns null for a null parent, an empty title or a missing template. With sortOrder -1
        /// it reuses a sibling extension of the same parent with equal title and folder name;
        /// otherwise it builds, stores and audits a new group.
        /// </summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param, double sortOrder = -1)
        {
            if (parentFolder == null || string.IsNullOrEmpty(title))
                return null;
            string region = parentFolder.Submission.Region;
            VELTATIA.TRS.Common.Core.Interface.INodeGroup parentGroup = parentFolder.NodeGroup;
            // Ensures the collection exists before it is scanned and before the new group is added
            // at the end.
            if (parentGroup.NodeGroups == null)
                parentGroup.NodeGroups = new NodeGroupCollection();
            VELTATIA.TRS.Common.Core.Interface.INodeGroup nodeGroup = parentGroup.CreateNodeGroup();

            nodeGroup.OwnerSubmission = parentFolder.NodeGroup.OwnerSubmission;
            nodeGroup.ParentGroup = parentGroup;
            nodeGroup.ParentTemplateNodeID = parentFolder.TemplateNodeID;
            MetaDataCollection metaCollection = (MetaDataCollection)nodeGroup.Properties;
            double maxSortOrder = 0.0;
            // -1 means the sort order is chosen automatically; only in that case are siblings
            // scanned for a duplicate, so an explicit sort order always creates a new group.
            if (sortOrder == -1)
            {
                foreach (VELTATIA.TRS.Common.Core.Interface.INodeGroup folder in nodeGroup.ParentGroup.NodeGroups) //all node extension
                {
                    // ignore the Node Extensions that doesn't have the same parent
                    if (!folder.IsNodeExtension || folder.ParentTemplateNodeID != parentFolder.TemplateNodeID)
                        continue;
                    MetaDataCollection metaDataCollection = (MetaDataCollection)((folder.Properties));
                    var itemTitle = metaDataCollection.GetMetaDataValue(GetNodeExtensionVariable.Title);
                    string itemFolderName = metaDataCollection.GetMetaDataValue(GetNodeExtensionVariable.FolderName);

                    // A match on both title and folder name returns the existing group; the group
                    // created above is then neither stored nor added.
                    if (VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(title, itemTitle, true, true, true)
                        && VELTATIA.TRS.Common.Utility.Helper.StringHelper.Equals(folderName, itemFolderName, true, true, true))
                    {
                        return folder;
                    }
                    if (folder.SortOrder > maxSortOrder)
                    {
                        maxSortOrder = folder.SortOrder;
                    }
                }
                // Leaves count as well, so the new extension sorts after both: siblings at 1 and 3
                // and a leaf at 4 give 5.
                foreach (ILeafObject leaf in parentFolder.Leaves)
                {
                    if (leaf.SortOrder > maxSortOrder)
                    {
                        maxSortOrder = leaf.SortOrder;
                    }
                }
            }


            nodeGroup.SortOrder = sortOrder != -1 ? sortOrder : maxSortOrder + 1;
            nodeGroup.Template = nodeGroup.CreateEctdTemplate().GetNodeExtensionTemplate();
            if (nodeGroup.Template == null)
                return null;

            metaCollection.Add(nodeGroup.CreateMetaDataWith4Params(nodeGroup, GetNodeExtensionVariable.Title, title, 1));
            // The folder name, not the title, goes through FormatTitle with its own length as the
            // limit; an empty name is stored unchanged.
            if (!string.IsNullOrEmpty(folderName))
                folderName = new DmsDocumentHelper().FormatTitle(folderName, folderName.Length, false);
            metaCollection.Add(nodeGroup.CreateMetaDataWith4Params(nodeGroup, GetNodeExtensionVariable.FolderName, folderName, 2));
            // A subfolder extension's leaf path is the parent's path joined with its folder name,
            // and it gets an IsSubFolder entry. A top-level extension shares the parent's leaf
            // path and has no such entry.
            if (isNodeExtensionSubfolder)
            {
                metaCollection.Add(nodeGroup.CreateMetaDataWith4Params(nodeGroup, GetNodeExtensionVariable.LeafPath, VELTATIA.TRS.Common.Win.IO.Path.Combine(parentFolder.LeafPath, folderName), 3));
                metaCollection.Add(nodeGroup.CreateMetaDataWith4Params(nodeGroup, GetNodeExtensionVariable.IsSubFolder, "true", 4));
            }
            else
            {
                metaCollection.Add(nodeGroup.CreateMetaDataWith4Params(nodeGroup, GetNodeExtensionVariable.LeafPath, parentFolder.LeafPath, 3));
            }
            // Level is the parent's Level plus one, or 0 when the parent has none: parent "2"
            // gives "3". A non-numeric parent level makes Convert.ToInt32 throw.
            int level = 0;
            var lastLevel = ((MetaDataCollection)((parentFolder.NodeGroup.Properties))).GetMetaDataValue(GetNodeExtensionVariable.Level);
            if (!VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(lastLevel, true))
            {
                level = Convert.ToInt32(lastLevel) + 1;
            }
            metaCollection.Add(nodeGroup.CreateMetaDataWith4Params(nodeGroup, GetNodeExtensionVariable.Level, level.ToString(), 5));
            // Stored first, then audited against the parent folder, then added to the parent's
            // collection; the user name may be null when settings are incomplete.
            nodeGroup.InsertDb();
            string userName = Submission?.Settings?.User?.Name;
            ServiceHelper.Value.AuditTrailService.Audit(new TrsHistory(userName, parentFolder.ID, (int)VELTATIA.TRS.Common.AuditTrail.Interface.Enums.SubjectType.FolderNode, "AuditTrail.Folder.NodeExtensionCreated.2", new string[] { title, parentFolder.FullTitle }));
            var nodeCollection = nodeGroup.ParentGroup.NodeGroups as NodeGroupCollection;
            nodeCollection.Add(nodeGroup);
            // Relations are refreshed only after the new group has been added to the collection.
            nodeGroup.ParentGroup.RefreshRelation();
            return nodeGroup;
        }

        /// <summary>
        /// The first call for a folder ID computes GetMaxSortOrder and stores it. Later calls reuse
        /// the stored value even if the folder has gained content since. The dictionary belongs to
        /// the caller and spans its successive mapping calls.
        /// </summary>
        public double CalculateOffsetSortOrder(IFolderObject targetFolderObj, ref Dictionary<long, double> offsetSortOrderDic)
        {
            double offsetSortOrder = 0;
            if (!offsetSortOrderDic.ContainsKey(targetFolderObj.ID))
            {
                double max = GetMaxSortOrder(targetFolderObj);
                offsetSortOrderDic.Add(targetFolderObj.ID, max);
                offsetSortOrder = max;
            }
            else
            {
                double max = offsetSortOrderDic[targetFolderObj.ID];
                offsetSortOrder = max;
            }
            return offsetSortOrder;
        }

        /// <summary>
        /// Highest sort order among the folder's node-extension groups with the same parent
        /// template ID and its leaves; 0 when there are none, and negative values never win.
        /// </summary>
        public double GetMaxSortOrder(IFolderObject folder)
        {
            double maxSortOrder = 0;
            if (folder.NodeGroup.NodeGroups != null)
            {
                foreach (VELTATIA.TRS.Common.Core.Interface.INodeGroup group in folder.NodeGroup.NodeGroups) //all node extensio
                {
                    // ignore the Node Extensions that doesn't have the same parent
                    if (group.ParentTemplateNodeID != folder.TemplateNodeID || !group.IsNodeExtension)
                        continue;
                    if (group.SortOrder > maxSortOrder)
                    {
                        maxSortOrder = group.SortOrder;
                    }
                }
            }
            foreach (ILeafObject leaf in folder.Leaves)
            {
                if (leaf.SortOrder > maxSortOrder)
                {
                    maxSortOrder = leaf.SortOrder;
                }
            }
            return maxSortOrder;
        }
        /// <summary>
        /// Copies leaf XML attributes into the leaf's property; the property is always saved, and a
        /// newly created one also triggers a leaf database update.
        /// </summary>
        public virtual void SetEAEUProperties(ILeafObject leafObject, ILeafElement leaf)
        {
            bool isSave = false;
            IProperty property = leafObject.Property;
            if (property == null)
            {
                isSave = true;
                property = GetPropertyCommon.Invoke().Create(ServiceHelper.Value.LoginService.Service);
                leafObject.Property = property;
            }
            var attributes = leaf?.XmlElement?.Handle;  

            // Keys are processed in this order; a missing attribute leaves the corresponding
            // property value untouched.
            List<string> propertyNames = new List<string>()
            {
                RegistrationFileIndicator,
                DocId,
                DocName,
                DrugRegistrationDocCode,
                DrugRegistrationDocName,
                DrugRegistrationFileCode,
                DrugRegistrationFileName,
                DocCreationDate,
                DocValidityDate,
                BusinessEntityName,
                DrugAttributeEnumText,
                AnyDetails,
                DocumentDescription,

                ActiveSubstanceName,
                AuxiliarySubstanceName,
                DrugProductName,

                IndicationText,
                ManufacturerName
            };


            // Maps each source key to the property field it fills.
            Dictionary<string, string> keyProperty = new Dictionary<string, string>()
            {
                { RegistrationFileIndicator, FileIndProperty },
                { DocId, DocIdProperty },
                { DocName, DocNameProperty },
                { DrugRegistrationDocCode,RegDocCodeProperty },
                { DrugRegistrationDocName,RegDocNameProperty },
                { DrugRegistrationFileCode,RegFileCodeProperty },
                { DrugRegistrationFileName,RegFileNameProperty },
                { DocCreationDate,CreationDateProperty },
                { DocValidityDate,ValidityDateProperty },
                { BusinessEntityName,BusEntityNameProperty },
                { DrugAttributeEnumText,AttEnumTextProperty },
                { AnyDetails,AnyDetailsProperty },
                { DocumentDescription,DocumentDescription},
                { ActiveSubstanceName,ActiveSubstanceName},
                { AuxiliarySubstanceName,AuxiliarySubstanceName},
                { DrugProductName,DrugProductName},
                { IndicationText,IndicationText},
                { ManufacturerName,ManufacturerName}
            };

            // Lowercases only the first letter: DrugRegistrationDocCode is read as
            // drugRegistrationDocCode.
            foreach (var propertyName in propertyNames)
            {
                //GetAttValue not suitable because attributes not based in first letter to lowercase
                string propName = char.ToLowerInvariant(propertyName[0]).ToString() + propertyName.Substring(1);
                var val = attributes.GetAttribute(propName);
                // Only the file name of the document name is kept: a/b/report.pdf becomes
                // report.pdf.
                if (propertyName is "DocName")
                    val = System.IO.Path.GetFileName(val);
                if (val != null)
                {
                    // DocumentDescription holds a JSON array of details that is saved as a
                    // document-detail list rather than as a single property value.
                    if(keyProperty[propertyName].Equals(DocumentDescription))
                    {
                        try
                        {
                            IList<EAEUProperties> listEAEU = new List<EAEUProperties>();
                            listEAEU = JsonConvert.DeserializeObject<EAEUProperties[]>(val);
                            if(listEAEU != null)
                            {
                                foreach (var item in listEAEU)
                                {
                                    // Entries of kind "05" take the leaf's xlinkHref as their enum
                                    // text.
                                    if (item.AttKindEnumCode == "05")
                                    {
                                        item.AttEnumText = leafObject.xlinkHref;
                                    }
                                }

                                // Drops only entries that are both kind "99" and named
                                // node-extension; an entry matching just one condition is kept.
                                listEAEU = listEAEU.Where(item => item.AttKindEnumCode != "99" || item.AttKindName != "node-extension").ToList();
                            }

                            if (listEAEU != null)
                            {

                                // Without binaryMode, removedOnce.Add succeeds only for the first
                                // CHECKSUMM and the first CHECK_ALG, and those entries are
                                // removed. Later ones stay: [CHECKSUMM a, CHECK_ALG x, CHECKSUMM
                                // b] becomes [CHECKSUMM b].
                                bool hasBinaryMode = !string.IsNullOrEmpty(attributes.GetAttribute(BinaryMode));

                                if (!hasBinaryMode)
                                {
                                    List<string> targets = new List<string>();
                                    HashSet<string> targets2 = new HashSet<string>
                                    {
                                        Checksumm,
                                        CheckAlg
                                    };

                                    HashSet<string> removedOnce = new HashSet<string>();
                                    listEAEU = listEAEU.Where(p => !targets2.Contains(p.AttKindName) || !removedOnce.Add(p.AttKindName)).ToList();
                                }

                                LeafPropertyFunc.Invoke().SaveDocumentDetail(property, listEAEU.Cast<object>().ToList());
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad JSON value or a failed save is logged, and the remaining keys
                            // are still processed and the property saved.
                            Log.Error(ex);
                        }
                    }
                    else
                        property.SetValue(keyProperty[propertyName], val);
                }
            }
            // Saved even when no attribute was found.
            property.Save();
            // A newly created property is attached to the leaf, so the leaf row is updated to
            // record it.
            if (isSave)
            {
                leafObject.UpdateDb();
            }
        }


    }
}
