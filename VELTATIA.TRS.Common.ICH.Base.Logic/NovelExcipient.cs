/*
 * Manages novel excipient entries and excipient detail entries held as child node groups of a
 * submission's template tree. GetNovelExcipients reads novel excipients back from the child node
 * groups that match TemplateNodeIds. The CreateNovelExcipients overloads build new child node
 * groups with name and folder metadata, insert them into the database and attach them to the
 * parent. CreateExcipient does the same for excipient entries under a module 3 parent. Node
 * groups, metadata, templates and helpers all come from factory delegates that Unity injects
 * through the Dependency properties, so those must be resolved before any method runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// Class for Novel Excipients
    /// </summary>
    public class NovelExcipient : INovelExcipient
    {
        // ReSharper disable once ReSharperInspectionSeverity
        // ReSharper disable once NotExternalized
        private const string InvalidMetaDataErrorMsg = "Only special characters other than non-supported XML characters are allowed.";
        /// <summary>
        /// Backs TypeICH. When it is null or empty, the userName overload of CreateNovelExcipients
        /// looks templates up by the parent template's own type.
        /// </summary>
        private string _typeICH;
        /// <summary>
        /// Gets templateNodeIds.
        /// </summary>
        public string[] TemplateNodeIds
        {
            // Builds a new one-element array on each call, so callers may alter the result without
            // touching this instance. Every lookup and creation loop in this class iterates it
            // through an instance obtained from NovelExcipientInstance.
            get
            {
                var results = new List<string>()
                {
                    _templateNodeId.IchM32A3
                };
                return results.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets FolderName
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets Tag
        /// </summary>
        public object Tag
        {
            // GetNovelExcipients stores the source node group here, which links each returned
            // excipient to its stored data.
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        public string TypeICH
        {
            get
            {
                return _typeICH;
            }
            set
            {
                _typeICH = value;
            }
        }

        /// <summary>
        /// Gives access to the template manager, used by CreateExcipient, and the audit trail
        /// service, used by CreateNovelExcipients. It is resolved lazily on first use.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Factory for new instances from a name and folder name, used by GetNovelExcipients and by
        /// the metadata import path.
        /// </summary>
        [Dependency]
        public Func<string,string, INovelExcipient> CreateNovelExcipient { get; set; }

        /// <summary>
        /// Creates one metadata entry for a node group from a metadata name, a value and a numeric
        /// position.
        /// </summary>
        [Dependency]
        // ReSharper disable once StyleCop.SA1201
        // ReSharper disable once StyleCop.SA1207
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetadataWith4Params { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.Helper.GlobalCommon> CreateGlobalCommon { get; set; }

        /// <summary>
        /// Supplies the instance whose TemplateNodeIds decide which child node groups count as
        /// novel excipients.
        /// </summary>
        [Dependency]
        // ReSharper disable once StyleCop.SA1201
        // ReSharper disable once StyleCop.SA1207
        public Func<INovelExcipient> NovelExcipientInstance { get; set; }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }

        [Dependency]
        // ReSharper disable once StyleCop.SA1201
        // ReSharper disable once StyleCop.SA1207
        public Lazy<ITemplateNodeId> TemplateNodeId { get; set; }

        // ReSharper disable once InconsistentNaming
        private readonly TemplateNodeId _templateNodeId = new TemplateNodeId();
        // ReSharper disable once InconsistentNaming
        private readonly MetadataVariable _metadataVariable = new MetadataVariable();

        // ReSharper disable once InconsistentNaming
        private object _tag = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="NovelExcipient"/> class.
        /// </summary>
        [InjectionConstructor]
        public NovelExcipient()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NovelExcipient"/> class.
        /// </summary>
        /// <param name="name">Name of novel excipient</param>
        public NovelExcipient(string name) : this(name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NovelExcipient"/> class.
        /// </summary>
        /// <param name="name">Name of novel excipient</param>
        /// <param name="folderName">FolderName of novel excipient</param>
        public NovelExcipient(string name, string folderName)
        {
            // Null arguments become empty strings, so Name and FolderName are never null after
            // this constructor runs. The parameterless injection constructor leaves them null.
            if (name == null)
            {
                name = string.Empty;
            }

            if (folderName == null)
            {
                folderName = string.Empty;
            }

            this.Name = name;
            this.FolderName = folderName;
        }

        /// <summary>
        /// Get FolderName By Href
        /// </summary>
        /// <param name="href">Href value</param>
        /// <returns>Returns FolderName</returns>
        public virtual string GetFolderNameByHref(string href)
        {
            // Blank input yields null, the same result as an href without the prefix.
            if (StringHelper.IsNullOrEmpty(href, true))
            {
                return null;
            }

            var longFileNamePrefix = string.Empty;

            var prefixFormats = new string[]
            {
                "m3/32-body-data/32a-app/32a3-excip-"
            };

            // The first prefix found wins, and its end marks where the folder segment starts.
            var prefixStartPosition = -1;
            foreach (string prefix in prefixFormats)
            {
                prefixStartPosition = href.IndexOf(prefix);
                if (prefixStartPosition >= 0)
                {
                    longFileNamePrefix = prefix;
                    break;
                }
            }

            if (prefixStartPosition == -1)
            {
                return null;
            }

            // Example: "m3/32-body-data/32a-app/32a3-excip-abc/doc.pdf" leaves "abc/doc.pdf",
            // which splits into "abc" and "doc.pdf", so "abc" is returned. Text with no slash
            // after the prefix yields fewer than two parts, and the method returns null.
            prefixStartPosition += longFileNamePrefix.Length;
            var splitHref = href.Substring(prefixStartPosition).Split('/');
            if (splitHref == null || splitHref.Length < 2)
            {
                return null;
            }

            return splitHref[0];
        }

        /// <summary>
        /// Gets novel excipients.
        /// </summary>
        /// <param name="ichNodeGroup">module M1 national nodegroup</param>
        /// <returns>list novel excipients</returns>
        public virtual INovelExcipient[] GetNovelExcipients(INodeGroup ichNodeGroup)
        {
            // Collects the child node groups whose template node id matches one of the template
            // node ids, then turns each one with a metadata collection into an excipient. Groups
            // whose Properties is not a MetaDataCollection are skipped silently.
            INodeGroup[] nodeGroups = ichNodeGroup.GetNodeGroups(NovelExcipientInstance().TemplateNodeIds);
            List<INovelExcipient> novelExcipients = new List<INovelExcipient>(nodeGroups.Length);
            foreach (INodeGroup nodeGroup in nodeGroups)
            {
                var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
                if (metaDataCollection != null)
                {
                    string name = metaDataCollection.GetMetaDataValue(_metadataVariable.NovelExcipient);
                    string folderName = metaDataCollection.GetMetaDataValue(_metadataVariable.NovelExcipientMetadataFolderName);
                    if (name == null)
                    {
                        name = string.Empty;
                    }

                    // A folder name made only of white space is treated as missing and stored as
                    // empty. A null name, by contrast, only becomes empty.
                    if (StringHelper.IsNullOrEmpty(folderName, true))
                    {
                        folderName = string.Empty;
                    }

                    // Names are compared with the case-sensitive == operator, so when several node
                    // groups share a name, only the first one found is returned.
                    if (novelExcipients.Any(x => x.Name == name))
                    {
                        continue;
                    }

                    INovelExcipient novelExcipient = this.CreateNovelExcipient(name, folderName);
                    novelExcipient.Tag = nodeGroup;
                    novelExcipients.Add(novelExcipient);
                }
            }

            return novelExcipients.ToArray();
        }

        /// <summary>
        /// Create novel excipients.
        /// </summary>
        /// <param name="novelExcipients">new novel excipients</param>
        /// <param name="ichNodeGroup">module M1 national nodegroup</param>
        public virtual void CreateNovelExcipients(string[] novelExcipients, INodeGroup ichNodeGroup)
        {
            // Every name gets one new node group per template node id. This overload does not
            // check for duplicates, stores only the name metadata and writes no audit entry.
            foreach (string novelExcipient in novelExcipients)
            {
                foreach (string TemplateNodeIdValue in NovelExcipientInstance().TemplateNodeIds)
                {
                    INodeGroup nodeGroup = CreateNodeGroup();
                    nodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    nodeGroup.ParentGroup = ichNodeGroup;
                    nodeGroup.DataModel.ParentTemplateNodeId = TemplateNodeIdValue;

                    IEctdTemplate templateData = ichNodeGroup.Template;
                    // FirstOrDefault leaves the template null when no template matches the
                    // parent's type, version and node id.
                    nodeGroup.Template = CreateEctdTemplate().GetEctdTemplates(templateData.Type, templateData.Version, TemplateNodeIdValue).FirstOrDefault();
                    // Places the new group after the parent's current last child.
                    nodeGroup.DataModel.SortOrder = ichNodeGroup.LastChildSortOrder + 1;

                    var properties = nodeGroup.Properties as MetaDataCollection;
                    if (properties != null)
                    {
                        properties.Add(this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.NovelExcipient, novelExcipient, 1));
                    }

                    nodeGroup.Properties = properties;

                    // The group is written to the database before it joins the parent's in-memory
                    // collection. RefreshRelation then runs on the parent.
                    nodeGroup.InsertDb();
                    var nodeGroupCollection = ichNodeGroup.NodeGroups as NodeGroupCollection;
                    if (nodeGroupCollection != null)
                    {
                        nodeGroupCollection.Add(nodeGroup);
                    }

                    ichNodeGroup.NodeGroups = nodeGroupCollection;

                    nodeGroup.ParentGroup.RefreshRelation();
                }
            }
        }

        /// <summary>
        /// Create novel excipients.
        /// </summary>
        /// <param name="novelExcipients">new novel excipients</param>
        /// <param name="ichNodeGroup">module M1 national nodegroup</param>
        public virtual void CreateNovelExcipients(INovelExcipient[] novelExcipients, INodeGroup ichNodeGroup)
        {
            this.CreateNovelExcipients(novelExcipients, ichNodeGroup, null);
        }

        /// <summary>
        /// Create novel excipients.
        /// </summary>
        /// <param name="novelExcipients">new novel excipients</param>
        /// <param name="ichNodeGroup">module M1 national nodegroup</param>
        public virtual void CreateNovelExcipients(INovelExcipient[] novelExcipients, INodeGroup ichNodeGroup, string userName)
        {
            // An excipient that IsNovelExcipientExists reports as present is skipped. That check
            // may also rewrite or add the stored folder name as a side effect.
            foreach (INovelExcipient novelExcipient in novelExcipients)
            {
                if (this.IsNovelExcipientExists(novelExcipient, ichNodeGroup))
                {
                    continue;
                }

                foreach (string TemplateNodeIdValue in NovelExcipientInstance().TemplateNodeIds)
                {
                    INodeGroup nodeGroup = CreateNodeGroup();
                    nodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    nodeGroup.ParentGroup = ichNodeGroup;
                    nodeGroup.ParentTemplateNodeID = TemplateNodeIdValue;

                    IEctdTemplate templateData = ichNodeGroup.Template;
                    // A non-empty TypeICH overrides the parent template's type, while the version
                    // still comes from the parent template.
                    string type = string.IsNullOrEmpty(this.TypeICH) ? templateData.Type : this.TypeICH;
                    nodeGroup.Template = CreateEctdTemplate().GetEctdTemplates(type, templateData.Version, TemplateNodeIdValue).FirstOrDefault();
                    nodeGroup.SortOrder = ichNodeGroup.LastChildSortOrder + 1;
                    // Copies the submission key and parent key from the parent's data model, so
                    // the inserted row points at the parent.
                    nodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                    nodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                    var properties = nodeGroup.Properties as MetaDataCollection;
                    if (properties != null)
                    {
                        // Stores the name, the folder name and an inheritance flag of "true" as
                        // the new group's metadata.
                        properties.Add(this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.NovelExcipient, novelExcipient.Name, 1));
                        properties.Add(this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.NovelExcipientMetadataFolderName, novelExcipient.FolderName, 2));
                        properties.Add(this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.MetaDataIsInherited, "true", 2));
                    }

                    nodeGroup.Properties = properties;

                    nodeGroup.InsertDb();
                    string newMetadataName = string.Format("'{0}','{1}'", _metadataVariable.NovelExcipient, _metadataVariable.NovelExcipientMetadataFolderName);
                    string newMetadataValue = string.Format("'{0}','{1}'' in '{2}", novelExcipient.Name, novelExcipient.FolderName, nodeGroup.ParentTemplateNodeID);
                    // The audit entry is written only when a user name is supplied. It happens
                    // after InsertDb, so if auditing fails the exception is logged and swallowed,
                    // and the inserted group remains and is still attached to the parent.
                    if (!string.IsNullOrEmpty(userName))
                    {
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

                    ichNodeGroup.NodeGroups = nodeGroupCollection;

                    nodeGroup.ParentGroup.RefreshRelation();
                }
            }
        }

        /// <summary>
        /// Is novel excipient exist ?
        /// </summary>
        /// <param name="newNovelExcipient">new novel excipient</param>
        /// <param name="ichNodeGroup">module M1 national nodegroup</param>
        /// <returns>True if novel excipient is exist, otherwise, False</returns>
        public virtual bool IsNovelExcipientExists(INovelExcipient newNovelExcipient, INodeGroup ichNodeGroup)
        {
            // Scans every matching child group and updates each one whose name matches, rather
            // than stopping at the first match. It returns true if any name matched.
            INodeGroup[] nodeGroups = ichNodeGroup.GetNodeGroups(NovelExcipientInstance().TemplateNodeIds);
            bool returnValue = false;
            foreach (INodeGroup nodeGroup in nodeGroups)
            {
                // Groups owned by a submission with a higher sequence number than the parent's
                // owner are ignored. Example: with a parent in sequence 3, a group from sequence 5
                // is skipped and a group from sequence 2 is checked.
                if (ichNodeGroup.OwnerSubmission.SequenceNumber < nodeGroup.OwnerSubmission.SequenceNumber)
                {
                    continue;
                }

                var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
                if (metaDataCollection != null)
                {
                    IMetaData novelExcipient = metaDataCollection.GetMetaData(_metadataVariable.NovelExcipient);
                    IMetaData novelExcipientMetadataFolderName = metaDataCollection.GetMetaData(_metadataVariable.NovelExcipientMetadataFolderName);
                    if (novelExcipient == null)
                    {
                        continue;
                    }

                    // On a name match there are three cases. A matching folder returns true at
                    // once with no write. A different stored folder is overwritten with the new
                    // one. A missing folder entry is created at position Properties.Count + 1 and
                    // inserted.
                    if (StringHelper.Equals(novelExcipient.Value, newNovelExcipient.Name, true, true, true))
                    {
                        if (novelExcipientMetadataFolderName != null && StringHelper.Equals(novelExcipientMetadataFolderName.Value, newNovelExcipient.FolderName, true, true, true))
                        {
                            return true;
                        }
                        else if (novelExcipientMetadataFolderName != null)
                        {
                            // update the folder name to the submission's version
                            novelExcipientMetadataFolderName.Value = newNovelExcipient.FolderName;
                            novelExcipientMetadataFolderName.UpdateDb();
                        }
                        else
                        {
                            // insert the folder name into the submission's version
                            var metaDataCollection2 = nodeGroup.Properties as MetaDataCollection;
                            novelExcipientMetadataFolderName = this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.NovelExcipientMetadataFolderName, newNovelExcipient.FolderName, nodeGroup.Properties.Count + 1);
                            metaDataCollection2.Add(novelExcipientMetadataFolderName);
                            novelExcipientMetadataFolderName.InsertDb();
                        }

                        // Persists the group after its folder metadata has been updated or
                        // inserted. The early return above skips this step because nothing
                        // changed.
                        nodeGroup.UpdateDb();

                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Create excipient.
        /// </summary>
        /// <param name="product">product</param>
        /// <param name="excipients">excipient names</param>
        /// <param name="ng32p">module m3 nodegroup 32p</param>
        public virtual void CreateExcipient(Hashtable product, string[] excipients, INodeGroup ng32p)
        {
            // A null parent makes the call a no-op.
            if (ng32p == null)
            {
                return;
            }

            // Holds the folder names assigned during this call, so two excipients in one batch
            // never get the same folder name.
            System.Collections.ArrayList excipFolders = new System.Collections.ArrayList();
            foreach (var excipient in excipients)
            {
                if (StringHelper.IsNullOrEmpty(excipient, true))
                {
                    continue;
                }

                // Skips names that already exist among the parent's excipient detail children.
                // Names added earlier in this call count too, because each new group joins
                // ng32p.NodeGroups at the end of its iteration.
                if (this.IsExcipientExists(ng32p, excipient))
                {
                    continue;
                }

                INodeGroup nodeGroup = CreateNodeGroup();
                nodeGroup.OwnerSubmission = ng32p.OwnerSubmission;
                nodeGroup.ParentGroup = ng32p;
                nodeGroup.DataModel.ParentTemplateNodeId = TemplateNodeId.Value.IchM32P4;

                IEctdTemplate templateData = ng32p.Template;

                EctdTemplateCollection templates = new EctdTemplateCollection();

                // Takes the first template with the parent's type and version and the IchM32P4
                // parent node id. If none matches, Template stays unset.
                foreach (IEctdTemplate item in GetServiceHelper.Value.TemplateManager.GetAllEctdTemplates())
                {
                    if (item.Type == templateData.Type && item.Version == templateData.Version && item.ParentTemplateNodeID == TemplateNodeId.Value.IchM32P4)
                    {
                        nodeGroup.Template = item;
                        break;
                    }
                }

                nodeGroup.DataModel.SortOrder = ng32p.LastChildSortOrder + 1;
                // An invalid name returns from the whole method, not just this iteration.
                // Excipients later in the array are not processed, and groups inserted before this
                // point stay in place.
                if (!this.IsMetadataValid(excipient, "Validate.Metadata"))
                {
                    return;
                }

                // The product table must hold a value under the Product metadata name. A missing
                // key returns null from the Hashtable, and ToString then throws.
                string product_Value = product[_metadataVariable.Product].ToString();
                // An empty result means another excipient in this batch already received the same
                // formatted folder name. The empty name is stored but not recorded in
                // excipFolders.
                string excipientFolderName = this.GetExcipientFolderName(excipient, excipFolders);
                if (excipientFolderName.Length > 0)
                {
                    excipFolders.Add(excipientFolderName);
                }

                // Creates a new collection holding the excipient, product and folder name metadata
                // at positions 1 to 3.
                MetaDataCollection properties = new MetaDataCollection
                {
                    this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.Excipient, excipient.Trim(), 1),
                    this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.Product, product_Value.Trim(), 2),
                    this.CreateMetadataWith4Params(nodeGroup, _metadataVariable.ExcipientMetadataFolderName, excipientFolderName, 3)
                };

                nodeGroup.Properties = properties;

                nodeGroup.InsertDb();

                (ng32p.NodeGroups as NodeGroupCollection).Add(nodeGroup);
            }
        }

        /// <summary>
        /// Reads the disallowed characters configured under resourceId from GlobalCommon and passes
        /// them with the input to Validator.
        /// </summary>
        private bool IsMetadataValid(string inputValue, string resourceId)
        {
            string invalidChars = this.CreateGlobalCommon().GetValidationString(resourceId);
            bool isValid = new Validator().IsValid(inputValue, invalidChars);
            if (isValid)
            {
                return true;
            }

            return false;
        }

        private string GetExcipientFolderName(string excipient, System.Collections.ArrayList excipFolders)
        {
            // Formats the trimmed name with a length argument of 64. An exact, case-sensitive
            // match with a folder already used in this batch yields an empty string instead.
            // Example: two different names that format to the same title leave the second with no
            // folder name.
            string newFolderNameWithSuffix = CreateGlobalCommon().FormatTitle(excipient.Trim(), 64);
            foreach (string folderName in excipFolders)
            {
                if (newFolderNameWithSuffix.Equals(folderName))
                {
                    return string.Empty;
                }
            }

            return newFolderNameWithSuffix;
        }

        /// <summary>
        /// Only children whose template's parent node id equals IchM32P4 are compared. A child
        /// without excipient metadata is compared as an empty string.
        /// </summary>
        private bool IsExcipientExists(INodeGroup ng32p, string newExcipientName)
        {
            bool isExist = false;
            foreach (INodeGroup ng32pExcipDetail in ng32p.NodeGroups)
            {
                if (!Equals(ng32pExcipDetail.Template.ParentTemplateNodeID, TemplateNodeId.Value.IchM32P4))
                {
                    continue;
                }

                IMetaData excipientMetadata = (ng32pExcipDetail.Properties as MetaDataCollection).GetMetaData(this._metadataVariable.Excipient);
                string excipientValue = excipientMetadata != null ? excipientMetadata.Value : string.Empty;
                if (StringHelper.Equals(newExcipientName, excipientValue, true, true, true))
                {
                    isExist = true;
                    break;
                }
            }

            return isExist;
        }

        /// <summary>
        /// Gets novel excipient folder name.
        /// </summary>
        /// <param name="novel">novel excipient name</param>
        /// <param name="ichNodeGroup">module M1 national nodegroup</param>
        /// <returns>novel excipient folder name</returns>
        public string GetNovelExcipientFolderName(string novel, INodeGroup ichNodeGroup)
        {
            // Applies the same formatting as GetExcipientFolderName, but checks it against the
            // folder names of the novel excipients already stored under ichNodeGroup. A collision
            // returns an empty string.
            string newFolderNameWithSuffix = CreateGlobalCommon().FormatTitle(novel.Trim(), 64);
            INovelExcipient[] novelExcipients = this.GetNovelExcipients(ichNodeGroup);
            foreach (INovelExcipient novelExcipient in novelExcipients)
            {
                if (novelExcipient.FolderName.Equals(newFolderNameWithSuffix))
                {
                    return string.Empty;
                }
            }

            return newFolderNameWithSuffix;
        }

        /// <summary>
        /// Builds an excipient from imported metadata. Invalid input or any exception is logged and
        /// yields null, so callers must check for null.
        /// </summary>
        INovelExcipient INovelExcipient.CreateNovelExcipient(MetaDataGroupAckInfo metaDataInfo, ISubmission submission)
        {
            /* example of a valid metadata info
               <Group Name="Novel Excipient">
                    <String MappingName="NovelExcipient"><![CDATA[]]></String>
                    <String MappingName="NovelExcipientMetadataFolderName"><![CDATA[]]></String>
               </Group>
            */
            try
            {
                // validate metadata (NovelExcipient metadata name is required, no invalid chars allowed)
                bool isValid = metaDataInfo.Validate(new List<string>() { "NovelExcipient" }, new List<string>() { "NovelExcipientMetadataFolderName" }, InvalidMetaDataErrorMsg);
                // Validation requires the NovelExcipient entry and treats the folder name entry as
                // optional. Any error text that Validate sets is logged before the method returns
                // null.
                if (!isValid)
                {
                    if (!string.IsNullOrEmpty(metaDataInfo.Error))
                    {
                        Log.Error(metaDataInfo.Error);
                    }

                    return null;
                }

                // get NovelExcipient
                string novelExcipientValue = GetMetaDataValue(metaDataInfo, "NovelExcipient");

                // get folder name, defaulting to the NovelExcipient value
                string novelExcipientFolderName = GetMetaDataValue(metaDataInfo, "NovelExcipientMetadataFolderName");
                // Example: a name of "X" with no folder entry, or an empty one, produces an
                // excipient whose folder name is also "X".
                if (string.IsNullOrEmpty(novelExcipientFolderName))
                {
                    novelExcipientFolderName = novelExcipientValue;
                }

                return CreateNovelExcipient(novelExcipientValue, novelExcipientFolderName);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Takes the first entry with the given mapping name. It returns the entry's value only
        /// when its Status is true, and returns null otherwise or when no entry exists.
        /// </summary>
        private string GetMetaDataValue(MetaDataGroupAckInfo metaDataInfo, string metaDataName)
        {
            var foundMetaData = metaDataInfo.MetaData.Where(md => md.MappingName == metaDataName).FirstOrDefault();
            return foundMetaData != null && foundMetaData.Status ? foundMetaData.Value : null;
        }

        /// <summary>
        /// One logger is shared by all instances and named after this class, which reflection finds
        /// from the static initializer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
