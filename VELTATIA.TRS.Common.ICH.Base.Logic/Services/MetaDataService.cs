/*
 * Provides ICH and EAEU metadata lookups for a submission. It finds the metadata XML files by
 * Region and Version and turns their elements into name/value objects. It also scans node-group
 * collections and groups each qualifying node group's metadata values into one inner list per node
 * group. A node group qualifies by template type, template version and parent template node, so
 * most Load methods need Version set before they are called. Load32AProduct also records in the
 * shared dicNodeGroupId which node group produced each entry, and Dispose clears the injected
 * dependencies, so it must be the last call.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.ICH.Base.Interface.Services;
using VELTATIA.TRS.Common.Integration.Core;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Base.Logic.Services
{
    /// <summary>
    /// Dependencies arrive through Unity property injection. An instance built with new instead of
    /// being resolved from a container has null dependency properties, and any method that reads
    /// them throws NullReferenceException.
    /// </summary>
    public class MetaDataService : IMetaDataService, IDisposable
    {
        public ILog _log = LogManager.GetLogger(typeof(MetaDataService));
        /// <summary>
        /// Defaults to "ICH". Together with Version it selects the file that MetaDataFileName and
        /// EAEUMetaDataFileName ask for, and it is virtual so a derived service can return another
        /// region.
        /// </summary>
        public virtual string Region { get; set; } = "ICH";

        /// <summary>
        /// Maps a position in the list last returned by Load32AProduct to the ID of the node group
        /// that produced it. Only that method writes it, and it clears it first, so the map
        /// describes the most recent call only.
        /// </summary>
        public Dictionary<Int32, Int64> dicNodeGroupId = new Dictionary<int, long>();

        /// <summary>
        /// Lazy defers resolving each dependency until its Value is first read, so a missing
        /// registration shows up at first use rather than when the service is built.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Lazy<IMetadataVariable> GetMetadataVariable { get; set; }

        [Dependency]
        public Lazy<IMetaData> GetMetaDataObject { get; set; }

        [Dependency]
        public Lazy<ITemplateNodeId> GetTemplateNodeId { get; set; }

        [Dependency]
        public Func<NodeGroupCollection> CreateNodeGroupCollection { get; set; }

        [Dependency]
        public Func<ISubstance> CreateSubstance { get; set; }

        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaData4Params { get; set; }

        [Dependency]
        public Func<INodeGroup, string, string, long, string, IMetaData> CreateMetaData5Params { get; set; }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        /// <summary>
        /// String used to find metadata xml for each region
        /// </summary>
        public virtual string Version { get; set; }

        /// <summary>
        /// Marks the parameterless constructor as the one Unity calls; all other state comes from
        /// the injected properties and the field initializers.
        /// </summary>
        [InjectionConstructor]
        public MetaDataService() { }

        public virtual string MetaDataFileName()
        {
            // Reading Value resolves the metadata object on first use. Region and Version are
            // passed as they stand, so an unset Version reaches the lookup as null.
            return this.GetMetaDataObject.Value.GetMetaDataFile(Region, Version);
        }

        public virtual string EAEUMetaDataFileName()
        {
            // Same lookup as MetaDataFileName but for the EAEU file, with the same Region and
            // Version.
            return this.GetMetaDataObject.Value.GetEAEUMetaDataFile(Region, Version);
        }

        /// <summary>
        /// Collects substance entries from node groups whose template matches typeICH, this
        /// service's Version and the IchM23S parent. Each entry is [substance, manufacturer,
        /// folderName] in that order. An empty collection or one with no matches yields an empty
        /// list, not null.
        /// </summary>
        public virtual List<List<IMetaData>> LoadSubstance(CollectionBase ichNgCollection, string typeICH)
        {
            var metadata = new List<List<IMetaData>>();
            foreach (INodeGroup ng in ichNgCollection)
            {
                // Version is this service's property; string equality makes an unset Version match
                // only templates whose Version is also null.
                if (ng.Template.Type == typeICH && ng.Template.Version == Version && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM23S)
                {
                    // Every matching node group is expected to carry a MetaDataCollection;
                    // otherwise the as-cast yields null and the next GetMetaData call throws
                    // NullReferenceException.
                    var listMetadata = ng.Properties as MetaDataCollection;
                    var substance = listMetadata.GetMetaData(GetMetadataVariable.Value.Substance);
                    var manufacturer = listMetadata.GetMetaData(GetMetadataVariable.Value.Manufacturer);
                    var folderName = listMetadata.GetMetaData(GetMetadataVariable.Value.SubstanceMetadataFolderName);
                    var mf = folderName != null ? folderName.Value : string.Empty;
                    var product = listMetadata.GetMetaData(GetMetadataVariable.Value.Product);
                    var dosageForm = listMetadata.GetMetaData(GetMetadataVariable.Value.DosageForm);
                    var drugStrenth = listMetadata.GetMetaData(GetMetadataVariable.Value.DosageStrength);
                    // A node group with any product-side key counts as a product node and is left
                    // out. Example: Substance, Manufacturer and DosageForm all present give no
                    // entry, and Substance alone without Manufacturer gives none either.
                    if (product == null && dosageForm == null && drugStrenth == null)
                    {
                        if (substance != null && manufacturer != null)
                        {
                            var sb = new List<IMetaData>();
                            sb.Add(substance);
                            sb.Add(manufacturer);
                            // folderName is added even when null, so every entry has exactly three
                            // slots and callers must read them by position.
                            sb.Add(folderName);
                            metadata.Add(sb);
                        }
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Same scan as LoadSubstance, but under the IchM23P parent, and the only test inside is
        /// that Substance is absent. Each entry is [product, dosageForm, drugStrenth, manufacturer,
        /// folderName] in that order.
        /// </summary>
        public virtual List<List<IMetaData>> LoadProduct(CollectionBase ichNgCollection, string typeICH)
        {
            var metadata = new List<List<IMetaData>>();
            foreach (INodeGroup ng in ichNgCollection)
            {
                if (ng.Template.Type == typeICH && ng.Template.Version == Version && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM23P)
                {
                    var listMetadata = ng.Properties as MetaDataCollection;
                    var product = listMetadata.GetMetaData(GetMetadataVariable.Value.Product);
                    var dosageForm = listMetadata.GetMetaData(GetMetadataVariable.Value.DosageForm);
                    var drugStrenth = listMetadata.GetMetaData(GetMetadataVariable.Value.DosageStrength);
                    var manufacturer = listMetadata.GetMetaData(GetMetadataVariable.Value.Manufacturer);
                    var folderName = listMetadata.GetMetaData(GetMetadataVariable.Value.ProductMetadataFolderName);

                    var substance = listMetadata.GetMetaData(GetMetadataVariable.Value.Substance);
                    // Only Substance is tested, so any slot, even product, may be null. Example: a
                    // node group holding just Manufacturer still yields an entry with four null
                    // slots.
                    if (substance == null)
                    {
                        var pr = new List<IMetaData>();
                        pr.Add(product);
                        pr.Add(dosageForm);
                        pr.Add(drugStrenth);
                        pr.Add(manufacturer);
                        pr.Add(folderName);
                        metadata.Add(pr);
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Load indication
        /// </summary>
        /// <param name="ichNgCollection"></param>
        /// <param name="typeICH"></param>
        /// <returns></returns>
        public virtual List<List<IMetaData>> LoadIndication(CollectionBase ichNgCollection, string typeICH)
        {
            // Matches node groups under IchM273 with this Version. Each entry pairs the Indication
            // metadata with its folder-name metadata; the second slot may be null, and node groups
            // without Indication are skipped.
            var metadata = new List<List<IMetaData>>();
            foreach (INodeGroup ng in ichNgCollection)
            {
                if (ng.Template.Type == typeICH && ng.Template.Version == Version && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM273)
                {
                    var listMetadata = ng.Properties as MetaDataCollection;

                    var substance = listMetadata.GetMetaData(GetMetadataVariable.Value.Indication);
                    var iMf = listMetadata.GetMetaData(GetMetadataVariable.Value.IndicationMetadataFolderName);

                    if (substance != null)
                    {
                        var sb = new List<IMetaData>();
                        sb.Add(substance);
                        sb.Add(iMf);
                        metadata.Add(sb);
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Unlike the Version-based loaders, this one fixes the template type to "ICH" and the
        /// version to "3.2", so neither Region nor Version affects the result. It scans node groups
        /// under IchM535, reads the Indication and IndicationMetadataFolderName keys, and builds
        /// two-slot entries.
        /// </summary>
        public virtual List<List<IMetaData>> LoadRelatedNovel(CollectionBase ichNgCollection)
        {
            var metadata = new List<List<IMetaData>>();
            foreach (INodeGroup ng in ichNgCollection)
            {
                if (ng.Template.Type == "ICH" && ng.Template.Version == "3.2" && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM535)
                {
                    var listMetadata = ng.Properties as MetaDataCollection;

                    var substance = listMetadata.GetMetaData(GetMetadataVariable.Value.Indication);
                    var iMf = listMetadata.GetMetaData(GetMetadataVariable.Value.IndicationMetadataFolderName);

                    if (substance != null)
                    {
                        var sb = new List<IMetaData>();
                        sb.Add(substance);
                        sb.Add(iMf);
                        metadata.Add(sb);
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Same as LoadRelatedNovel, except that the template type comes from typeICH; the version
        /// stays fixed at "3.2".
        /// </summary>
        public virtual List<List<IMetaData>> LoadRelatedIndication(CollectionBase ichNgCollection, string typeICH)
        {
            var metadata = new List<List<IMetaData>>();
            foreach (INodeGroup ng in ichNgCollection)
            {
                if (ng.Template.Type == typeICH && ng.Template.Version == "3.2" && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM535)
                {
                    var listMetadata = ng.Properties as MetaDataCollection;

                    var substance = listMetadata.GetMetaData(GetMetadataVariable.Value.Indication);
                    var iMf = listMetadata.GetMetaData(GetMetadataVariable.Value.IndicationMetadataFolderName);

                    if (substance != null)
                    {
                        var sb = new List<IMetaData>();
                        sb.Add(substance);
                        sb.Add(iMf);
                        metadata.Add(sb);
                    }
                }
            }

            return metadata;
        }

        public virtual List<List<IMetaData>> LoadRelatedSubstance(CollectionBase ichngCollection, List<List<IMetaData>> substances, string typeICH)
        {
            // Gives null rather than an empty list for all inputs, so a caller that iterates the
            // result needs a null check.
            return null;
        }

        public virtual List<List<IMetaData>> LoadRelatedProduct(CollectionBase ichngCollection, List<List<IMetaData>> products, string typeICH)
        {
            return null;
        }

        public virtual List<List<IMetaData>> LoadRelatedProduct32(CollectionBase ichngCollection, List<List<IMetaData>> product32, string typeICH)
        {
            return null;
        }

        /// <summary>
        /// Load Novel
        /// </summary>
        /// <param name="ichNgCollection"></param>
        /// <param name="typeICH"></param>
        /// <returns></returns>
        public virtual List<List<IMetaData>> LoadNovel(CollectionBase ichNgCollection, string typeICH)
        {
            // Matches node groups under IchM32A3 with this Version and reads the NovelExcipient
            // key with its own folder-name key. Entries have two slots, and the folder slot may be
            // null.
            var metadata = new List<List<IMetaData>>();
            foreach (INodeGroup ng in ichNgCollection)
            {
                if (ng.Template.Type == typeICH && ng.Template.Version == Version && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM32A3)
                {
                    var listMetadata = ng.Properties as MetaDataCollection;

                    var substance = listMetadata.GetMetaData(GetMetadataVariable.Value.NovelExcipient);
                    var nMf = listMetadata.GetMetaData(GetMetadataVariable.Value.NovelExcipientMetadataFolderName);

                    if (substance != null)
                    {
                        var sb = new List<IMetaData>();
                        sb.Add(substance);
                        sb.Add(nMf);
                        metadata.Add(sb);
                    }
                }
            }

            return metadata;
        }

        /// <summary>
        /// Lists the appendix 3.2.A products from node groups of the given type and this service's
        /// Version under the 3.2.A.1 node, each as product, substance, dosage form, strength,
        /// manufacturer and folder name (missing ones stay null). dicNodeGroupId is filled anew
        /// with each entry's position and the id of its node group.
        /// </summary>
        public virtual List<List<IMetaData>> Load32AProduct(CollectionBase ichNgCollection, string typeICH)
        {
            var metadata = new List<List<IMetaData>>();
            // Cleared before the scan so that indices from an earlier call never mix with this
            // call's entries.
            dicNodeGroupId.Clear();
            // The variable set is read once for all node groups rather than through the Lazy on
            // every lookup.
            var variable = GetMetadataVariable.Value;
            foreach (INodeGroup ng in ichNgCollection)
            {
                if (ng.Template.Type == typeICH && ng.Template.Version == Version && ng.Template.ParentTemplateNodeID == new TemplateNodeId().IchM32A1)
                {
                    var listMetadata = ng.Properties as MetaDataCollection;
                    // Node groups whose Properties are not a MetaDataCollection are skipped. The
                    // key is taken before the Add, so skipped groups leave no gap in the indices.
                    if (listMetadata == null) continue;

                    // The key is the index the entry is about to take. Example: matches with IDs
                    // 41, 57 and 63 give {0→41, 1→57, 2→63}, aligned with the returned list.
                    dicNodeGroupId[metadata.Count] = ng.ID;
                    metadata.Add(new List<IMetaData>
                    {
                        listMetadata.GetMetaData(variable.Product),
                        listMetadata.GetMetaData(variable.Substance),
                        listMetadata.GetMetaData(variable.DosageForm),
                        listMetadata.GetMetaData(variable.DosageStrength),
                        listMetadata.GetMetaData(variable.Manufacturer),
                        listMetadata.GetMetaData(variable.Appendix32AMetadataFolderName)
                    });
                }
            }

            return metadata;
        }

        /// <summary>
        /// Lists the excipients (3.2.P.4 node groups) of the product node groups whose ids are
        /// given, comma separated, each as excipient and folder name. An excipient name is listed
        /// once; ids that match no node group of the submission add nothing.
        /// </summary>
        public virtual List<List<IMetaData>> LoadExcipient(string productId, ISubmission currentSubmission)
        {
            var metadata = new List<List<IMetaData>>();
            // A null or empty id string, or a submission without an ICH node group, returns an
            // empty list rather than null.
            if (string.IsNullOrEmpty(productId) || currentSubmission?.IchNodeGroup == null) return metadata;

            // Pieces are trimmed and parsed; a piece that is not a number becomes -1 instead of
            // throwing. Example: "12, x ,15" gives [12, -1, 15], and ",," gives an empty list
            // because empty entries are removed.
            var ids = productId.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => long.TryParse(id.Trim(), out var value) ? value : -1).ToList();
            var variable = GetMetadataVariable.Value;
            // Tracks the excipient names seen across all selected products. HashSet.Add returns
            // false on a repeat, so the first occurrence's folder name is the one kept.
            var names = new HashSet<string>();
            foreach (INodeGroup product in currentSubmission.IchNodeGroup.NodeGroups)
            {
                // Products are matched by ID against IchNodeGroup.NodeGroups, and the result
                // follows that collection's order, not the order of the ids.
                if (!ids.Contains(product.ID)) continue;
                foreach (INodeGroup ng in product.GetNodeGroups(new[] { new TemplateNodeId().IchM32P4 }))
                {
                    var listMetadata = ng.Properties as MetaDataCollection;
                    // Null-conditional access lets node groups without a MetaDataCollection, or
                    // without an Excipient key, fall through to the skip below.
                    var excipient = listMetadata?.GetMetaData(variable.Excipient);
                    // The default string comparer is case-sensitive, so "Lactose" and "lactose"
                    // are both listed.
                    if (excipient == null || !names.Add(excipient.Value)) continue;

                    metadata.Add(new List<IMetaData> { excipient, listMetadata.GetMetaData(variable.ExcipientMetadataFolderName) });
                }
            }

            return metadata;
        }

        /// <summary>
        /// The entries of the named metadata in the ICH metadata file of this Region and Version,
        /// read as GetEAEUMetaDataValues reads the EAEU file.
        /// </summary>
        public virtual List<object> GetMetaDataValues(string metadataName)
        {
            return ReadMetaDataValues(MetaDataFileName(), metadataName);
        }

        /// <summary>
        /// The entries of the named metadata in the EAEU metadata file, each as an object with a
        /// name (the entry's name attribute, else its element name) and a value (its text).
        /// </summary>
        public virtual List<object> GetEAEUMetaDataValues(string metadataName)
        {
            return ReadMetaDataValues(EAEUMetaDataFileName(), metadataName);
        }

        private List<object> ReadMetaDataValues(string fileName, string metadataName)
        {
            var values = new List<object>();
            var document = GetMetaDataObject.Value.GetMetaDataXmlDocument(fileName);
            // The metadata name is lowercased and its spaces become hyphens, forming an element
            // name searched at any depth. Example: "Dosage Form" becomes //dosage-form. A null
            // metadataName throws here, and a name that is not a valid XPath step makes
            // SelectNodes throw.
            var nodes = document?.SelectNodes("//" + metadataName.ToLower().Replace(' ', '-'));
            // If no document is returned for the file, or nothing can be selected, the result is
            // an empty list.
            if (nodes == null) return values;

            foreach (System.Xml.XmlNode node in nodes)
            {
                // The name attribute is preferred over the element name. Example: <item
                // name="Oral">Tablet</item> gives name "Oral" and value "Tablet"; without the
                // attribute the name is "item". The objects are anonymous, so code outside this
                // assembly reads them only through reflection, dynamic or serialization.
                values.Add(new { name = node.Attributes?["name"]?.Value ?? node.Name, value = node.InnerText });
            }
            return values;
        }

        /// <summary>
        /// Add substance
        /// </summary>
        /// <param name="substance"></param>
        /// <param name="manufacturer"></param>
        /// <param name="folderName"></param>
        /// <param name="currentSubmission"></param>
        /// <param name="mappingName"></param>
        /// <returns></returns>
        public virtual List<string> AddSubstance(string substance, string manufacturer, string folderName,
            ISubmission currentSubmission, string mappingName)
        {
            // For every input this yields null and leaves the submission untouched.
            return null;
        }

        /// <summary>
        /// Count Number Ax
        /// </summary>
        /// <param name="substance"></param>
        /// <param name="manufacturer"></param>
        /// <param name="currentSubmission"></param>
        /// <returns></returns>
        public virtual int CountNg32ax(string substance, string manufacturer, ISubmission currentSubmission)
        {
            // Yields -1 for every combination of arguments.
            return -1;
        }

        public virtual List<string> AddICHData(string substance, string manufacturer, string folderName, ISubmission currentSubmission, string mappingName)
        {
            return null;
        }

        public virtual List<string> AddICHSameData(string substance, string manufacturer, string folderName, ISubmission currentSubmission, string mappingName)
        {
            return null;
        }

        public virtual bool AddICHProduct32Data(string product, string substance, string dosageForm, string dosageStrength, string manufacturer, string folderName, ISubmission currentSubmission)
        {
            // Yields false for every input; the submission is not read.
            return false;
        }

        public virtual string BuildIndicationDefaultFolderName(string name1, string name2 = null, string name3 = null, string name4 = null, string name5 = null)
        {
            // Yields an empty string whatever names are passed, including when only name1 is
            // given.
            return string.Empty;
        }

        public virtual List<string> AddICHIndication(string indication, string folderName, ISubmission currentSubmission)
        {
            return null;
        }

        public virtual List<string> AddICHNovelExcipient(string indication, string folderName, ISubmission currentSubmission)
        {
            return null;
        }

        public virtual bool CheckUpdateFolderNameSubstance(ISubmission currentSubmission, string newFolderName, string[] metadats)
        {
            return false;
        }

        public virtual bool UpdateSubstance(string substance, string manufacturer, string folderName, ISubmission currentSubmission,
            bool userModify, NodeGroupCollection nodeGroups, Action<ILeafObject, bool> MoveMetadataLeafFunc)
        {
            return false;
        }

        public virtual bool CanAddMetadata(ISubmission submission, string typeICH)
        {
            // Yields false for any submission and type, so a caller gating on it never proceeds.
            return false;
        }

        /// <summary>
        /// Recursive update metadata
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public virtual bool RecCanUpdateMetadata(IFolderObject folder)
        {
            // Starts true so that a folder with status 0 and no subfolders counts as updatable.
            bool result = true;

            // Any non-zero FolderNodeStatus blocks this folder and, through the recursion, every
            // ancestor above it.
            if (folder.FolderNodeStatus != 0) return false;

            foreach (IFolderObject subFolder in folder.SubFolders)
            {
                // Depth-first, and the loop stops at the first blocked descendant. Example: root 0
                // → child A 0 → grandchild 2 gives false, and siblings after A are never visited.
                result = RecCanUpdateMetadata(subFolder);

                if (result == false)
                    break;
            }

            return result;
        }

        public virtual void Dispose()
        {
            // Clears the four Lazy dependencies and the node-group collection factory. Any later
            // call that reads them, such as the Load methods or MetaDataFileName, throws
            // NullReferenceException. CreateSubstance, CreateProduct, CreateNodeGroup and both
            // CreateMetaData factories stay set.
            GetMetadataVariable = null;
            GetMetaDataObject = null;
            ServiceHelper = null;
            GetTemplateNodeId = null;
            CreateNodeGroupCollection = null;
        }

        /// <summary>
        /// Add data product
        /// </summary>
        /// <param name="product"></param>
        /// <param name="dosageForm"></param>
        /// <param name="dosageStrength"></param>
        /// <param name="manufacturer"></param>
        /// <param name="folderName"></param>
        /// <param name="currentSubmission"></param>
        /// <param name="mappingName"></param>
        /// <returns></returns>
        public virtual List<string> AddICHDataProduct(string product, string dosageForm, string dosageStrength, string manufacturer, string folderName,
            ISubmission currentSubmission, string mappingName)
        {
            // Yields null for every input and adds nothing to the submission.
            return null;
        }

        public virtual List<string> ModifyICHDataProduct(string product, string dosageForm, string dosageStrength, string manufacturer, string folderName,
            ISubmission currentSubmission, NodeGroupCollection nodeGroupId, Action<ILeafObject, bool> MoveMetadataLeafFunc, bool userModify)
        {
            return null;
        }

        public virtual long DeleteICHDataProduct(ISubmission currentSubmission, string nodeGroupId, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            // Yields 0 for any submission and node-group id.
            return 0;
        }

        public virtual List<string> AddICHSameData(string product, string dosageForm, string dosageStrength, string manufacturer, string folderName,
            ISubmission currentSubmission, string mappingName)
        {
            return null;
        }

        public virtual int CountNg32axProduct(string product, string dosageForm, string dosageStrength, string manufacturer, ISubmission currentSubmission)
        {
            // Yields -1 for every combination of product fields.
            return -1;
        }
        public virtual List<string> AddICHDataExcipient(string excipient, string folderName, ISubmission currentSubmission, string productId)
        {
            return null;
        }

        public virtual List<string> ModifyICHDataExcipient(string excipient, string folderName, long excipientNodeGroupId, ISubmission currentSubmission, string nodeGroupId,
            Action<ILeafObject, bool> MoveMetadataLeafFunc)
        {
            return null;
        }

        public virtual long DeleteICHDataExcipient(long excipientNodeGroupId, ISubmission currentSubmission, string nodeGroupId, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return 0;
        }

        public virtual bool CheckUpdateFolderNameProduct(ISubmission currentSubmission, string newFolderName, string[] metadats)
        {
            return false;
        }

        public virtual bool CanUpdateMetadata(NodeGroupCollection nodeGroups)
        {
            return false;
        }

        public virtual NodeGroupCollection GetNodeGroups(ISubmission currentSubmission, string stringNodeGroup)
        {
            try
            {
                var messages = new List<string>();

                var ngids = new NodeGroupCollection();

                var lIds = new List<long>();
                if (!string.IsNullOrEmpty(stringNodeGroup))
                {
                    // A string without a comma is parsed leniently: a non-number or a value of 0
                    // or below adds nothing, so "abc" and "0" both give an empty collection.
                    if (stringNodeGroup.IndexOf(',') < 0)
                    {
                        long parsedId = -1;
                        long.TryParse(stringNodeGroup, out parsedId);
                        if (parsedId > 0) lIds.Add(parsedId);
                    }
                    else
                    {
                        // With a comma present, each piece goes through long.Parse. It accepts
                        // surrounding spaces and values of 0 or below, but throws FormatException
                        // on an empty or non-numeric piece, such as the middle of "1,,2"; the
                        // catch below passes that exception on.
                        lIds = stringNodeGroup.Split(',').Select(long.Parse).ToList();
                    }
                }

                // currentSubmission and its IchNodeGroup must be non-null. Node groups come out in
                // the submission's order, ids matching none are ignored, and a repeated id adds no
                // duplicate because each node group is tested once.
                var ngCollection = currentSubmission.IchNodeGroup.NodeGroups.Cast<INodeGroup>().Where(x => lIds.Contains(x.ID));
                foreach (var ngid in ngCollection) ngids.Add(ngid);

                return ngids;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so the try block does not change
                // what callers see.
                throw;
            }
        }

        public virtual bool UpdateIndication(string indicationId, string indication, string folderNameId, string folderName,
            ISubmission currentSubmission, bool userModify, NodeGroupCollection nodeGroups, Action<ILeafObject, bool> MoveMetadataLeafFunc)
        {
            // Yields false for every input; neither the node groups nor the callback are used.
            return false;
        }

        /// <summary>
        /// Hiddle check folder duplicate
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="newFolderName"></param>
        /// <param name="nodegroups"></param>
        /// <returns></returns>
        public virtual bool CheckUpdateFolderName(ISubmission currentSubmission, string newFolderName, NodeGroupCollection nodegroups)
        {
            return false;
        }

        /// <summary>
        ///  Hiddle Check Folder Name
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="newFolderName"></param>
        /// <param name="nodegroups"></param>
        /// <returns></returns>
        public virtual bool CheckUpdateFolderNameProduct32(ISubmission currentSubmission, string newFolderName, NodeGroupCollection nodegroups)
        {
            return false;
        }

        public virtual bool UpdateNovelExcipient(string excipientId, string excipient, string folderNameId, string folderName,
            ISubmission currentSubmission, bool userModify, string[] metadatas, Action<ILeafObject, bool> MoveMetadataLeafFunc)
        {
            return false;
        }

        public virtual bool CheckUpdateFolderNameNovel(ISubmission currentSubmission, string newFolderName, string[] metadats)
        {
            return false;
        }

        public virtual bool UpdateProduct32(string product, string productId, string substance, string substanceId, string dosageForm, string dosageFormId,
            string dosageStrength, string dosageStrengthId, string manufacturer, string manufacturerId, string folderName, string folderNameId,
            ISubmission currentSubmission, bool userModify, NodeGroupCollection ngCollections, Action<ILeafObject, bool> MoveMetadataLeafFunc)
        {
            // Yields false whatever values and ids are passed.
            return false;
        }

        /// <summary>
        ///delete indication;
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="nodegroupCollection"></param>
        /// <param name="MoveMetadataLeavesFromCompiledOutputFunc"></param>
        /// <returns></returns>
        public virtual bool DeleteIndication(ISubmission currentSubmission, string nodegroupCollection, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return false;
        }

        /// <summary>
        /// Delete novel
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="nodegroupCollection"></param>
        /// <param name="MoveMetadataLeavesFromCompiledOutputFunc"></param>
        /// <returns></returns>
        public virtual bool DeleteNovelExcipient(ISubmission currentSubmission, string nodegroupCollection, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return false;
        }

        /// <summary>
        /// Delete substance
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="nodegroupCollection"></param>
        /// <param name="MoveMetadataLeavesFromCompiledOutputFunc"></param>
        /// <returns></returns>
        public virtual bool DeleteSubstance(ISubmission currentSubmission, string nodegroupCollection, Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return false;
        }

        /// <summary>
        /// Delete product
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="stringNodeGroup"></param>
        /// <param name="MoveMetadataLeavesFromCompiledOutputFunc"></param>
        /// <returns></returns>
        public virtual bool DeleteProduct32(ISubmission currentSubmission, string stringNodeGroup,
            Predicate<INodeGroup> MoveMetadataLeavesFromCompiledOutputFunc)
        {
            return false;
        }

        public virtual List<bool> GetElementStatusProduct32(string product, string substance, string dosageForm, string dosageStrength, string manufacturer,
            string folderName, NodeGroupCollection ngCollection, bool checkAdd, ISubmission currentSubmission)
        {
            // Yields null rather than a list of flags, for every input.
            return null;
        }

        /// <summary>
        /// allow save metadata function
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="stringNodeGroup"></param>
        /// <returns></returns>
        public virtual int AllowSaveMetadataInherit(ISubmission currentSubmission, string stringNodeGroup)
        {
            // Yields -1 for any submission and node-group string.
            return -1;
        }

        /// <summary>
        /// allow update metadata function
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="stringNodeGroup"></param>
        /// <returns></returns>
        public virtual int AllowModifyMetadata(ISubmission currentSubmission, string stringNodeGroup)
        {
            // Yields -1 for any submission and node-group string.
            return -1;
        }

        /// <summary>
        /// Update sort order leaf for data substance
        /// </summary>
        /// <param name="substance"></param>
        /// <param name="manufacturer"></param>
        /// <param name="folderName"></param>
        /// <param name="currentSubmission"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public virtual bool UpdateSortOrderICH(string product, string substance, string dosageForm, string dosageStrength, string manufacturer,
            string folderName, ISubmission currentSubmission, int operation)
        {
            // Yields false for every operation value.
            return false;
        }

        public virtual bool UpdateSortOrderSubstance(string substance, string manufacturer, string folderName,
            ISubmission currentSubmission, int operation)
        {
            return false;
        }

        public virtual bool UpdateSortOrderIndication(string indication, string folderName, ISubmission currentSubmission, int operation)
        {
            return false;
        }

        public virtual bool UpdateSortOrderNovel(string novel, string folderName, ISubmission currentSubmission, int operation)
        {
            return false;
        }

        public virtual bool UpdateSortOrderProductICH(string product, string dosageForm, string dosageStrength, string manufacturer,
           string folderName, ISubmission currentSubmission, int operation)
        {
            return false;
        }

        public virtual bool UpdateSortOrderExcipientICH(string excipient, string folderName, ISubmission currentSubmission, int operation, string nodeGroupId)
        {
            return false;
        }
        /// <summary>
        /// Check product metadata empty
        /// </summary>
        /// <param name="product"></param>
        /// <param name="dosageForm"></param>
        /// <param name="dosageStrength"></param>
        /// <param name="manufacturer"></param>
        /// <returns></returns>
        public virtual bool ProductMetadataEmpty(string product, string dosageForm, string dosageStrength, string manufacturer)
        {
            return false;
        }

        public virtual bool CanAddExcipient(string product, string dosageForm, string dosageStrength, string manufacturer, NodeGroupCollection ngCollection)
        {
            return false;
        }

        public virtual bool CanUpdateExcipient(long excipientNodeGroupId, string product, string dosageForm, string dosageStrength, string manufacturer,
            NodeGroupCollection ngCollection)
        {
            return false;
        }

        public virtual NodeGroupCollection GetSubstanceNodeGroups(NodeGroupCollection ngCollection)
        {
            // Compares against the injected ITemplateNodeId, whereas the Load methods construct
            // TemplateNodeId directly. It also reads DataModel.ParentTemplateNodeId rather than
            // Template.ParentTemplateNodeID.
            var templateId = GetTemplateNodeId.Value;

            var ss = new NodeGroupCollection();

            foreach (INodeGroup ng in ngCollection)
            {
                // Keeps node groups whose parent is IchM23S or IchM32S, in input order. An empty
                // input gives an empty collection, and the input collection itself is only read.
                if (ng.DataModel.ParentTemplateNodeId == templateId.IchM23S || ng.DataModel.ParentTemplateNodeId == templateId.IchM32S) ss.Add(ng);
            }

            return ss;
        }
    }
}
