/*
 * Represents an ICH drug substance, identified by name and manufacturer, and maps it onto node
 * groups in a submission's node-group tree. Substances are read back by scanning the IchM23S and
 * IchM32S node groups for substance and manufacturer metadata that ProductService does not
 * classify as a product. They are created by building one node group per such node id, with a
 * template chosen by alias, up to four metadata entries, a database insert and an optional audit
 * record. Drug-substance titles are parsed through MetaDataService into a substance and
 * manufacturer pair, which drives existence checks, folder-name derivation and folder lookup.
 * Collaborators arrive through Unity property injection as factories or lazily resolved services,
 * so most methods need the container to have filled them first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public partial class Substance : ISubstance
    {
        /// <summary>
        /// Passed to MetaDataGroupAckInfo.Validate in CreateSubstance as its message argument.
        /// </summary>
        private const string InvalidMetaDataErrorMsg = "Only special characters other than non-supported XML characters are allowed.";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly TemplateNodeId _templateNodeId = new TemplateNodeId();
        private readonly MetadataVariable _metadataVariable = new MetadataVariable();
        /// <summary>
        /// Holds whatever a caller attaches; GetListSubstances stores here the NodeGroupCollection
        /// of the node groups in which this substance was found.
        /// </summary>
        private object _tag = null;
        /// <summary>
        /// When set, CreateSubstances uses it instead of the parent template's type to look up
        /// templates; when null or empty, the ICH node group's template type is used.
        /// </summary>
        private string _typeICH;

        // Properties section

        #region Dependency

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }

        /// <summary>
        /// Used by CreateDrugSubstance and CreateSubstance to build a substance from name,
        /// manufacturer and folder name; the four-argument factory below also takes the template
        /// alias and is used by GetListSubstances.
        /// </summary>
        [Dependency]
        public Func<string, string, string, ISubstance> CreateSubstanceWith3Params { get; set; }

        [Dependency]
        public Func<string, string, string, string, ISubstance> CreateSubstanceWithParams { get; set; }

        /// <summary>
        /// Builds one metadata entry for a node group from variable name, value and an order
        /// number; CreateSubstances numbers the substance entries 1 to 4.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaDataWithParam { get; set; }

        // Lazy resolve from container
        [Dependency]
        public Lazy<GlobalCommon> GlobalCommonService { get; set; }

        /// <summary>
        /// Lazy services are resolved on first access of Value; ServiceHelperService supplies the
        /// audit trail service used when a user name is given.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelperService { get; set; }

        [Dependency]
        public Lazy<IProduct> ProductService { get; set; }

        [Dependency]
        public Lazy<IEctdTemplate> TemplateService { get; set; }

        [Dependency]
        public Lazy<IMetaData> MetaDataService { get; set; }

        #endregion Dependency

        /// <summary>
        /// The four node ids a substance relates to. Each method here that uses the list drops
        /// IchM32A1 and IchM32A2 again, so only IchM23S and IchM32S groups are read or created. A
        /// new array is built on each access, so callers may change it freely.
        /// </summary>
        public virtual string[] TemplateNodeIds
        {
            get
            {
                return new[]
                {
                    _templateNodeId.IchM23S,
                    _templateNodeId.IchM32S,
                    _templateNodeId.IchM32A1,
                    _templateNodeId.IchM32A2
                };
            }
        }

        /// <summary>
        /// Name and Manufacturer together identify a substance for Equals, GetHashCode and IsValid;
        /// Initialize stores FolderName and TemplateAlias as empty strings rather than null.
        /// </summary>
        public string Name { get; protected set; }

        public string Manufacturer { get; protected set; }

        public string FolderName { get; protected set; }

        public string TemplateAlias { get; protected set; }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public string TypeICH
        {
            get { return _typeICH; }
            set { _typeICH = value; }
        }

        // Constructor section

        [InjectionConstructor]
        public Substance()
        {
        }

        /// <summary>
        /// Shorter constructors pass null for the missing folder name and alias, which Initialize
        /// turns into empty strings.
        /// </summary>
        public Substance(string name, string manufacturer) : this(name, manufacturer, null, null)
        {
        }

        public Substance(string name, string manufacturer, string folderName) : this(name, manufacturer, folderName, null)
        {
        }

        public Substance(string name, string manufacturer, string folderName, string templateAlias)
        {
            Initialize(name, manufacturer, folderName, templateAlias);
        }

        /// <summary>
        /// Public so that an instance built through the parameterless injection constructor can be
        /// filled in afterwards. Name and manufacturer are stored as given, including null.
        /// </summary>
        public void Initialize(string name, string manufacturer, string folderName, string templateAlias)
        {
            if (folderName == null) folderName = string.Empty;

            Name = name;
            Manufacturer = manufacturer;
            FolderName = folderName;
            if (templateAlias == null) templateAlias = string.Empty;
            TemplateAlias = templateAlias;
        }

        /// <summary>
        /// Equal for the same reference, or for the exact same runtime type with equal Name and
        /// Manufacturer. FolderName, TemplateAlias and Tag are ignored, so two substances that
        /// differ only in folder count as equal. String == compares ordinally and with case.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj)) return true;

            if (obj == null || GetType() != obj.GetType()) return false;

            var that = (ISubstance)obj;

            return Name == that.Name && Manufacturer == that.Manufacturer;
        }

        /// <summary>
        /// XORs the two hashes, using 0 for null, so it agrees with Equals; swapping name and
        /// manufacturer gives the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name == null ? 0 : Name.GetHashCode()) ^ (Manufacturer == null ? 0 : Manufacturer.GetHashCode());
        }

        #region Properties

        /// <summary>
        /// True when both Name and Manufacturer are non-null and non-empty; a whitespace-only value
        /// still counts as valid.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                var name = Name;
                var manufacturer = Manufacturer;

                return name != null && name != string.Empty &&
                    manufacturer != null && manufacturer != string.Empty;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Extracts the substance folder segment from an href. The prefixes are tried in order, and
        /// the first one found anywhere in href wins. The segment right after it is returned only
        /// if at least one more slash follows. Example:
        /// 'm3/32-body-data/32s-drug-sub/aspirin-acme/32s1-gen-info/x.pdf' gives 'aspirin-acme',
        /// while 'm3/32-body-data/32s-drug-sub/aspirin-acme' splits into one part and gives null.
        /// </summary>
        public virtual string GetFolderNameByHref(string href)
        {
            if (StringHelper.IsNullOrEmpty(href, true)) return null;

            var idx = string.Empty;
            var ichIdxs = new[] { "m3/32-body-data/32s-drug-sub/", "m3/32-body-data/32a-app/32a1-fac-equip/", "m3/32-body-data/32a-app/32a2-advent-agent/" };

            var i32s = -1;
            foreach (var ichIdx in ichIdxs)
            {
                i32s = href.IndexOf(ichIdx);

                if (i32s < 0) continue;

                idx = ichIdx;
                break;
            }

            // i32s keeps the index from the last prefix tried, so -1 here means that no prefix
            // matched.
            if (i32s == -1)
            {
                return null;
            }

            i32s += idx.Length;

            var strAfter = href.Substring(i32s).Split('/');

            return strAfter.Length < 2 ? null : strAfter[0];
        }

        /// <summary>
        /// Collects the substances found under rootNodeGroup. The object returned by col.Add is
        /// used from then on, and each matching node group is appended to the NodeGroupCollection
        /// in that object's Tag, which is created on first use.
        /// </summary>
        public virtual ISubstance[] GetListSubstances(INodeGroup rootNodeGroup)
        {
            var col = new SubstanceCollection();
            var nodeIds = new ArrayList(TemplateNodeIds);

            nodeIds.Remove(_templateNodeId.IchM32A1);
            nodeIds.Remove(_templateNodeId.IchM32A2);

            var nodeGroups = rootNodeGroup.GetNodeGroups((string[])nodeIds.ToArray(typeof(string)));
            foreach (var ng in nodeGroups)
            {
                // Groups whose Properties are not a MetaDataCollection are skipped.
                var metaDataCol = ng.Properties as MetaDataCollection;
                if (metaDataCol != null)
                {
                    var substance = metaDataCol.GetMetaDataValue(_metadataVariable.Substance, null);
                    var dosageForm = metaDataCol.GetMetaDataValue(_metadataVariable.DosageForm, null);
                    var dosageStrength = metaDataCol.GetMetaDataValue(_metadataVariable.DosageStrength, null);
                    var product = metaDataCol.GetMetaDataValue(_metadataVariable.Product, null);
                    var manufacturer = metaDataCol.GetMetaDataValue(_metadataVariable.Manufacturer, null);

                    // Only whether each value is non-null is passed. Groups that ProductService
                    // classifies as a product are left out, so product groups under the same node
                    // ids are not reported as substances.
                    if (ProductService.Value.IsProduct(substance != null, dosageForm != null, dosageStrength != null,
                            product != null, manufacturer != null))
                    {
                        continue;
                    }

                    var folderName = metaDataCol.GetMetaDataValue(_metadataVariable.SubstanceMetadataFolderName);
                    // The alias is read from the header of the group's template XML and becomes
                    // the substance's TemplateAlias.
                    var alias = TemplateService.Value.ReadHeaderTemplateInfo(ng.Template.XmlDocument, "alias");

                    var substanceObj = CreateSubstanceWithParams(substance, manufacturer, folderName, alias);
                    substanceObj = col.Add(substanceObj);
                    var ngs = substanceObj.Tag as NodeGroupCollection;
                    if (ngs == null)
                    {
                        ngs = new NodeGroupCollection();
                        substanceObj.Tag = ngs;
                    }
                    ngs.Add(ng);
                }
            }

            return col.ToArray();
        }

        public virtual void CreateSubstances(ISubstance[] substances, INodeGroup ichNodeGroup)
        {
            CreateSubstances(substances, ichNodeGroup, null);
        }

        /// <summary>
        /// Each substance that is not already present under ichNodeGroup gets one node group per
        /// substance node id. Each group is saved with its metadata, optionally audited and linked
        /// under ichNodeGroup. Calls without a userName, such as the two-argument overload used by
        /// CreateDrugSubstance, write no audit record.
        /// </summary>
        public virtual void CreateSubstances(ISubstance[] substances, INodeGroup ichNodeGroup, string userName)
        {
            foreach (var substance in substances)
            {
                //substance exists property had been moved to PMD/POMD module level due to can not use the Product logic within ICH module

                if (IsSubstanceExists(substance, ichNodeGroup))
                {
                    // IsSubstanceExists also counts a substance whose name and manufacturer match
                    // but whose folder name differs. In that case it rewrites the stored folder
                    // name, and no second set of groups is created.
                    continue;
                }

                foreach (var nodeId in TemplateNodeIds)
                {
                    // IchM32A1 and IchM32A2 get no group, so at most two groups, for IchM23S and
                    // IchM32S, are created per substance.
                    if (nodeId == _templateNodeId.IchM32A1 || nodeId == _templateNodeId.IchM32A2)
                    {
                        continue;
                    }

                    // Create NodeGroup with parent
                    var newNodeGroup = CreateNodeGroup();
                    // Owner, parent and parent node id are set before the template lookup and the
                    // insert; nodeId both selects the templates and is stored as the group's
                    // parent template node id.
                    newNodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    newNodeGroup.ParentGroup = ichNodeGroup;
                    newNodeGroup.DataModel.ParentTemplateNodeId = nodeId;

                    //Get Template
                    IEctdTemplate normalTemplate = null;
                    IEctdTemplate extensionTemplate = null;
                    var parentTemplate = ichNodeGroup.Template;
                    var type = string.IsNullOrEmpty(TypeICH) ? parentTemplate.Type : TypeICH;
                    // Templates are fetched by type, the parent template's version and nodeId;
                    // GetNormalTemplate then keeps, per parent node id, the first template that
                    // has no alias.
                    var ts = CreateEctdTemplate().GetEctdTemplates(type, parentTemplate.Version, nodeId).ToList();
                    var normalDictionary = GetNormalTemplate(ts);

                    //sec0 T:="string";NG::Get template alias(default empty)
                    foreach (var template in ts)
                    {
                        // The loop stops at the first template whose header alias matches the
                        // substance's TemplateAlias. With an alias, the group first gets the
                        // alias-free template for this node id, and the aliased one is kept as
                        // extensionTemplate. The dictionary indexer throws KeyNotFoundException if
                        // no alias-free template exists for nodeId. With an empty alias, the
                        // matching template is used directly.
                        if (!StringHelper.Equals(substance.TemplateAlias, template.ReadHeaderTemplateInfo(template.XmlDocument, "alias"), false, true, true))
                            continue;

                        if (!string.IsNullOrEmpty(substance.TemplateAlias))
                        {
                            normalTemplate = normalDictionary[nodeId];
                            //sec3 Assignment(T,Substance Alias:=Substance,NG::Template)  
                            extensionTemplate = template;
                        }
                        else
                        {
                            normalTemplate = template;
                            extensionTemplate = null;
                        }
                        //assign normal template to node group
                        newNodeGroup.Template = normalTemplate;
                        break;
                    }

                    // Without a matching template, no group is made for this node id: nothing is
                    // inserted, audited or linked, and the loop moves to the next node id.
                    if (newNodeGroup.Template == null)
                    {
                        continue;
                    }

                    //Set the new node group sort order
                    newNodeGroup.DataModel.SortOrder = ichNodeGroup.LastChildSortOrder + 1;

                    // Together with the sort order set just above, one past the parent's last
                    // child so that the group comes last, these keys tie the new row to the ICH
                    // group's submission and node group.
                    newNodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                    newNodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                    // Name and manufacturer are added only when non-null, with orders 1 and 2; the
                    // folder name and an inherited flag of "true" are always added, as 3 and 4.
                    var colMetaData = newNodeGroup.Properties as MetaDataCollection;
                    if (colMetaData != null)
                    {
                        if (substance.Name != null) colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.Substance, substance.Name, 1));
                        if (substance.Manufacturer != null) colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.Manufacturer, substance.Manufacturer, 2));

                        colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.SubstanceMetadataFolderName, substance.FolderName, 3));
                        colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.MetaDataIsInherited, "true", 4));
                    }
                    newNodeGroup.Properties = colMetaData;

                    // The group is inserted while it still carries the alias-free template; the
                    // extension template is applied only afterwards, below.
                    newNodeGroup.InsertDb();

                    // Audit trail for Substance metadata
                    var substanceMetadataNameVal = string.Format("'{0}','{1}','{2}'", _metadataVariable.Substance, _metadataVariable.Manufacturer, _metadataVariable.SubstanceMetadataFolderName);
                    // Example: name 'A', manufacturer 'B', folder 'A-B' and node id N give the
                    // value text 'A','B','A-B'' in 'N, which is paired with the three quoted
                    // metadata names built above.
                    var substanceMetadataValueVal = string.Format("'{0}','{1}','{2}'' in '{3}",
                            substance.Name,
                            substance.Manufacturer,
                            substance.FolderName,
                            newNodeGroup.DataModel.ParentTemplateNodeId);

                    if (!string.IsNullOrEmpty(userName))
                    {
                        // An audit failure is logged and not rethrown, so the group stays saved
                        // and creation goes on with the next node id.
                        try
                        {
                            ServiceHelperService.Value.AuditTrailService.Audit(
                                    new TrsHistory(userName,
                                            ichNodeGroup.DataModel.SubmissionKey,
                                            6,
                                            "AuditTrail.SubmissionMetadata.Created.2",
                                            substanceMetadataValueVal,
                                            substanceMetadataNameVal
                                    )
                            );
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Unable to save audit trail for Metadata: " + substanceMetadataNameVal + " - value: " + substanceMetadataValueVal, exception);
                        }
                    }

                    // Add new node group into parent collection
                    var colNodeGroup = ichNodeGroup.NodeGroups as NodeGroupCollection;
                    // When NodeGroups is not a NodeGroupCollection, the group is saved in the
                    // database but not added to the in-memory children.
                    if (colNodeGroup != null)
                    {
                        colNodeGroup.Add(newNodeGroup);
                        newNodeGroup.ParentGroup.RefreshRelation();
                        if (extensionTemplate != null)
                        {
                            //should keep normal CTD template before to save metadata
                            //if change to extension template, the node template will be normalTemplate.Guid + extensionTemplate.GUID
                            //so assign extension CTD template after save new substance metadata
                            newNodeGroup.Template = extensionTemplate;
                            // After the switch to the extension template, the row is updated, and
                            // the add and refresh steps are repeated with the group now carrying
                            // that template.
                            newNodeGroup.UpdateDb();
                            colNodeGroup.Add(newNodeGroup);
                            newNodeGroup.ParentGroup.RefreshRelation();
                        }
                        ichNodeGroup.NodeGroups = colNodeGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the substance named in a drug-substance title when the submission has none with
        /// the same name and manufacturer, compared without case. The title must yield both parts,
        /// or nothing happens. Creation runs on a new factory-built instance through the
        /// two-argument CreateSubstances, so no audit record is written, and that method's own
        /// existence check and folder-name update also apply.
        /// </summary>
        public virtual void CreateDrugSubstance(string substanceTitle, ISubmission submission)
        {
            var drugSubstanceHashTable = GetDrugSubstance(substanceTitle);
            if (drugSubstanceHashTable.Count <= 0)
            {
                return;
            }

            var substance = drugSubstanceHashTable[_metadataVariable.Substance].ToString();
            var manufacturer = drugSubstanceHashTable[_metadataVariable.Manufacturer].ToString();

            if (IsSubstanceExists(drugSubstanceHashTable, submission) == false)
            {
                var ichNodeGroup = submission.IchNodeGroup;
                SubstanceCollection substanceCollection = new SubstanceCollection();
                // May be empty when another substance in the submission already uses the derived
                // folder name.
                var folderName = GetSubstanceFolderName(substance, manufacturer, submission);
                var ss = CreateSubstanceWith3Params(substance, manufacturer, folderName);
                substanceCollection.Add(ss);
                ss.CreateSubstances(substanceCollection.ToArray(), ichNodeGroup);
            }
        }

        /// <summary>
        /// Returns the first folder that has the target folder's template node id, carries metadata
        /// matching the title's substance and manufacturer, and can hold leaves. Returns null when
        /// the title yields no pair or no folder qualifies.
        /// </summary>
        public virtual IFolderObject GetDrugSubstanceFolder(ISubmission submission, IFolderObject targetFolder, string substanceTitle)
        {
            var folders = submission.FindFolders(targetFolder.TemplateNodeID);
            var drugSubstanceHashTable = GetDrugSubstance(substanceTitle);

            if (drugSubstanceHashTable.Count <= 0)
            {
                return null;
            }

            foreach (var folderObject in folders)
            {
                if (IsSubstanceMetadata(folderObject, drugSubstanceHashTable) && folderObject.CanHaveLeaf)
                {
                    return folderObject;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Builds a substance from acknowledged metadata without saving it. Substance and
        /// Manufacturer are mandatory, and the folder name is excluded from validation. Failed
        /// validation and any exception both end in a logged error and a null result.
        /// </summary>
        public virtual ISubstance CreateSubstance(MetaDataGroupAckInfo metaDataInfo, ISubmission submission)
        {
            try
            {
                var mandatoryFields = new List<string>
                {
                    "Substance",
                    "Manufacturer"
                };
                var ignoreFields = new List<string>
                {
                    "SubstanceMetadataFolderName"
                };

                var isValid = metaDataInfo.Validate(mandatoryFields, ignoreFields, InvalidMetaDataErrorMsg);

                if (!isValid)
                {
                    if (!string.IsNullOrEmpty(metaDataInfo.Error))
                    {
                        Log.Error(metaDataInfo.Error);
                    }
                    return null;
                }

                // GetMetaDataValue yields null for a field that is missing or whose Status is
                // false.
                var substance = GetMetaDataValue(metaDataInfo, "Substance");
                var manufacturer = GetMetaDataValue(metaDataInfo, "Manufacturer");
                var folderName = GetMetaDataValue(metaDataInfo, "SubstanceMetadataFolderName");

                // Without a folder name, the same derivation as GetSubstanceFolderName is used,
                // for example 'Aspirin' and 'Acme' become 'Aspirin-Acme' before FormatTitle, which
                // is called with 64 as its second argument. Unlike there, the result is not
                // checked against existing folders.
                if (string.IsNullOrEmpty(folderName))
                {
                    //temporarily we will just use the d3+MD
                    folderName = GlobalCommonService.Value.FormatTitle((substance + "-" + manufacturer).Trim(), 64);
                }

                return CreateSubstanceWith3Params(substance, manufacturer, folderName);
            }
            catch (Exception ex)
            {
                Log.Error("CreateSubstance threw ex", ex);
                return null;
            }
        }

        #region Private functions

        /// <summary>
        /// Derives 'substance-manufacturer', trims it and passes it through FormatTitle; for
        /// example, 'Aspirin' and 'Acme' give 'Aspirin-Acme' if FormatTitle leaves it unchanged. If
        /// a substance already under the submission root has exactly that folder name
        /// (case-sensitive), an empty string is returned instead.
        /// </summary>
        private string GetSubstanceFolderName(string substance, string manufacturer, ISubmission submission)
        {
            var folderName = substance + "-" + manufacturer;
            folderName = GlobalCommonService.Value.FormatTitle(folderName.Trim(), 64);
            var listSubstances = GetListSubstances(submission.RootNodeGroup);
            foreach (Substance targetSubstance in listSubstances)
            {
                if (targetSubstance.FolderName.Equals(folderName))
                {
                    return string.Empty;
                }
            }
            return folderName;
        }

        /// <summary>
        /// True when the folder's node group has metadata whose trimmed substance and manufacturer
        /// equal the table's values, ignoring case. ht must hold both keys, which GetDrugSubstance
        /// ensures for any non-empty table.
        /// </summary>
        private bool IsSubstanceMetadata(IFolderObject folder, Hashtable ht)
        {
            var colMetadata = folder.NodeGroup.Properties as MetaDataCollection;
            if (colMetadata == null || colMetadata.Count <= 0)
            {
                return false;
            }
            var substance = colMetadata.GetMetaDataValue(_metadataVariable.Substance);
            var manufacturer = colMetadata.GetMetaDataValue(_metadataVariable.Manufacturer);

            if (String.Compare(ht[_metadataVariable.Substance].ToString(), substance.Trim(), true) == 0
                && String.Compare(ht[_metadataVariable.Manufacturer].ToString(), manufacturer.Trim(), true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares only name and manufacturer, ignoring case, against the substances listed from
        /// the submission root; unlike the INodeGroup overload, folder names play no part here.
        /// </summary>
        private bool IsSubstanceExists(Hashtable drugSubstance, ISubmission submission)
        {
            var substance = drugSubstance[_metadataVariable.Substance].ToString();
            var manufacturer = drugSubstance[_metadataVariable.Manufacturer].ToString();

            var listSubstances = GetListSubstances(submission.RootNodeGroup);

            if (listSubstances.Length == 0) return false;

            foreach (Substance targetSubstance in listSubstances)
            {
                if (string.Compare(substance, targetSubstance.Name, true) == 0
                    && string.Compare(manufacturer, targetSubstance.Manufacturer, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the manufacturer and substance nodes from the title through MetaDataService, using
        /// lower-cased node names. Both keys are stored only when both values are non-empty, so the
        /// table holds either two entries or none, and callers test Count for that.
        /// </summary>
        private Hashtable GetDrugSubstance(string title)
        {
            var columns = new Hashtable();
            var manufacturer = MetaDataService.Value.ExtractMetdataDataFromTitle(title, _metadataVariable.ManufacturerNode.ToLower());
            var substance = MetaDataService.Value.ExtractMetdataDataFromTitle(title, _metadataVariable.SubstanceNode.ToLower());
            if (manufacturer.Length > 0 && substance.Length > 0)
            {
                columns[_metadataVariable.Manufacturer] = manufacturer;
                columns[_metadataVariable.Substance] = substance;
            }
            return columns;
        }

        /// <summary>
        /// Empty for a null or empty list; otherwise the alias-free templates keyed by parent node
        /// id.
        /// </summary>
        private Dictionary<string, IEctdTemplate> GetNormalTemplate(IEnumerable<IEctdTemplate> templateCol)
        {
            var colNormal = new Dictionary<string, IEctdTemplate>();
            if (templateCol == null || templateCol.Count() == 0) return colNormal;
            colNormal = AddToDictionaryTemplate(templateCol, _templateNodeId);
            return colNormal;
        }

        /// <summary>
        /// The templates without an alias, by the substance node they extend; the first such
        /// template of a node is kept.
        /// </summary>
        private static Dictionary<string, IEctdTemplate> AddToDictionaryTemplate(IEnumerable<IEctdTemplate> templateCol, TemplateNodeId templateNodeId)
        {
            var substanceNodeIds = new[] { templateNodeId.IchM23S, templateNodeId.IchM32S, templateNodeId.IchM32A1, templateNodeId.IchM32A2 };
            var colNormal = new Dictionary<string, IEctdTemplate>();
            foreach (var template in templateCol)
            {
                // The key is the template's own ParentTemplateNodeID, which CreateSubstances later
                // looks up with the node id it queried templates for.
                var nodeId = template.ParentTemplateNodeID;
                if (!substanceNodeIds.Contains(nodeId) || colNormal.ContainsKey(nodeId)) continue;
                if (string.IsNullOrEmpty(template.ReadHeaderTemplateInfo(template.XmlDocument, "alias")))
                {
                    colNormal.Add(nodeId, template);
                }
            }
            return colNormal;
        }

        /// <summary>
        /// Searches the IchM23S and IchM32S groups under ichNodeGroup for a non-product group with
        /// the same name and manufacturer. An exact folder-name match returns true at once. For a
        /// match with another folder name, the folder-name metadata is updated or created and
        /// saved, and the group counts as existing. The loop then continues, so each such group
        /// gets the new folder name before true is returned.
        /// </summary>
        private bool IsSubstanceExists(ISubstance newSubstance, INodeGroup ichNodeGroup)
        {
            var nodeIds = new ArrayList(TemplateNodeIds);

            nodeIds.Remove(_templateNodeId.IchM32A1);
            nodeIds.Remove(_templateNodeId.IchM32A2);

            var nodeGroups = ichNodeGroup.GetNodeGroups((string[])nodeIds.ToArray(typeof(string)));
            var isExist = false;
            foreach (var ng in nodeGroups)
            {
                var metaDataCol = ng.Properties as MetaDataCollection;
                if (metaDataCol != null)
                {
                    //To confirm the corrent NodeGroup data type
                    var manufacturer = metaDataCol.GetMetaDataValue(_metadataVariable.Manufacturer, null);
                    var substance = metaDataCol.GetMetaDataValue(_metadataVariable.Substance, null);
                    var dosageForm = metaDataCol.GetMetaDataValue(_metadataVariable.DosageForm, null);
                    var dosageStrength = metaDataCol.GetMetaDataValue(_metadataVariable.DosageStrength, null);
                    var product = metaDataCol.GetMetaDataValue(_metadataVariable.Product, null);

                    // Unlike GetListSubstances, empty values count as absent here when deciding
                    // whether the group is a product.
                    if (ProductService.Value.IsProduct(!string.IsNullOrEmpty(substance), !string.IsNullOrEmpty(dosageForm), !string.IsNullOrEmpty(dosageStrength),
                                                                !string.IsNullOrEmpty(product), !string.IsNullOrEmpty(manufacturer)))
                    {
                        continue;
                    }
                    else if (StringHelper.Equals(substance, newSubstance.Name, true, false, false) && StringHelper.Equals(manufacturer, newSubstance.Manufacturer, true, false, false))
                    {
                        IMetaData metadata = metaDataCol.GetMetaData(_metadataVariable.SubstanceMetadataFolderName) as MetaData;
                        var folderName = (metadata != null ? metadata.Value : string.Empty);
                        if (StringHelper.Equals(folderName, newSubstance.FolderName, true, true, true))
                        {
                            //substance is exists
                            return true;
                        }
                        else if (metadata != null)
                        {
                            metadata.Value = newSubstance.FolderName;
                            metadata.UpdateDb();
                        }
                        else
                        {
                            // A new folder-name entry takes the next order after the existing
                            // entries and is inserted on its own before the group itself is
                            // updated.
                            metadata = CreateMetaDataWithParam(ng, _metadataVariable.SubstanceMetadataFolderName, newSubstance.FolderName, metaDataCol.Count + 1);
                            if (metaDataCol != null) metaDataCol.Add(metadata);
                            metadata.InsertDb();
                        }                        
                        ng.UpdateDb();
                        isExist = true;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            return isExist;
        }

        /// <summary>
        /// Creates the node groups for one substance the same way as the loop body of
        /// CreateSubstances, but without the existence check, and always with the parent template's
        /// type rather than TypeICH.
        /// </summary>
        private void CreateSubstance(ISubstance substance, INodeGroup ichNodeGroup, string userName)
        {
            foreach (var nodeId in TemplateNodeIds)
            {
                if (nodeId == _templateNodeId.IchM32A1 || nodeId == _templateNodeId.IchM32A2)
                {
                    continue;
                }

                // Create NodeGroup with parent
                var newNodeGroup = CreateNodeGroup();
                newNodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                newNodeGroup.ParentGroup = ichNodeGroup;
                newNodeGroup.DataModel.ParentTemplateNodeId = nodeId;

                //Get Template
                IEctdTemplate normalTemplate = null;
                IEctdTemplate extensionTemplate = null;
                var parentTemplate = ichNodeGroup.Template;

                var ts = CreateEctdTemplate().GetEctdTemplates(parentTemplate.Type, parentTemplate.Version, nodeId).ToList();
                var normalDictionary = GetNormalTemplate(ts);

                //sec0 T:="string";NG::Get template alias(default empty)
                foreach (var template in ts)
                {
                    if (!StringHelper.Equals(substance.TemplateAlias, template.ReadHeaderTemplateInfo(template.XmlDocument, "alias"), false, true, true))
                        continue;

                    if (!string.IsNullOrEmpty(substance.TemplateAlias))
                    {
                        normalTemplate = normalDictionary[nodeId];
                        //sec3 Assignment(T,Substance Alias:=Substance,NG::Template)  
                        extensionTemplate = template;
                    }
                    else
                    {
                        normalTemplate = template;
                        extensionTemplate = null;
                    }
                    //assign normal template to node group
                    newNodeGroup.Template = normalTemplate;
                    break;
                }

                if (newNodeGroup.Template == null)
                {
                    continue;
                }

                //Set the new node group sort order
                newNodeGroup.DataModel.SortOrder = ichNodeGroup.LastChildSortOrder + 1;

                newNodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                newNodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                var colMetaData = newNodeGroup.Properties as MetaDataCollection;
                if (colMetaData != null)
                {
                    if (substance.Name != null) colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.Substance, substance.Name, 1));
                    if (substance.Manufacturer != null) colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.Manufacturer, substance.Manufacturer, 2));

                    colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.SubstanceMetadataFolderName, substance.FolderName, 3));
                    colMetaData.Add(CreateMetaDataWithParam(newNodeGroup, _metadataVariable.MetaDataIsInherited, "true", 4));
                }
                newNodeGroup.Properties = colMetaData;

                newNodeGroup.InsertDb();

                // Audit trail for Substance metadata
                var substanceMetadataNameVal = string.Format("'{0}','{1}','{2}'", _metadataVariable.Substance, _metadataVariable.Manufacturer, _metadataVariable.SubstanceMetadataFolderName);
                var substanceMetadataValueVal = string.Format("'{0}','{1}','{2}'' in '{3}",
                        substance.Name,
                        substance.Manufacturer,
                        substance.FolderName,
                        newNodeGroup.DataModel.ParentTemplateNodeId);

                if (!string.IsNullOrEmpty(userName))
                {
                    try
                    {
                        ServiceHelperService.Value.AuditTrailService.Audit(
                                new TrsHistory(userName,
                                        ichNodeGroup.DataModel.SubmissionKey,
                                        6,
                                        "AuditTrail.SubmissionMetadata.Created.2",
                                        substanceMetadataValueVal,
                                        substanceMetadataNameVal
                                )
                        );
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Unable to save audit trail for Metadata: " + substanceMetadataNameVal + " - value: " + substanceMetadataValueVal, exception);
                    }
                }

                // Add new node group into parent collection
                var colNodeGroup = ichNodeGroup.NodeGroups as NodeGroupCollection;
                if (colNodeGroup != null)
                {
                    colNodeGroup.Add(newNodeGroup);
                    newNodeGroup.ParentGroup.RefreshRelation();
                    if (extensionTemplate != null)
                    {
                        //should keep normal CTD template before to save metadata
                        //if change to extension template, the node template will be normalTemplate.Guid + extensionTemplate.GUID
                        //so assign extension CTD template after save new substance metadata
                        newNodeGroup.Template = extensionTemplate;
                        newNodeGroup.UpdateDb();
                        colNodeGroup.Add(newNodeGroup);
                        newNodeGroup.ParentGroup.RefreshRelation();
                    }
                    ichNodeGroup.NodeGroups = colNodeGroup;
                }
            }
        }

        /// <summary>
        /// Takes the first entry whose MappingName equals the name exactly; a missing entry and one
        /// whose Status is false both give null.
        /// </summary>
        private string GetMetaDataValue(MetaDataGroupAckInfo metaDataInfo, string metaDataName)
        {
            var metaData = metaDataInfo.MetaData.Where(md => md.MappingName == metaDataName).FirstOrDefault();
            return (metaData != null && metaData.Status) ? metaData.Value : null;
        }

        private bool IsMetaDataValid(string value)
        {
            const string specialRule = "^[\\p{Ll}\\p{Lu}\\p{Lt}\\p{Lo}\\p{Nd}\\p{Sk}\\p{Lm}]*([^<>&'\"]*[\\p{Z}\\p{Ll}\\p{Lu}\\p{Lt}\\p{Lo}\\p{Nd}\\p{Sk}\\p{Lm}]+)*[^<>&'\"]+";

            Validator validator = new Validator();
            return validator.IsValid(value, specialRule);
        }

        #endregion
    }
}
