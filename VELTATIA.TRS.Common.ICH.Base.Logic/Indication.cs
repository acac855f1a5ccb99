using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// ICH indication: a metadata node group under the ICH node group for each of the clinical
    /// efficacy summary (m2.7.3) and the efficacy and safety study reports (m5.3.5), holding the
    /// indication name and its folder name.
    /// </summary>
    public class Indication : IIndication
    {
        private readonly TemplateNodeId _templateNodeId = new TemplateNodeId();
        private readonly MetadataVariable _metadataVariable = new MetadataVariable();

        /// <summary>
        /// Gets the template node ids whose node groups carry an indication.
        /// </summary>
        public string[] TemplateNodeIds
        {
            get
            {
                return new[] { _templateNodeId.IchM273, _templateNodeId.IchM535 };
            }
        }

        public string Name { get; set; }

        public string FolderName { get; set; }

        /// <summary>
        /// The node group an indication was read from.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// ICH template type used instead of the parent's when set.
        /// </summary>
        public string TypeICH { get; set; }

        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<string, string, IIndication> CreateIndication { get; set; }

        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetadataWith4Params { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.Helper.GlobalCommon> CreateGlobalCommon { get; set; }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }

        [InjectionConstructor]
        public Indication()
        {
        }

        public Indication(string name) : this(name, null)
        {
        }

        /// <summary>
        /// Null name or folder name become empty, so comparisons never meet null.
        /// </summary>
        public Indication(string name, string folderName)
        {
            Name = name ?? string.Empty;
            FolderName = folderName ?? string.Empty;
        }

        /// <summary>
        /// Indications of the ICH node group, one per name: the first node group with a name wins.
        /// </summary>
        public virtual IIndication[] GetIndications(INodeGroup ichNodeGroup)
        {
            var indications = new List<IIndication>();
            foreach (INodeGroup nodeGroup in ichNodeGroup.GetNodeGroups(TemplateNodeIds))
            {
                var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
                if (metaDataCollection == null)
                {
                    continue;
                }

                string name = metaDataCollection.GetMetaDataValue(_metadataVariable.Indication) ?? string.Empty;
                string folderName = metaDataCollection.GetMetaDataValue(_metadataVariable.IndicationMetadataFolderName);
                if (StringHelper.IsNullOrEmpty(folderName, true))
                {
                    folderName = string.Empty;
                }

                if (indications.Any(x => x.Name == name))
                {
                    continue;
                }

                IIndication indication = CreateIndication(name, folderName);
                indication.Tag = nodeGroup;
                indications.Add(indication);
            }

            return indications.ToArray();
        }

        /// <summary>
        /// Names of the indications of the ICH node group, as strings.
        /// </summary>
        public virtual ArrayList GetListIndications(INodeGroup ichNodeGroup)
        {
            return new ArrayList(GetIndications(ichNodeGroup).Select(x => x.Name).ToArray());
        }

        /// <summary>
        /// Indication folder of a link into the efficacy and safety study reports (m5.3.5): the
        /// segment after "535-rep-effic-safety-stud/", when a file follows it; otherwise null.
        /// </summary>
        public virtual string GetFolderNameByHref(string href)
        {
            const string prefix = "m5/53-clin-stud-rep/535-rep-effic-safety-stud/";
            if (StringHelper.IsNullOrEmpty(href, true))
            {
                return null;
            }

            int start = href.IndexOf(prefix, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }

            var parts = href.Substring(start + prefix.Length).Split('/');
            return parts.Length < 2 ? null : parts[0];
        }

        public virtual void CreateIndications(IIndication[] indications, INodeGroup ichNodeGroup)
        {
            CreateIndications(indications, ichNodeGroup, null);
        }

        /// <summary>
        /// Adds a node group under each indication template node for every indication not yet in
        /// the ICH node group; an audit entry is written only when a user name is given.
        /// </summary>
        public virtual void CreateIndications(IIndication[] indications, INodeGroup ichNodeGroup, string userName)
        {
            foreach (IIndication indication in indications)
            {
                if (IsIndicationExists(indication, ichNodeGroup))
                {
                    continue;
                }

                foreach (string templateNodeId in TemplateNodeIds)
                {
                    INodeGroup nodeGroup = CreateNodeGroup();
                    nodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    nodeGroup.ParentGroup = ichNodeGroup;
                    nodeGroup.ParentTemplateNodeID = templateNodeId;

                    IEctdTemplate templateData = ichNodeGroup.Template;
                    string type = string.IsNullOrEmpty(TypeICH) ? templateData.Type : TypeICH;
                    nodeGroup.Template = CreateEctdTemplate().GetEctdTemplates(type, templateData.Version, templateNodeId).FirstOrDefault();
                    nodeGroup.SortOrder = ichNodeGroup.LastChildSortOrder + 1;
                    nodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                    nodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                    var properties = nodeGroup.Properties as MetaDataCollection;
                    if (properties != null)
                    {
                        properties.Add(CreateMetadataWith4Params(nodeGroup, _metadataVariable.Indication, indication.Name, 1));
                        properties.Add(CreateMetadataWith4Params(nodeGroup, _metadataVariable.IndicationMetadataFolderName, indication.FolderName, 2));
                        properties.Add(CreateMetadataWith4Params(nodeGroup, _metadataVariable.MetaDataIsInherited, "true", 2));
                    }

                    nodeGroup.Properties = properties;
                    nodeGroup.InsertDb();

                    if (!string.IsNullOrEmpty(userName))
                    {
                        string newMetadataName = string.Format("'{0}','{1}'", _metadataVariable.Indication, _metadataVariable.IndicationMetadataFolderName);
                        string newMetadataValue = string.Format("'{0}','{1}'' in '{2}", indication.Name, indication.FolderName, nodeGroup.ParentTemplateNodeID);
                        try
                        {
                            GetServiceHelper.Value.AuditTrailService.Audit(new AuditTrail.Base.TrsHistory(userName, ichNodeGroup.DataModel.SubmissionKey, 6, "AuditTrail.SubmissionMetadata.Created.2", newMetadataValue, newMetadataName));
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Unable to save audit trail for Metadata: " + newMetadataName + " - value: " + newMetadataValue, ex);
                        }
                    }

                    var nodeGroupCollection = ichNodeGroup.NodeGroups as NodeGroupCollection;
                    if (nodeGroupCollection != null)
                    {
                        nodeGroupCollection.Add(nodeGroup);
                    }

                    nodeGroup.ParentGroup.RefreshRelation();
                }
            }
        }

        /// <summary>
        /// True when an indication of the same name (ignoring case) exists in this or an earlier
        /// sequence; a stored folder name that differs is brought to the new one.
        /// </summary>
        public virtual bool IsIndicationExists(IIndication newIndication, INodeGroup ichNodeGroup)
        {
            bool exists = false;
            foreach (INodeGroup nodeGroup in ichNodeGroup.GetNodeGroups(TemplateNodeIds))
            {
                if (ichNodeGroup.OwnerSubmission.SequenceNumber < nodeGroup.OwnerSubmission.SequenceNumber)
                {
                    continue;
                }

                var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
                IMetaData indication = metaDataCollection?.GetMetaData(_metadataVariable.Indication);
                if (indication == null || !StringHelper.Equals(indication.Value, newIndication.Name, true, true, true))
                {
                    continue;
                }

                IMetaData folderName = metaDataCollection.GetMetaData(_metadataVariable.IndicationMetadataFolderName);
                if (folderName != null && StringHelper.Equals(folderName.Value, newIndication.FolderName, true, true, true))
                {
                    return true;
                }

                if (folderName != null)
                {
                    folderName.Value = newIndication.FolderName;
                    folderName.UpdateDb();
                }
                else
                {
                    folderName = CreateMetadataWith4Params(nodeGroup, _metadataVariable.IndicationMetadataFolderName, newIndication.FolderName, nodeGroup.Properties.Count + 1);
                    metaDataCollection.Add(folderName);
                    folderName.InsertDb();
                }

                nodeGroup.UpdateDb();
                exists = true;
            }

            return exists;
        }

        /// <summary>
        /// Folder name for a new indication: its formatted title (at most 64 characters), or empty
        /// when an indication of the ICH node group already uses that folder name.
        /// </summary>
        public virtual string GetIndicationFolderName(string indication, INodeGroup ichNodeGroup)
        {
            string folderName = CreateGlobalCommon().FormatTitle(indication.Trim(), 64);
            if (GetIndications(ichNodeGroup).Any(x => x.FolderName.Equals(folderName)))
            {
                return string.Empty;
            }

            return folderName;
        }

        /// <summary>
        /// First folder of the target folder's template node whose indication equals the title
        /// (ignoring case and surrounding blanks) and which can hold documents; otherwise null.
        /// </summary>
        public virtual IFolderObject GetIndicationFolder(ISubmission submission, IFolderObject targetFolder, string indicationTitle)
        {
            if (StringHelper.IsNullOrEmpty(indicationTitle, true))
            {
                return null;
            }

            foreach (IFolderObject folder in submission.FindFolders(targetFolder.TemplateNodeID))
            {
                var metaDataCollection = folder.NodeGroup?.Properties as MetaDataCollection;
                string indication = metaDataCollection?.GetMetaDataValue(_metadataVariable.Indication);
                if (indication != null && string.Compare(indication.Trim(), indicationTitle.Trim(), true) == 0 && folder.CanHaveLeaf)
                {
                    return folder;
                }
            }

            return null;
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
