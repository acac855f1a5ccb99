/*
 * Builds and saves regional eCTD metadata node groups for a submission. It creates child node
 * groups under an envelope node group from a METADATA template, attaches metadata items to their
 * Properties collection, persists them through IWCFObject InsertDb or UpdateDb, and audits each
 * creation or change. Collaborators are supplied by Unity property injection. MetadataVariable,
 * which supplies sort orders and metadata names, must be injected before most methods can run.
 * Subclasses supply RegionName and TemplateNodeIdEnv, which drive envelope lookup and the reuse of
 * submission identifiers across sequences. Other helpers copy values from regional XML into
 * metadata, read edit privileges from an XML file and answer existence checks.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using log4net;
using Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class CommonLogic
    {

        /// <summary>
        /// The logger is resolved in CommonLogic's own initializer, so log entries are named after
        /// CommonLogic even when a subclass writes them.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The base returns null. GetSubmissionIdentifier compares it, ignoring case, with
        /// Template.Type to find the previous submission's envelope, so a subclass must override it
        /// for that lookup to match.
        /// </summary>
        protected virtual string RegionName { get; }
        /// <summary>
        /// AddNewNodes stamps this value onto the metadata it creates, so it must be set before
        /// that call. It defaults to an empty string.
        /// </summary>
        public string MetaDataFileName { get => _metaDataFileName; set => _metaDataFileName = value; }

        /// <summary>
        /// This category marks the regional root groups under a submission's RootNodeGroup.
        /// </summary>
        protected const string ROOT_CATEGORY = "REGIONAL";
        /// <summary>
        /// This category marks envelope and metadata node group templates. The same value is passed
        /// to GetEctdTemplate when new groups are built.
        /// </summary>
        protected const string TEMPLATE_CATEGORY = "METADATA";
        private string _metaDataFileName = string.Empty;
        /// <summary>
        /// This is the template node id of the child that holds the Identifier metadata. It is null
        /// unless a subclass overrides it.
        /// </summary>
        protected virtual string TemplateNodeIdEnv { get; }

        /// <summary>
        /// Unity fills these properties after construction. Each Func builds a fresh object on
        /// every call, while each Lazy resolves once, on first access to Value.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }
        [Dependency]
        public Lazy<IEctdTemplate> CreateEctdTemplate { get; set; }
        [Dependency]
        public Lazy<IMetadataVariable> MetadataVariableLazy { get; set; }
        [Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }
        /// <summary>
        /// The arguments are the owning node group, the metadata name, the value and the sort
        /// order, in that order.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaData4Params { get; set; }
        [Dependency]
        public Lazy<ITemplateNodeId> TemplateNodeIdLazy { get; set; }
        /// <summary>
        /// This is null when the Lazy was not injected. Callers dereference it without checking.
        /// </summary>
        public IMetadataVariable MetadataVariable => MetadataVariableLazy?.Value;

        public ITemplateNodeId TemplateNodeId => TemplateNodeIdLazy?.Value;

        /// <summary>
        /// Each access calls the GetServiceHelper factory again rather than caching the service.
        /// </summary>
        public IAuditTrailManager AuditTrailService => GetServiceHelper().AuditTrailService;

        /// <summary>
        /// The result depends on the sort order of the last child in collection order, not the
        /// largest one. FindChildrenByTemplateNodeID must return a NodeGroupCollection, because
        /// another type becomes null here and Count then throws.
        /// </summary>
        public virtual double GetNewSortOrderForMultipleValues(string templateNodeId, INodeGroup ng, long order)
        {
            double sortOrder = 0;
            var childrens = ng.FindChildrenByTemplateNodeID(templateNodeId) as NodeGroupCollection;
            if (childrens.Count == 0)
            {
                sortOrder = order;
            }
            else
            {
                // A child with no sort order counts as 0.
                sortOrder = childrens[childrens.Count - 1].DataModel.SortOrder.GetValueOrDefault();
                // The multiplication by 1 changes nothing. For example, a last child at 10 with
                // order 5 gives (10+5+1)/2 = 8, and order 6 gives 8.5.
                sortOrder = ((sortOrder + order + 1) * 1) / 2;
            }
            return sortOrder;
        }

        /// <summary>
        /// Sort order of a new child of the node group that holds the metadata: the metadata's own
        /// order when no child holds it yet, else halfway between the last child that holds it and
        /// the next order.
        /// </summary>
        public virtual double GetNewSortOrder(INodeGroup nodeGroup, string metadataName)
        {
            // This is the metadata's configured order, which is used directly when no sibling
            // holds the metadata yet.
            long order = MetadataVariable.GetMetadataSortOrder(metadataName);
            // Only direct children are checked. A child counts when its Properties contain the
            // metadata under this name.
            var holders = nodeGroup.NodeGroups.Cast<INodeGroup>()
                .Where(ng => (ng.Properties as MetaDataCollection)?.GetMetaData(metadataName) != null)
                .ToList();
            if (holders.Count == 0)
            {
                return order;
            }
            // Here the largest sibling sort order is used. For example, a maximum of 4 with order
            // 3 gives (4+3+1)/2 = 4.
            return (holders.Max(ng => ng.SortOrder) + order + 1) / 2;
        }

        public virtual string GetValidationString(string validationResourceId)
        {
            string validate = string.Empty;
            // The resource id is looked up through the resource service, and the text is returned
            // unchanged.
            validate = GetServiceHelper().ResourceService.GetString(validationResourceId);
            return validate;
        }

        /// <summary>
        /// Rights come from MetadataPrivileges.xml in the application base directory, read again on
        /// every call. The default is false.
        /// </summary>
        public virtual bool CanEditMetadata(string region, string name)
        {
            string filename = Common.Win.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MetadataPrivileges.xml");

            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(filename);
            }
            catch
            {
                // A missing or unreadable file denies editing rather than failing.
                return false;
            }

            // The region is inserted into the XPath as an element name. When no such element
            // exists, the method falls through to false.
            XmlNode rootNode = doc.SelectSingleNode($"/MetadataPrivileges/{region}");

            if (rootNode != null)
            {
                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    // A child grants rights only when it is an enable element, its name attribute
                    // matches the metadata name and its value attribute is "true". All three are
                    // compared through StringHelper.Equals with the same flags.
                    if (Common.Utility.Helper.StringHelper.Equals(node.Name, "enable", true, true, true)
                        && Common.Utility.Helper.StringHelper.Equals(node.Attributes.GetNamedItem("name").Value, name, true, true, true)
                        && Common.Utility.Helper.StringHelper.Equals(node.Attributes.GetNamedItem("value").Value, "true", true, true, true))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Creates a METADATA child under destEnvelopeNodeGroup holding one metadata entry and, if
        /// inherited, an is-inherited flag. The new group is saved and audited. On any failure the
        /// error is logged and rethrown to the caller.
        /// </summary>
        public virtual INodeGroup AddNewNode(INodeGroup nodeGroup, INodeGroup destEnvelopeNodeGroup, string templateNodeId, string metadataKey, string metadataValue, bool inherited = false, bool isRelated = false)
        {
            INodeGroup newNodeGroup = null;
            try
            {
                newNodeGroup = CreateNodeGroup();

                // This order applies to the metadata item itself, not to the new node group.
                long metadataSortOrder = MetadataVariable.GetMetadataSortOrder(metadataKey);
                // The template is resolved under the source nodeGroup's template, while the new
                // group is attached to destEnvelopeNodeGroup.
                var ectdTemplate = CreateEctdTemplate.Value.GetEctdTemplate(TEMPLATE_CATEGORY, templateNodeId, nodeGroup.Template);
                newNodeGroup.Template = ectdTemplate;
                newNodeGroup.ParentGroup = destEnvelopeNodeGroup;
                newNodeGroup.OwnerSubmission = destEnvelopeNodeGroup.OwnerSubmission;
                newNodeGroup.ParentTemplateNodeID = templateNodeId;
                // Related nodes go directly after the destination's last child. Others get their
                // position from MetadataVariable.
                if (isRelated)
                {
                    newNodeGroup.SortOrder = destEnvelopeNodeGroup.LastChildSortOrder + 1;
                }
                else
                {
                    // This cast requires the injected MetadataVariable to be the concrete
                    // Common.Region type. Any other type makes the cast null, and the call throws
                    // into the catch below.
                    newNodeGroup.SortOrder = (MetadataVariable as Common.Region.Core.Base.Logic.MetadataVariable).GetNewNodeGroupSortOrder(destEnvelopeNodeGroup, templateNodeId);
                }

                // The metadata file is chosen by the source template's type and version.
                string metaDataFile = CreateMetaData()
                                       .GetMetaDataFile(nodeGroup.Template.Type, nodeGroup.Template.Version);
                IMetaData metaData = CreateMetaData4Params(newNodeGroup, metadataKey, metadataValue, metadataSortOrder);

                metaData.MetaDataFile = metaDataFile;
                (newNodeGroup.Properties as MetaDataCollection).Add(metaData);

                if (inherited)
                {
                    // The inherited flag is sorted directly after the metadata it marks.
                    IMetaData metaData2 = CreateMetaData4Params(newNodeGroup, MetadataVariable.MetaDataIsInherited, "true", metadataSortOrder + 1);
                    (newNodeGroup.Properties as MetaDataCollection).Add(metaData2);
                }
                (destEnvelopeNodeGroup.NodeGroups as NodeGroupCollection).Add(newNodeGroup);
                (newNodeGroup as IWCFObject<EctdNodegroup>).InsertDb();

                // The audit entry is filed under the source nodeGroup's submission. It is queued
                // asynchronously after the insert.
                AuditTrailService.AuditAsync(new TrsHistory(nodeGroup.OwnerSubmission.ID,
                     (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Created.2", metadataValue, metadataKey));

            }
            catch (Exception ex)
            {
                // The error is logged and rethrown with `throw`, which keeps the original stack
                // trace for the caller.
                _log.Error("AddNewNode thrown error", ex);
                throw;
            }

            return newNodeGroup;
        }

        /// <summary>
        /// Adds an empty child node of the template node under the parent, saved; the parent node
        /// group builds it. A region with its own node templates overrides this.
        /// </summary>
        public virtual INodeGroup AddNewNode(INodeGroup parentNodeGroup, string templateNodeId, double? sortOrder = null)
        {
            return parentNodeGroup.AddNewChildNode(templateNodeId, sortOrder);
        }


        /// <summary>
        /// This method does what AddNewNode does, but the envelope builds the group, the metadata
        /// file comes from MetaDataFileName, auditing is synchronous and there is no catch, so
        /// every exception reaches the caller.
        /// </summary>
        public virtual INodeGroup AddNewNodes(INodeGroup envelopNg, string templateNodeId, string metadataVariableName, string newValue, long order, bool isRelated = false)
        {
            var newNg = envelopNg.CreateNodeGroup();
            var ectdTemplate = CreateEctdTemplate.Value.GetEctdTemplate(TEMPLATE_CATEGORY, templateNodeId, envelopNg.Template);
            newNg.Template = ectdTemplate;
            newNg.ParentGroup = envelopNg;
            newNg.OwnerSubmission = envelopNg.OwnerSubmission;
            newNg.ParentTemplateNodeID = templateNodeId;
            if (isRelated)
            {
                newNg.SortOrder = envelopNg.LastChildSortOrder + 1;
            }
            else
            {
                newNg.SortOrder = (MetadataVariable as Common.Region.Core.Base.Logic.MetadataVariable).GetNewNodeGroupSortOrder(envelopNg, templateNodeId);
            }
            var mdNew = CreateMetaData4Params(newNg, metadataVariableName, newValue, order);
            // If MetaDataFileName was never set, this stays an empty string.
            mdNew.MetaDataFile = _metaDataFileName;
            (newNg.Properties as MetaDataCollection).Add(mdNew);
            (envelopNg.NodeGroups as NodeGroupCollection).Add(newNg);
            (newNg as IWCFObject<EctdNodegroup>).InsertDb();
            // The synchronous Audit runs after InsertDb, so an audit failure surfaces only after
            // the group is already saved.
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(envelopNg.OwnerSubmission.ID, (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA,
                 "AuditTrail.SubmissionMetadata.Created.2", newValue, metadataVariableName));
            return newNg;
        }

        /// <summary>
        /// An existing item is updated only when its value changes, and a missing item is created
        /// only for a non-empty value. Errors are logged and swallowed, so the caller cannot tell
        /// whether the save happened.
        /// </summary>
        public virtual void SaveMetaData(INodeGroup nodeGroupEnvelope, IMetaData metaData, string metadataKey, string metadataValue, ISubmission submission)
        {
            try
            {
                // This order is computed on every path but is used only when a new item is
                // created.
                long metadataSortOrder = MetadataVariable.GetMetadataSortOrder(metadataKey);
                if (metaData != null)
                {
                    // The comparison is ordinal and case-sensitive. For example, "abc" to "ABC"
                    // counts as a change and is saved and audited.
                    if (!string.Equals(metaData.Value, metadataValue)) // Upzate Event, when data has been changed
                    {
                        string originalValue = metaData.Value;
                        // A null or empty new value overwrites the existing one here. Only the
                        // create path rejects empty values.
                        metaData.Value = metadataValue;                        
                        (metaData as IWCFObject<EctdMetadata>).UpdateDb();

                        AuditTrailService.AuditAsync(new TrsHistory(submission.ID,
                              (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Modified.3", metadataKey, originalValue, metadataValue));
                    }
                }
                else
                {
                    // With no existing item and an empty value, nothing is written or audited.
                    if (!string.IsNullOrEmpty(metadataValue)) // New add
                    {
                        metaData = CreateMetaData4Params(nodeGroupEnvelope, metadataKey, metadataValue, metadataSortOrder);
                        (metaData as IWCFObject<EctdMetadata>).InsertDb();
                        
                        // The new item is added to the in-memory Properties after the insert, so
                        // later GetMetaData lookups on this group find it.
                        AuditTrailService.AuditAsync(new TrsHistory(submission.ID,
                              (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Created.2", metadataValue, metadataKey));

                        (nodeGroupEnvelope.Properties as MetaDataCollection).Add(metaData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed here, which covers a null MetadataVariable, a failed insert
                // or update, and a null submission.
                _log.Error("SaveMetaData thrown error", ex);
            }

        }

        /// <summary>
        /// Save metadata info
        /// </summary>
        /// <param name="metadataValue">metadataValue will set as empty string if has no input</param>
        public virtual void SaveMetaDataAllowNullData(INodeGroup nodeGroupEnvelope, IMetaData metaData, string metadataKey, string metadataValue, ISubmission submission)
        {
            // This follows SaveMetaData, with two differences: the change check ignores case, and
            // creation happens even for a null or empty value.
            try
            {
                long metadataSortOrder = MetadataVariable.GetMetadataSortOrder(metadataKey);
                if (metaData != null)
                {
                    // Because the comparison ignores case, "abc" to "ABC" is not a change, and the
                    // stored casing is kept.
                    if (!string.Equals(metaData.Value, metadataValue, StringComparison.InvariantCultureIgnoreCase)) // Upzate Event, when data has been changed
                    {
                        string originalValue = metaData.Value;
                        metaData.Value = metadataValue;                        
                        (metaData as IWCFObject<EctdMetadata>).UpdateDb();

                        AuditTrailService.AuditAsync(new TrsHistory(submission.ID,
                                  (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Modified.3", metadataKey, originalValue, metadataValue));
                    }
                }
                else
                {
                    // An item is created and audited even when metadataValue is null or empty.
                    metaData = CreateMetaData4Params(nodeGroupEnvelope, metadataKey, metadataValue, metadataSortOrder);
                    (metaData as IWCFObject<EctdMetadata>).InsertDb();

                    AuditTrailService.AuditAsync(new TrsHistory(submission.ID,
                          (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Created.2", metadataValue, metadataKey));
                    (nodeGroupEnvelope.Properties as MetaDataCollection).Add(metaData);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, as in SaveMetaData.
                _log.Error("SaveMetaDataAllowNullData thrown error", ex);
            }

        }
        /// <summary>
        /// This returns the first regional child whose template matches the submission's region and
        /// the regional group's version, uses the METADATA category and has no parent template
        /// node. It returns null when nothing matches or there is no regional group.
        /// </summary>
        public virtual INodeGroup GetEnvelopeNodeGroup(ISubmission submission)
        {
            if (submission == null) throw new ArgumentNullException("submission");
            if (submission.RegionalNodeGroup != null)
            {
                foreach (INodeGroup node in submission.RegionalNodeGroup.NodeGroups)
                {
                    if (node.Template.Type == submission.Region
                            && node.Template.Version == submission.RegionalNodeGroup.Template.Version
                            && node.Template.Category == TEMPLATE_CATEGORY
                            && string.IsNullOrEmpty(node.Template.ParentTemplateNodeID))
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///  Loop for single value metadata elements and save them to Database 
        /// </summary>
        public virtual void SaveSingleFieldMetadata(INodeGroup envelopeNodeGroup, IXmlDocument regionalXmlDocument, ISubmission submission, Dictionary<string, string> mdElementDic, Dictionary<string, string> mdAttrDic, string sequenceNumer = null)
        {
            // Each key is a metadata name, and each value is the path read from the regional
            // document's root element.
            foreach (var mdField in mdElementDic)
            {
                // When there is no root element, the value is null and the field is skipped.
                string value = regionalXmlDocument.DocumentElement?.GetTextValue(mdField.Value);
                if (mdField.Key == sequenceNumer && string.IsNullOrEmpty(value))
                {
                    // When the XML lacks the sequence-number field, the submission's own number is
                    // used, padded to four digits. For example, 7 becomes "0007". It stays null
                    // when there is no owner submission.
                    value = envelopeNodeGroup.OwnerSubmission?.SequenceNumber.ToString("0000");
                }
                var metaDataByKey = (envelopeNodeGroup.Properties as MetaDataCollection).GetMetaData(mdField.Key);
                // An empty value leaves any stored metadata untouched rather than clearing it.
                if (!string.IsNullOrEmpty(value))
                {
                    SaveMetaData(envelopeNodeGroup, metaDataByKey, mdField.Key, value, submission);
                }
            }
            foreach (var attr in mdAttrDic)
            {
                // Each attribute dictionary value is an XPath evaluated on the underlying XML
                // node.
                var attrValue = regionalXmlDocument.DocumentElement?.Handle?.SelectSingleNode(attr.Value);
                if (attrValue != null && !string.IsNullOrEmpty(attrValue.Value))
                {
                    // The existing item is passed as null, so SaveMetaData takes its create path
                    // for every non-empty attribute value.
                    SaveMetaData(envelopeNodeGroup, null, attr.Key, attrValue.Value, submission);
                }
            }
        }

        /// <summary>
        /// Save metadata version info
        /// </summary>
        /// <param name="mdDic">Key: metadata Name; Value.Item1: metadata Value; Value.Item2: metadata matched version</param>
        public virtual void SaveMetadataVersion(INodeGroup envelopeNodeGroup, ISubmission submission, string metadataFileName, IMetaData mdInstance, Dictionary<string, Tuple<string, string>> mdDic)
        {
            // For each entry, the version whose name matches Item1 is looked up and stored under
            // the metadata name given in Item2.
            foreach (var mdField in mdDic)
            {
                var metadataVersionValue = GetMetadataLatestVersion(mdField.Key, mdField.Value.Item1, metadataFileName, mdInstance);
                if (!string.IsNullOrEmpty(metadataVersionValue))
                {
                    // Passing null makes every found version a new metadata item. Values with no
                    // matching version are skipped.
                    SaveMetaData(envelopeNodeGroup, null, mdField.Value.Item2, metadataVersionValue, submission);
                }
            }
        }

        /// <summary>
        /// This returns the Version of the first descriptive entry whose Name equals mdValue
        /// exactly. It returns an empty string when there is no match or on any error.
        /// </summary>
        public virtual string GetMetadataLatestVersion(string mdName, string mdValue, string metadataFileName, IMetaData mdInstance)
        {
            string metadataVersion = string.Empty;

            try
            {
                ArrayList mdList = new ArrayList();
                // Entries are read through reflection, so each item must expose public Name and
                // Version properties.
                mdList = mdInstance.GetDescriptiveMetaData(mdName, metadataFileName, true);

                foreach (var listItem in mdList)
                {
                    var actData = listItem.GetType().GetProperty("Name").GetValue(listItem, null).ToString();
                    if (actData == mdValue)
                    {
                        metadataVersion = listItem.GetType().GetProperty("Version").GetValue(listItem, null).ToString();
                        // Only the first match counts, even if later entries have the same name.
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the empty default is returned.
                _log.Error("GetMetadataLatestVersion throw an exception", ex);
            }
            return metadataVersion;
        }

        /// <summary>
        /// This adds or updates one metadata item on ng and returns ng for chaining. Without
        /// insertDb, an existing item's value is left unchanged, and only new items are added in
        /// memory.
        /// </summary>
        public virtual INodeGroup AddProperty(INodeGroup ng, string metadataName, string metaDataValue, bool insertDb)
        {
            // When the group is null or the name or value is empty, the group is returned
            // untouched.
            if ((ng == null) || string.IsNullOrEmpty(metadataName) || string.IsNullOrEmpty(metaDataValue))
            {
                return ng;
            }

            var metaDataItem = (ng.Properties as MetaDataCollection).GetMetaData(metadataName);
            bool isMetaDataItemExists = (metaDataItem != null);

            if (!isMetaDataItemExists) // they are not existed in nodegroup
            {
                // When the factory is not injected, this yields null, and a null item is then
                // added or inserted.
                metaDataItem = CreateMetaData4Params?.Invoke(ng, metadataName, metaDataValue, MetadataVariable.GetMetadataSortOrder(metadataName));
            }

            // Database writes and audits happen only with insertDb. A new item is inserted, and an
            // existing one is updated only when its value differs by ordinal comparison.
            if (insertDb)
            {
                if (!isMetaDataItemExists)
                {
                    (metaDataItem as IWCFObject<EctdMetadata>).InsertDb();
                    GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(ng.OwnerSubmission.ID,
                            (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Created.2", metaDataValue, metadataName
                            ));
                }
                else
                {
                    // The old value is captured before the overwrite so the audit can record both
                    // values.
                    string orginalvalue = metaDataItem.Value;
                    if (metaDataItem.Value != metaDataValue)
                    {
                        metaDataItem.Value = metaDataValue;
                        (metaDataItem as IWCFObject<EctdMetadata>).UpdateDb();
                        GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(ng.OwnerSubmission.ID,
                               (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA, "AuditTrail.SubmissionMetadata.Modified.3", metadataName, orginalvalue, metaDataValue
                               ));
                    }
                }
            }

            // Only newly created items are added to the collection. Existing ones are already in
            // it.
            if (!isMetaDataItemExists)
            {
                (ng.Properties as MetaDataCollection).Add(metaDataItem);
            }

            return ng;
        }

        public virtual string GetRandomIdentifier()
        {
            // The GUID is formatted as 36 characters, with hyphens.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Resolution runs in this order: the group's own identifier, then the identifier of the
        /// previous submission's envelope, then a new GUID or null.
        /// </summary>
        public virtual string GetSubmissionIdentifier(INodeGroup nodeGroup, string existedIdentifier, bool isImport)
        {
            // This reads the Identifier property of the first TemplateNodeIdEnv child of a group,
            // or returns null when there is none.
            Func<INodeGroup, string> GetMetaDataValue = regionalNG => regionalNG.FindChildrenByTemplateNodeID(TemplateNodeIdEnv)
                .Cast<INodeGroup>()
                .Select<INodeGroup, string>(ng => ng.SelectSinglePropertyValue(MetadataVariable.Identifier))
                .FirstOrDefault();

            var result = GetMetaDataValue(nodeGroup);
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            IEnumerable<ISubmission> submissions;
            try
            {
                // Any failure while reaching the application's submissions switches to the
                // fallback below.
                submissions = nodeGroup.OwnerSubmission.Application.Submissions.Cast<ISubmission>();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // During import, a supplied identifier is kept. Otherwise a new GUID is generated.
                if (!string.IsNullOrEmpty(existedIdentifier) && isImport)
                {
                    return existedIdentifier;
                }
                else
                {
                    return GetRandomIdentifier();
                }
            }


            // This takes the first submission in collection order with a lower sequence number,
            // which need not be the closest one.
            var previousSubmission = submissions
                .Where(s => s.SequenceNumber < nodeGroup.OwnerSubmission.SequenceNumber)
                .FirstOrDefault();
            if (previousSubmission == null)
            {
                return GetRandomIdentifier();
            }
            // Without an earlier submission, or when it belongs to another region, the identifier
            // starts fresh.
            if (previousSubmission.Region != nodeGroup.OwnerSubmission?.Region)
            {
                return GetRandomIdentifier();
            }
            StringComparer strCmp = StringComparer.InvariantCultureIgnoreCase;
            // The envelope is searched among the children of the REGIONAL roots. Type must equal
            // RegionName and Category must be METADATA, both ignoring case, and there must be no
            // parent template node.
            INodeGroup envelope = previousSubmission.RootNodeGroup.NodeGroups
                                    .Cast<INodeGroup>()
                                    .Where(ngRoot => ngRoot.Template.Category == ROOT_CATEGORY)
                                    .SelectMany(ngRoot => ngRoot.NodeGroups.Cast<INodeGroup>())
                                    .Where(ng => strCmp.Equals(ng.Template.Type, RegionName)
                                                && strCmp.Equals(ng.Template.Category, TEMPLATE_CATEGORY)
                                                && string.IsNullOrEmpty(ng.Template.ParentTemplateNodeID))
                                    .FirstOrDefault();
            // When the previous submission has no matching envelope, the result is null rather
            // than a new GUID.
            if (envelope == null)
            {
                return null;
            }
            // The previous sequence's identifier is reused so that sequences share it.
            result = GetMetaDataValue(envelope);
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            else
            {
                // A new GUID is issued only when the envelope's owner has the same sequence number
                // as the current submission. Otherwise the result is null.
                return envelope.OwnerSubmission.SequenceNumber == nodeGroup.OwnerSubmission.SequenceNumber
                    ? GetRandomIdentifier() : null;
            }
        }


        public virtual IMetaData GetMetaDataByName(IEnumerable<INodeGroup> nodeGroups, string metadataName)
        {
            // This returns the first visible item with a non-empty value that matches the name
            // exactly, across all groups in the given order, or null.
            return nodeGroups.SelectMany(t => t.Properties.Cast<IMetaData>())
                            .FirstOrDefault(t => t.Name == metadataName && !t.IsHidden && !string.IsNullOrEmpty(t.Value));
        }

        public virtual bool IsMetaDataExists(INodeGroup nodeGroup, string mdName)
        {
            bool exists = false;
            // A null group or one with no properties counts as not existing.
            if (nodeGroup == null || nodeGroup.Properties.Count == 0) return false;
            IMetaData metadata = null;
            // Properties of any other collection type also count as not existing.
            MetaDataCollection env = nodeGroup.Properties as MetaDataCollection;
            if (env != null)
            {
                metadata = env.GetMetaData(mdName);
                if (metadata != null && !string.IsNullOrEmpty(metadata.Value))
                {
                    exists = true;
                }
            }
            return exists;
        }

        /// <summary>
        /// true: same nodegroup contains same value with templateNodeId and metadataKey; 
        /// false: no same value exist with templateNodeId and metadataKey
        /// </summary>
        public virtual bool IsMetadataValueExists(INodeGroup currentEnvelope, string templateNodeId, string metadataKey, string metadataValue)
        {
            // Only children created from templateNodeId are checked, and each is checked by the
            // value it holds for metadataKey.
            foreach (INodeGroup childNg in currentEnvelope.FindChildrenByTemplateNodeID(templateNodeId))
            {
                var lifecyclephase = (childNg.Properties as MetaDataCollection).GetMetaDataValue(metadataKey);
                // The comparison is culture-aware and case-sensitive. A null metadataValue matches
                // a child that lacks the key, because two nulls compare equal.
                if (string.Equals(lifecyclephase, metadataValue,StringComparison.InvariantCulture)) return true;
            }
            return false;
        }

        /// <summary>
        /// This creates one new child group for each field dictionary. It is not virtual, so
        /// subclasses cannot replace it.
        /// </summary>
        public void SaveMultipleFieldMetadata(INodeGroup parentNodeGroup, string templateNodeId, List<Dictionary<string, string>> mdsFields)
        {
            foreach (var mdsField in mdsFields)
            {
                var newNg = parentNodeGroup.CreateNodeGroup();
                var ectdTemplate = CreateEctdTemplate.Value.GetEctdTemplate(TEMPLATE_CATEGORY, templateNodeId, parentNodeGroup.Template);
                newNg.Template = ectdTemplate;
                newNg.ParentGroup = parentNodeGroup;
                newNg.OwnerSubmission = parentNodeGroup.OwnerSubmission;
                newNg.ParentTemplateNodeID = templateNodeId;
                // The sort order is computed before the group is attached, so later iterations see
                // the groups added earlier.
                newNg.SortOrder = (MetadataVariable as Common.Region.Core.Base.Logic.MetadataVariable).GetNewNodeGroupSortOrder(parentNodeGroup, templateNodeId);
                string metaDataFile = CreateMetaData().GetMetaDataFile(parentNodeGroup.Template.Type, parentNodeGroup.Template.Version);

                // A dictionary with only null values, or an empty one, produces no group: it is
                // neither attached nor saved.
                bool emptyvalue = mdsField.All(e => e.Value == null);
                if (!emptyvalue)
                {
                    foreach (var mds in mdsField)
                    {
                        // Null values are skipped, but empty strings are stored.
                        if (mds.Value == null)
                        {
                            continue;
                        }
                        long metadataSortOrder = MetadataVariable.GetMetadataSortOrder(mds.Key);
                        IMetaData metaData = CreateMetaData4Params(newNg, mds.Key, mds.Value, metadataSortOrder);

                        metaData.MetaDataFile = metaDataFile;
                        (newNg.Properties as MetaDataCollection).Add(metaData);

                        // Each value is audited synchronously before the group is inserted, so a
                        // failed insert still leaves its audit entries.
                        GetServiceHelper().AuditTrailService.Audit(new TrsHistory(
                            parentNodeGroup.OwnerSubmission.ID,
                            (int)AUDIT_ACTION_TYPE.AUDIT_ACTION_CLASS_MODIFYMETA,
                            "AuditTrail.SubmissionMetadata.Created.2", mds.Value, mds.Key));
                    }
                    (parentNodeGroup.NodeGroups as NodeGroupCollection).Add(newNg);
                    (newNg as IWCFObject<EctdNodegroup>).InsertDb();
                }
            }
        }
    }
}
