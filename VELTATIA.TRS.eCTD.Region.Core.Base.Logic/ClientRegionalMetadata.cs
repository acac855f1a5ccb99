/*
 * Implements the shared base for regional eCTD metadata handlers: it finds a submission's regional
 * metadata node group and adds, updates and deletes metadata nodes under it. Two lazy getters walk
 * the submission tree: EnvNodeGroup caches the matching metadata template group, and
 * EnvelopeNodeGroup also caches that group's envelope child. Both set MetaDataFileName, which
 * later lookups read, so one of them must run before any file-based lookup. The Add, Update and
 * Delete helpers read these getters first and then pass the cached groups to the injected Envelope
 * logic. Most public interface members here throw NotImplementedException, and some overloads with
 * extra callbacks forward to simpler ones.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Core.Base.WebObjects;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Object;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Object.RequestModel;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using static System.Linq.Enumerable;
using VELTATIA.TRS.Common.Win.IO;
using Unity;
using System.ComponentModel.Design;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Derived regional classes supply RegionName, Version and EnvelopeTemplateNodeId and override
    /// the interface members they support; the shown defaults either throw or forward.
    /// </summary>
    public abstract class ClientRegionalMetadata : IClientRegionalMetadata
    {
        /// <summary>
        /// Static, so every derived class logs through this one logger, which is named after the
        /// declaring type.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Category of the root-level child that holds all regional groups; both node-group getters
        /// match on it first.
        /// </summary>
        protected const string ROOT_CATEGORY = "REGIONAL";
        /// <summary>
        /// Category a metadata template group must carry to match RegionName and Version in the
        /// getters.
        /// </summary>
        protected const string TEMPLATE_CATEGORY = "METADATA";
        protected const string NODEGROUP_CATEGORY = "NODEGROUP";

        /// <summary>
        /// Compared with metadataKey in UpdateMetadata and UpdateMetadataTemplate to choose the
        /// branch that updates every submitted pair on one node.
        /// </summary>
        private string IS_MULTIPLE;

        /// <summary>
        /// Cache filled by EnvNodeGroup; AddMetaDataTypeTemplate and AddMetaDataTemplate pass it to
        /// AddNewNode after reading that getter.
        /// </summary>
        protected INodeGroup NodeGroup = null;
        /// <summary>
        /// Used only to resolve MetaDataFileName from a node group's template type and version.
        /// </summary>
        protected IMetaData _metaData = null;
        /// <summary>
        /// Shared by both node-group getters and read by GetMetaDataFromDatabase,
        /// AddMetaDataTypeTemplate and UpdateMetadataTypeTemplate; it stays empty until one of the
        /// getters resolves a group.
        /// </summary>
        protected string MetaDataFileName = string.Empty;

        #region Common Properties
        /// <summary>
        /// Define the region name (country name)
        /// </summary>
        protected virtual string RegionName { get; }
        /// <summary>
        /// Define the version of metadata inside Template.xml file
        /// </summary>
        protected virtual string Version { get; }
        /// <summary>
        /// Define EnvelopeTemplateNodeId
        /// </summary>
        protected virtual string EnvelopeTemplateNodeId { get; }
        /// <summary>
        /// Validate special characters
        /// </summary>
        protected virtual string Pattern
        {
            // string.Format with "{0}" returns the setting text unchanged, so the result is either
            // the configured pattern or an empty string when the key is missing or empty.
            get
            {
                return !string.IsNullOrEmpty(ConfigurationManager.AppSettings["PatternValidateSpecialChars"]) ? string.Format(@"{0}", ConfigurationManager.AppSettings["PatternValidateSpecialChars"]) : string.Empty;
            }
        }
        /// <summary>
        /// Read by both node-group getters and passed to every save, update and delete call on the
        /// Envelope logic.
        /// </summary>
        protected ISubmission Submission
        {
            get;
            set;
        }
        /// <summary>
        /// Cache filled by EnvelopeNodeGroup with the child whose template node id is
        /// EnvelopeTemplateNodeId.
        /// </summary>
        public INodeGroup _envelopeNodeGroup = null;
        /// <summary>
        /// Cache filled by EnvelopeNodeGroup with the matching metadata template group; AddMetaData
        /// passes it as the parent to AddNewNode.
        /// </summary>
        public INodeGroup _metadataNodeGroup = null;
        /// <summary>
        /// Lazily resolves the metadata template group: first REGIONAL child of the root, then its
        /// first child whose template type, version and category match and whose parent template
        /// node id is empty.
        /// </summary>
        protected virtual INodeGroup EnvNodeGroup
        {
            get
            {
                // Only a non-null result is cached, so while no match exists the search and file
                // lookup are repeated on each read.
                if (NodeGroup == null)
                {
                    // The pattern test fails when Submission is null or no REGIONAL child exists,
                    // and the result is then null.
                    NodeGroup = (Submission?.RootNodeGroup.NodeGroups.Cast<INodeGroup>()
                            .FirstOrDefault(node => node.Template.Category == ROOT_CATEGORY)) is INodeGroup n
                        ? (n.NodeGroups.Cast<INodeGroup>()
                            .FirstOrDefault(item => item.Template.Type == RegionName
                                                    && item.Template.Version == Version
                                                    && item.Template.Category == TEMPLATE_CATEGORY
                                                    && item.Template.ParentTemplateNodeID == string.Empty))
                        : null;
                    // Runs even when no group matched, in which case null type and version are
                    // passed to the file lookup.
                    MetaDataFileName = _metaData.GetMetaDataFile(NodeGroup?.Template.Type, NodeGroup?.Template.Version);
                }
                return NodeGroup;
            }
        }
        /// <summary>
        /// Resolves the same metadata template group as EnvNodeGroup, stores it in
        /// _metadataNodeGroup, and returns its child for EnvelopeTemplateNodeId, caching both.
        /// </summary>
        public virtual INodeGroup EnvelopeNodeGroup
        {
            get
            {
                if (_envelopeNodeGroup == null)
                {
                    foreach (INodeGroup item in Submission?.RootNodeGroup.NodeGroups)
                    {
                        // Every REGIONAL child of the root is examined, not only the first one as
                        // in EnvNodeGroup.
                        if (item.Template.Category == ROOT_CATEGORY)
                        {
                            foreach (INodeGroup property in item.NodeGroups)
                            {
                                if (property.Template.Type == RegionName
                                    && property.Template.Version == Version
                                    && property.Template.Category == TEMPLATE_CATEGORY
                                    && property.Template.ParentTemplateNodeID == string.Empty)
                                {
                                    string sql = EnvelopeTemplateNodeId;
                                    _metadataNodeGroup = property;
                                    // Takes element 0 of the children found by template node id;
                                    // the cast to NodeGroupCollection is needed for the indexer.
                                    _envelopeNodeGroup = ((NodeGroupCollection)(object)property.FindChildrenByTemplateNodeID(new string[] { sql }))[0];
                                    MetaDataFileName = _metaData.GetMetaDataFile(_envelopeNodeGroup?.Template.Type, _envelopeNodeGroup?.Template.Version);
                                    // This break exits only the inner loop, so the outer loop goes
                                    // on over the remaining root children.
                                    break;
                                }
                            }
                        }
                    }
                }
                return _envelopeNodeGroup;
            }
        }

        /// <summary>
        /// Unity fills this factory by property injection; EnvelopeLogic calls it once and keeps
        /// the result.
        /// </summary>
        [Dependency]
        protected virtual Func<Envelope> GetEnvelopeLogic { get; set; }
        protected virtual Envelope EnvelopeLogic
        {
            get
            {
                // Stays null when no factory was injected, and then every helper below that uses
                // EnvelopeLogic fails.
                if (_envelopeLogic == null && GetEnvelopeLogic != null)
                {
                    _envelopeLogic= GetEnvelopeLogic();
                }
                return _envelopeLogic;
            }
        }
        protected Envelope _envelopeLogic;

        /// <summary>
        /// Injected factory for the service helper; not called in the shown members.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Injected factory called on each warning check in
        /// isAllowShowWarningMessageWhenInheritMetadata, giving a new dialog logic per call.
        /// </summary>
        [Dependency]
        public Func<EditMetadataDialogLogic> GetEditMetadataDialogLogic { get; set; }
        #endregion
        /// <summary>
        /// Default yields a completed task whose result is an empty string rather than throwing.
        /// </summary>
        public virtual Task<object> Retrieve(ISubmission submission, string subset)
        {
            return Task.FromResult<object>(string.Empty);
        }
        public virtual Task<object> Retrieve(string customMetaData, string[] param)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> Add(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup)
        {
            throw new NotImplementedException();
        }

        public virtual Task<object> Add(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup, Action<ILeafObject, bool> moveMetadataLeaf)
        {
            throw new NotImplementedException();
        }

        public virtual Task<object> Update(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> Delete(IEctdApplication ectdApplication, long subId, string regionalInformation, long id)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Overload ignores moveMetadataLeaf and forwards to the four-argument Update, which throws
        /// unless a derived class overrides it.
        /// </summary>
        public virtual Task<object> Update(IEctdApplication ectdApplication, long subId, string regionalInformation, object webMetaDataNodeGroup, Action<ILeafObject, bool> moveMetadataLeaf)
        {
            return Update(ectdApplication, subId, regionalInformation, webMetaDataNodeGroup);
        }
        /// <summary>
        /// The predicate is ignored; the call forwards to the id-based Delete.
        /// </summary>
        public virtual Task<object> Delete(IEctdApplication ectdApplication, long subId, string regionalInformation, long id, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return Delete(ectdApplication, subId, regionalInformation, id);
        }
        public virtual Task<object> Delete(IEctdApplication ectdApplication, long sudId, string regionalInformation, object webMetaDataNodeGroup)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Empty by default; derived classes override it when they hold resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
        /// <summary>
        /// Returns true only when the node group exists in the regional tree, its application has
        /// at least two submissions, and the edit dialog logic agrees, given the configured warning
        /// setting.
        /// </summary>
        public virtual Task<bool> isAllowShowWarningMessageWhenInheritMetadata(ISubmission currentSubmission, long nodeGroupKey, string metaDataName)
        {
            // Only direct children of RegionalNodeGroup are searched; only the first match is used
            // below.
            var ngs = currentSubmission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>()
                .Where(ng => ng.ID == nodeGroupKey).ToList();

            // For example, an application with one submission returns false at once, without
            // reading the setting or calling the dialog logic.
            if (ngs == null || ngs.Count == 0 || ngs[0] == null || ngs[0].OwnerSubmission.Application.Submissions.Count < 2)
                return Task.FromResult(false);
            // The setting comes from the owning submission's region configuration, not the
            // application config file.
            bool showWarningMetadataModificationFromSettings = this.DoesShowMetadataModificationWarning(ngs[0].OwnerSubmission.RegionConfiguration);
            if (GetEditMetadataDialogLogic().isAllowShowWarningMessageWhenInheritMetadata(ngs[0], metaDataName, ngs[0].OwnerSubmission, showWarningMetadataModificationFromSettings))
            {
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }
        /// <summary>
        /// Reads ShowMetadataModificationWarning from the given configuration and parses it as a
        /// bool.
        /// </summary>
        public virtual bool DoesShowMetadataModificationWarning(System.Configuration.Configuration configuration)
        {
            bool showMetadataModificationWarning = false;
            // A null configuration or a missing key both give a null string here.
            string showMetadataModificationWarningStr = configuration?.AppSettings.Settings["ShowMetadataModificationWarning"]?.Value;
            // TryParse ignores case, so "True" and "true" give true, while a null string or a
            // value such as "yes" fails and leaves false.
            if (!bool.TryParse(showMetadataModificationWarningStr, out showMetadataModificationWarning))
            {
                showMetadataModificationWarning = false;//false is default when setting does not exists
            }
            return showMetadataModificationWarning;
        }
        public virtual Task<object> GetDescriptiveObjects(string region, string version)
        {
            throw new NotImplementedException();
        }
        public virtual Task<bool> CreateContentBlocks(IEctdApplication ectdApplication, long subId)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> GetChangedDocumentContentTitle(IEctdApplication ectdApplication, long subId)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> UpdateDocumentContentTitle(IEctdApplication ectdApplication, long subId)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> GetAllChangedContentBlockTitle(IEctdApplication ectdApplication, long subId)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> UpdateContentBlockTitle(IEctdApplication ectdApplication, long subId, long nodeGroupKey, string titleName, string nTitle)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> HandleJPFDApplication(ISubmission currentSubmission, string fdFilePath)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// The webMetaDataNodeGroup argument is ignored and the call forwards to the id-based
        /// Delete.
        /// </summary>
        public virtual Task<object> Delete(IEctdApplication ectdApplication, long subId, string regionalInformation, long id, object webMetaDataNodeGroup)
        {
            return Delete(ectdApplication, subId, regionalInformation, id);
        }
        public virtual Task<string> IsAllowForRemoveNonPrimaryFromGroupSubmission(IEctdApplication ectdApplication, long noneApplicationKey, ISubmission sub)
        {
            throw new NotImplementedException();
        }
        public virtual Task<bool> CheckApplcationLevel(ISubmission currentSubmission, object webMetaDataNodeGroup)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> CheckRegulatoryActivityLevel(ISubmission currentSubmission, object metadata, string oldValue)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> CheckExistedSequenceNumber(object webMetaDataNodeGroup)
        {
            throw new NotImplementedException();
        }

        public virtual Task<bool> CheckApplicationContainLeafs(ISubmission submission, string applicationNumber)
        {
            throw new NotImplementedException();
        }
        public virtual Task<bool> CheckM11FormContainsLeafs(ISubmission submission, long nodeGroupKey)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> RetrieveDraftMetadataFlag(ISubmission submission)
        {
            throw new NotImplementedException();
        }
        public virtual Task<object> UpdateDraftMetadataFlag(ISubmission submission)
        {
            throw new NotImplementedException();
        }
        public virtual Task<bool> CanUpdateMetaData(ISubmission submission, object model)
        {
            throw new NotImplementedException();
        }

        public virtual Task<bool> CanAddNewMetaData(ISubmission submission, object model)
        {
            throw new NotImplementedException();
        }

        #region Common function
        /// <summary>
        /// To Create Meta Data Envelope
        /// </summary>
        /// <param name="mdName"></param>
        /// <param name="mdValue"></param>
        /// <param name="mdVersion"></param>
        /// <param name="mdDescription"></param>
        /// <returns></returns>
        protected virtual WebMetaData CreateMetaDataEnvelope(string mdName, string mdValue, string mdVersion, string mdDescription)
        {
            // A null or empty name yields null instead of an entry, and callers that add the
            // result to a list add that null.
            if (string.IsNullOrEmpty(mdName))
            {
                return null;
            }
            return new WebMetaData()
            {
                metadataname = mdName,
                metadatavalue = mdValue,
                version = mdVersion,
                description = mdDescription
            };
        }
        /// <summary>
        /// Mapping function to get metadata as dropdown list item
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="metadataVariable"></param>
        /// <returns></returns>
        protected virtual DropDownListItemModel MappingDropDownListItemModel(WebMetaDataNodeGroup webMetaDataNodeGroup, string metadataVariable)
        {
            // Only the first entry with the given name is mapped; later duplicates are ignored.
            var model = webMetaDataNodeGroup.metadata.FirstOrDefault(x => x.metadataname == metadataVariable);
            if (model != null)
            {
                return new DropDownListItemModel()
                {
                    Name = model.metadatavalue,
                    Version = model.version,
                };
            }
            // Null when no entry has that name, so callers must check before reading Name or
            // Version.
            return null;
        }
        /// <summary>
        /// To mapping from Web to metadata
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="metadataVariable"></param>
        /// <returns></returns>
        protected virtual string MappingInputField(WebMetaDataNodeGroup webMetaDataNodeGroup, string metadataVariable)
        {
            // Same first-match lookup as the dropdown mapping, but returns only the value with
            // surrounding whitespace removed.
            var model = webMetaDataNodeGroup.metadata.FirstOrDefault(x => x.metadataname == metadataVariable);
            if (model != null)
            {
                return model.metadatavalue.Trim();
            }
            // An empty string, not null, marks a missing entry, so callers cannot tell it from a
            // submitted blank value.
            return "";
        }
        /// <summary>
        /// To return Metadata item
        /// </summary>
        /// <param name="metaDataName"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        protected virtual WebMetaDataNodeGroup GetMetaDataFromDatabase(string metaDataName, string template)
        {
            // Each visible value becomes an entry named metaDataName with an empty version and
            // description.
            Action<WebMetaDataNodeGroup, string, string, string> addMetaDataEnvelope = (ng, mdName, mdValue, mdVersion) =>
            {
                WebMetaData md = CreateMetaDataEnvelope(mdName, mdValue, mdVersion, string.Empty);
                ng.metadata.Add(md);
            };

            WebMetaDataNodeGroup webMetaDataNodeGroup = new WebMetaDataNodeGroup();
            webMetaDataNodeGroup.template = template;
            // Reads the list from MetaDataFileName, so EnvNodeGroup or EnvelopeNodeGroup must have
            // been read first or the empty default file name is used.
            CollectionBase myObject = EnvelopeLogic.GetMetaData().GetMetadataCollection(metaDataName, MetaDataFileName);

            // Source order is kept; for example three values with the second hidden give two
            // entries, the first and the third.
            foreach (IMetaData item in myObject)
            {
                if (item == null) { continue; }
                if (item.IsHidden) { continue; }
                addMetaDataEnvelope(webMetaDataNodeGroup, metaDataName, item.Value, string.Empty);
            }
            return webMetaDataNodeGroup;
        }
        /// <summary>
        /// To save metadata into TreeView
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="templateNodeId"></param>
        /// <param name="metadataKey"></param>
        /// <returns></returns>
        protected virtual WebMetaDataNodeGroup AddMetaData(WebMetaDataNodeGroup webMetaDataNodeGroup, string templateNodeId, string metadataKey)
        {
            try
            {
                // Find returns null when no entry has metadataKey, and reading its value then
                // throws into the catch below, which returns null.
                string mdValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == metadataKey).metadatavalue;
                // Reading the getter first fills _metadataNodeGroup, which the next line passes as
                // the parent to AddNewNode.
                INodeGroup envelopeNodeGroup = EnvelopeNodeGroup;
                INodeGroup ng = EnvelopeLogic.GetCommonLogic.Value.AddNewNode(_metadataNodeGroup, envelopeNodeGroup, templateNodeId, metadataKey, mdValue);
                // The new node's ID is written back so the caller can address the node in later
                // updates or deletes.
                webMetaDataNodeGroup.nodeGroupKey = ng.ID;
                return webMetaDataNodeGroup;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(AddMetaData)} thrown error", ex);
                // Any failure is logged and reported as null, so callers must check the result
                // instead of catching.
                return null;
            }
        }
        /// <summary>
        /// To save metadata into TreeView for this two metadata (lot),(variable)
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="templateNodeId"></param>
        /// <param name="metadataKey"></param>
        /// <param name="metadataKeyVersion"></param>
        /// <returns></returns>
        protected virtual WebMetaDataNodeGroup AddMetaDataTypeTemplate(WebMetaDataNodeGroup webMetaDataNodeGroup, string templateNodeId, string metadataKey, string metadataKeyVersion)
        {
            // Adds a node like AddMetaData but under EnvNodeGroup, then also saves a version
            // property on the new node.
            try
            {
                var metadata = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == metadataKey);
                // Reading EnvNodeGroup first fills NodeGroup, which the next line passes as the
                // parent.
                INodeGroup envNodeGroup = EnvNodeGroup;
                INodeGroup ng = EnvelopeLogic.GetCommonLogic.Value.AddNewNode(this.NodeGroup, envNodeGroup, templateNodeId, metadataKey, metadata.metadatavalue);
                var version = metadata?.version;
                // When the submitted entry carries no version, the latest version for that key and
                // value is taken from the metadata file.
                if (string.IsNullOrEmpty(version))
                    version = EnvelopeLogic.GetMetaData().GetLastVersionOfMetaData(metadataKey, metadata.metadatavalue, MetaDataFileName);
                // The version property named metadataKeyVersion is read from the new node's
                // properties and saved with the chosen version.
                IMetaData metaData = ((MetaDataCollection)ng.Properties).GetMetaData(metadataKeyVersion);
                EnvelopeLogic.GetCommonLogic.Value.SaveMetaData(ng, metaData, metadataKeyVersion, version, this.Submission);
                webMetaDataNodeGroup.nodeGroupKey = ng.ID;
                return webMetaDataNodeGroup;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(AddMetaDataTypeTemplate)} thrown error", ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as AddMetaData, but parented to the NodeGroup cached by EnvNodeGroup with no
        /// version step.
        /// </summary>
        protected virtual WebMetaDataNodeGroup AddMetaDataTemplate(WebMetaDataNodeGroup webMetaDataNodeGroup, string templateNodeId, string metadataKey)
        {
            try
            {
                string mdValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == metadataKey).metadatavalue;
                INodeGroup envNodeGroup = EnvNodeGroup;
                INodeGroup ng = EnvelopeLogic.GetCommonLogic.Value.AddNewNode(this.NodeGroup, envNodeGroup, templateNodeId, metadataKey, mdValue);
                webMetaDataNodeGroup.nodeGroupKey = ng.ID;
                return webMetaDataNodeGroup;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(AddMetaDataTemplate)} thrown error", ex);
                return null;
            }
        }

        /// <summary>
        /// To Update Metadata item, without body
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="metadataKey"></param>
        /// <returns></returns>
        protected virtual bool UpdateMetadata(WebMetaDataNodeGroup webMetaDataNodeGroup, string metadataKey)
        {
            try
            {
                // In this branch every submitted pair, including any SelectedValue entry, is
                // written to the single node found by nodeGroupKey.
                if (metadataKey == IS_MULTIPLE)
                {
                    // Searches under EnvelopeNodeGroup by node ID; a missing node returns false
                    // before any write.
                    INodeGroup multipleNg = EnvelopeLogic.GetMetadataNodeGroupByGroupId(EnvelopeNodeGroup, webMetaDataNodeGroup.nodeGroupKey);
                    if (multipleNg == null)
                    {
                        return false;
                    }
                    foreach (WebMetaData item in webMetaDataNodeGroup.metadata)
                    {
                        // Each update returns the node used for the next pair, so pairs are
                        // applied in list order.
                        multipleNg = EnvelopeLogic.UpdateMetadata(multipleNg, item.metadataname, item.metadatavalue, this.Submission);
                    }
                    return true;
                }
                INodeGroup ng = EnvelopeNodeGroup;
                // Both metadataKey and a SelectedValue entry must be present; a missing one throws
                // into the catch and gives false.
                string mdValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == metadataKey).metadatavalue;
                string versionValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == "SelectedValue").metadatavalue;
                // The node is located by key and the SelectedValue value, not by nodeGroupKey as
                // in the branch above.
                ng = EnvelopeLogic.GetMetadataNodeGroup(ng, metadataKey, versionValue);
                if (ng == null)
                {
                    return false;
                }
                ng = EnvelopeLogic.UpdateMetadata(ng, metadataKey, mdValue, this.Submission);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateMetadata)} thrown error", ex);
            }
            return false;
        }

        /// <summary>
        /// To Update Metadata item, without body for this types (lot),(variable)
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="metadataKey"></param>
        /// <param name="metadataKeyVersion"></param>
        /// <param name="templateNodeId"></param>
        /// <returns></returns>
        protected virtual bool UpdateMetadataTypeTemplate(WebMetaDataNodeGroup webMetaDataNodeGroup, string metadataKey, string metadataKeyVersion, string templateNodeId)
        {
            try
            {

                // Unlike UpdateMetadataTemplate, the node is located through the descriptive
                // object's name rather than the raw SelectedValue.
                INodeGroup ng = this.EnvNodeGroup;
                var metadata = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == metadataKey);
                var selectValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == "SelectedValue");

                // Element 0 of the template node's children must exist; this only confirms the
                // template node is present and its value is not used further.
                INodeGroup templateNode = ((NodeGroupCollection)(object)ng.FindChildrenByTemplateNodeID(new string[] { templateNodeId }))[0];
                if (templateNode == null)
                {
                    return false;
                }
                // Descriptive entries for metadataKey are loaded at the version carried by the
                // SelectedValue entry.
                ArrayList array = EnvelopeLogic.GetMetaData().GetDescriptiveMetaData(metadataKey, MetaDataFileName, selectValue.version);
                // The SelectedValue text is matched to a description, and that entry's Name is
                // what identifies the node.
                DescriptiveObject desObj = array.Cast<DescriptiveObject>().FirstOrDefault(t => t.Description == selectValue.metadatavalue);
                if (desObj == null)
                {
                    return false;
                }

                ng = EnvelopeLogic.GetMetadataNodeGroup(ng, metadataKey, desObj.Name);
                if (ng == null)
                {
                    return false;
                }
                // The version property is written before the value; both writes use metadata, so a
                // missing metadataKey entry throws into the catch.
                EnvelopeLogic.UpdateMetadata(ng, metadataKeyVersion, metadata.version, this.Submission);
                ng = EnvelopeLogic.UpdateMetadata(ng, metadataKey, metadata.metadatavalue, this.Submission);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateMetadataTypeTemplate)} thrown error", ex);
            }
            return false;
        }
        /// <summary>
        /// To Update Metadata item, without body
        /// </summary>
        /// <param name="webMetaDataNodeGroup"></param>
        /// <param name="metadataKey"></param>
        /// <returns></returns>
        protected virtual bool UpdateMetadataTemplate(WebMetaDataNodeGroup webMetaDataNodeGroup, string metadataKey)
        {
            // Mirrors UpdateMetadata but searches under EnvNodeGroup instead of EnvelopeNodeGroup.
            try
            {
                if (metadataKey == IS_MULTIPLE)
                {
                    // Node lookup by nodeGroupKey is scoped to the template group from
                    // EnvNodeGroup.
                    INodeGroup multipleNg = EnvelopeLogic.GetMetadataNodeGroupByGroupId(EnvNodeGroup, webMetaDataNodeGroup.nodeGroupKey);
                    if (multipleNg == null)
                    {
                        return false;
                    }
                    foreach (WebMetaData item in webMetaDataNodeGroup.metadata)
                    {
                        multipleNg = EnvelopeLogic.UpdateMetadata(multipleNg, item.metadataname, item.metadatavalue, this.Submission);
                    }
                    return true;
                }
                INodeGroup ng = EnvNodeGroup;
                string mdValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == metadataKey).metadatavalue;
                string versionValue = webMetaDataNodeGroup.metadata.Find(x => x.metadataname == "SelectedValue").metadatavalue;
                // As in UpdateMetadata, the SelectedValue value and metadataKey together select
                // the node to change.
                ng = EnvelopeLogic.GetMetadataNodeGroup(ng, metadataKey, versionValue);
                if (ng == null)
                {
                    return false;
                }
                ng = EnvelopeLogic.UpdateMetadata(ng, metadataKey, mdValue, this.Submission);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateMetadataTemplate)} thrown error", ex);
            }
            return false;
        }
        /// <summary>
        /// To Delete a metadata from node
        /// </summary>
        /// <param name="nodeGroupID"></param>
        /// <returns></returns>
        protected virtual bool DeleteMetadata(long nodeGroupID)
        {
            // Has no try block, so exceptions from the lookup or the delete reach the caller.
            var outcome = false;
            // The node is searched by ID under EnvelopeNodeGroup; the getter is read again in the
            // delete call.
            INodeGroup ng = EnvelopeLogic.GetMetadataNodeGroupByGroupId(EnvelopeNodeGroup, nodeGroupID);
            // Only the first property's value is passed to the delete before the loop breaks, so
            // the result is true when the node has any property and false when it has none.
            foreach (IMetaData item in ng.Properties)
            {
                EnvelopeLogic.DeleteDataFromList(this.Submission, EnvelopeNodeGroup, ng, item.Value);
                outcome = true;
                break;
            }
            return outcome;
        }
        /// <summary>
        /// To Delete a metadata from node wzith Metadata Template
        /// </summary>
        /// <param name="nodeGroupID"></param>
        /// <returns></returns>
        protected virtual bool DeleteMetadataTemplate(long nodeGroupID)
        {
            // Same as DeleteMetadata, but the node is found and deleted under EnvNodeGroup.
            var outcome = false;
            INodeGroup ng = EnvelopeLogic.GetMetadataNodeGroupByGroupId(EnvNodeGroup, nodeGroupID);
            // As above, only the first property's value is used, and a node with no properties
            // gives false without any delete call.
            foreach (IMetaData item in ng.Properties)
            {
                EnvelopeLogic.DeleteDataFromList(this.Submission, EnvNodeGroup, ng, item.Value);
                outcome = true;
                break;
            }
            return outcome;
        }
        #endregion
    }
}
