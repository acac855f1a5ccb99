/*
 * Gives a web API its ICH regional metadata for an eCTD submission: substances, products,
 * indications, novel excipients, 3.2.A product entries and per-product excipients. Every operation
 * goes through an IMetaDataService that the caller passes in; this code converts the service's row
 * lists into model objects, validates user input, and passes on add, modify, delete, sort and
 * substance-template changes. GetMetaData loads each kind of metadata, converts it, and then
 * merges matching "related" rows into it by appending their node group IDs as comma-separated
 * lists. The validators run ordered checks and stop at the first failure, so they return either an
 * empty list or a single ErrorObject. Logic that depends on the ICH version is found through the
 * ICH package that the injected TrsApplication factory returns for the submission's IchVersion, so
 * the Unity-injected delegates must be set before any method that uses them is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Microsoft.Extensions.Localization;
using log4net;

using VELTATIA.TRS.API.eCTD.Plugin.Models;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.ICH.Base.Interface.Services;
using VELTATIA.TRS.Common.ICH.Base.Logic.Services;

using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Core.Base;
using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;
using MetaDataCollection = VELTATIA.TRS.API.eCTD.Plugin.Models.MetaDataCollection;
using EctdTemplate = VELTATIA.TRS.Common.Core.Logic.EctdTemplate;
using TemplateNodeId = VELTATIA.TRS.eCTD.ICH.Base.Logic.TemplateNodeId;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Keeps no per-submission state: every public method receives the submission and metadata
    /// service it works on. The only values held on the instance are the lazily created
    /// FrameworkCommon and the default TemplateNodeIdObject. Most async methods do synchronous work
    /// and wrap the result in Task.FromResult, so they finish on the caller's thread before the
    /// returned task is handed back.
    /// </summary>
    public class IchMetaData
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection once when the
        /// type is first initialised.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The default set of template node IDs. Only Get32axTemplate reads it; the
        /// substance-template methods use the version-specific set from GetTemplateNodeIdInstance
        /// instead. It is virtual, so a derived class can supply a different set.
        /// </summary>
        protected virtual ITemplateNodeId TemplateNodeIdObject { get; } = new TemplateNodeId();

        /// <summary>
        /// Stays null until the FrameworkCommon getter first runs with a factory assigned.
        /// </summary>
        private FrameworkCommon _frameworkCommon;
        
        /// <summary>
        /// Unity injects this factory. The FrameworkCommon getter calls it at most once per
        /// instance, provided it returns a non-null value.
        /// </summary>
        [Dependency]
        public Func<FrameworkCommon> CreateFrameworkCommon { get; set; }

        /// <summary>
        /// Shared by all the validators for FormatTitle and IsMetadataValid.
        /// </summary>
        public FrameworkCommon FrameworkCommon
        {
            get
            {
                // While the factory is unset the getter returns null and the field stays null, so
                // a later read, made after injection, still creates the instance.
                if (_frameworkCommon == null)
                {
                    if (CreateFrameworkCommon != null)
                    {
                        _frameworkCommon = CreateFrameworkCommon();
                    }
                }

                return _frameworkCommon;
            }
        }

        /// <summary>
        /// Invoked at each use, so every modify call hands the service a fresh object's
        /// MoveMetadataLeaf, and every delete call its MoveMetadataLeavesFromCompiledOutput, as the
        /// callback for moving leaves.
        /// </summary>
        [Dependency]
        public Func<EctdFrameworkCommon> GetEctdFrameworkCommon { get; set; }

        /// <summary>
        /// Gets or sets the trs application.
        /// </summary>
        /// <value>
        /// The trs application.
        /// </value>
        [Dependency()]
        public Func<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// Gets a function which gets an EctdApplication.  Injected by Unity, but may be overidden by clients.
        /// </summary>
        [Dependency]
        public Func<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// Gives access to the template manager that Get32axTemplate searches.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Used only by IsAdvancedTemplate, which invokes it each time it runs.
        /// </summary>
        [Dependency]
        public Func<ICHFrameworkCommon> FrameWorkCommonLogic { get; set; }

        /// <summary>
        /// Resolves the indication logic for an ICH version through the chain TrsApplication, then
        /// the ICH MEF package, then its ClientIchDtd. It returns null if the version is empty, if
        /// no package of that interface is found, or if the DTD is not a ClientIchDtd. The
        /// validators call IsMetadataFolderLengthValid on the result without a null check, so they
        /// depend on the submission's version resolving.
        /// </summary>
        protected ICHIndicationLogic IndicationInstance(string ichVersion)
        {
            if (!String.IsNullOrEmpty(ichVersion))
            {
                // The "as" cast turns a package of any other type into null instead of throwing,
                // and the null is then handled by the fall-through to the final return.
                IClientMefPackage currentMEPACkge = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;
                if (currentMEPACkge != null)
                {
                    // The DTD is cast to ClientIchDtd but held as ClientIch; the null check below
                    // covers the case where the cast fails.
                    ClientIch currentICHDTD = currentMEPACkge.EctdIchDtd as ClientIchDtd;
                    if (currentICHDTD != null)
                    {
                        ICHIndicationLogic instance = currentICHDTD.ICHIndicationLogic();
                        return instance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same resolution chain as IndicationInstance, but returns the 3.2.A product
        /// logic that ValidateProduct32 uses to check all six fields in one call.
        /// </summary>
        protected ICHP32AProductMetadataLogic Product32Instance(string ichVersion)
        {
            if (!String.IsNullOrEmpty(ichVersion))
            {
                IClientMefPackage currentMEPACkge = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;
                if (currentMEPACkge != null)
                {
                    ClientIch currentICHDTD = currentMEPACkge.EctdIchDtd as ClientIchDtd;
                    if (currentICHDTD != null)
                    {
                        ICHP32AProductMetadataLogic instance = currentICHDTD.ICHProduct32Logic();
                        return instance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one MetaDataCollection from the submission's top-level ICH node groups.
        /// Substances, products, indications and 3.2.A products are each loaded and converted, and
        /// then related rows from other node groups are merged into the matching primary entries by
        /// appending their node group IDs. Novels are converted without a merge. If a kind has no
        /// primary entries, its related rows are never loaded.
        /// </summary>
        public async Task<object> GetMetaData(
            IEctdApplication openedApp, ISubmission currentSubmission, IMetaDataService metaDataService, IMetadataVariable metaDataVariableService)
        {
            var nodegroupCollection = currentSubmission.IchNodeGroup.NodeGroups;
            // The region configuration can name which ICH node group to read. If the key is
            // missing, the ?. yields null, and both null and an empty string fall back to "ICH".
            // For example, no SpecificICHNodeGroup setting gives "ICH", while a value of "ICH-X"
            // is used as it stands.
            string nodeGroupPrimaryId = currentSubmission.RegionConfiguration.AppSettings.Settings["SpecificICHNodeGroup"]?.Value;
            string defaultSpecificIchNodeGroup = String.IsNullOrEmpty(nodeGroupPrimaryId) ? "ICH" : nodeGroupPrimaryId.ToString();
            List<List<IMetaData>> subStanceCcllection = metaDataService.LoadSubstance(nodegroupCollection, defaultSpecificIchNodeGroup);
            List<List<IMetaData>> productCollection = metaDataService.LoadProduct(nodegroupCollection, defaultSpecificIchNodeGroup);
            List<List<IMetaData>> indicationCollection = metaDataService.LoadIndication(nodegroupCollection, defaultSpecificIchNodeGroup);
            // The concrete MetaDataService type is needed only to read dicNodeGroupId, which the
            // interface does not expose.
            MetaDataService service = metaDataService as MetaDataService;
            List<List<IMetaData>> product32Collection = metaDataService.Load32AProduct(nodegroupCollection, defaultSpecificIchNodeGroup);
            // Read immediately after Load32AProduct. Its keys are later used as indexes into the
            // product32 list, and its values become those entries' NodeGroupId.
            Dictionary<int, long> nodegroupId = service.dicNodeGroupId;
            List<List<IMetaData>> noveCollection = metaDataService.LoadNovel(nodegroupCollection, defaultSpecificIchNodeGroup);
            // ConvertModelSubstance returns an empty list, not null, so the null check below is a
            // guard only.
            List<SubstanceMD> substances = ConvertModelSubstance(subStanceCcllection, metaDataVariableService);
            if (substances != null && substances.Count > 0)
            {
                // The primary substance rows are passed in so the service can load the related
                // substance rows that belong with them.
                List<List<IMetaData>> relatedCollection = metaDataService.LoadRelatedSubstance(nodegroupCollection, subStanceCcllection, defaultSpecificIchNodeGroup);
                List<SubstanceMD> rndContacts = ConvertModelRelatedSubstances(relatedCollection);
                if (rndContacts != null && rndContacts.Count > 0)
                {
                    // Every related row is matched against the primary substances in order. Only
                    // the first match is updated, because of the break, so a related row adds its
                    // IDs to one substance at most.
                    for (int i = 0; i < rndContacts.Count; i++)
                    {
                        for (int j = 0; j < substances.Count; j++)
                        {
                            // Substance and manufacturer must both match, with spaces and letter
                            // case ignored. For example, "Substance A" and "substancea" are
                            // treated as equal.
                            if (StringHelper.Equals(substances[j].Substance.Value, rndContacts[i].Substance.Value, ignoreSpaces: true, ignoreCasing: true) && StringHelper.Equals(substances[j].Manufacturer.Value, rndContacts[i].Manufacturer.Value, ignoreSpaces: true, ignoreCasing: true))
                            {
                                var rndNodeGroupID = rndContacts[i].Substance.NodeGroupID;
                                var nodeGroupID = substances[j].Substance.NodeGroupID;
                                // A related row with no substance node group ID is skipped and
                                // leaves the matched entry unchanged.
                                if (string.IsNullOrEmpty(rndNodeGroupID))
                                {
                                    break;
                                }
                                // The related IDs are appended to the three fields of the matched
                                // entry. For example, a Substance NodeGroupID of "12" merged with
                                // a related "40" becomes "12,40", and the Manufacturer and
                                // FolderName fields grow the same way.
                                substances[j].Substance.NodeGroupID = substances[j].Substance.NodeGroupID + "," + rndContacts[i].Substance.NodeGroupID;
                                substances[j].Manufacturer.NodeGroupID = substances[j].Manufacturer.NodeGroupID + "," + rndContacts[i].Manufacturer.NodeGroupID;
                                substances[j].FolderName.NodeGroupID = substances[j].FolderName.NodeGroupID + "," + rndContacts[i].FolderName.NodeGroupID;
                                break;
                            }
                        }
                    }
                }
            }

            List<ProductMD> products = ConvertModelProduct(productCollection, metaDataVariableService);
            if (products != null && products.Count > 0)
            {
                // The primary product rows are passed so that only related product rows belonging
                // with them are loaded.
                List<List<IMetaData>> relatedCollection = metaDataService.LoadRelatedProduct(nodegroupCollection, productCollection, defaultSpecificIchNodeGroup);
                List<ProductMD> rndContacts = ConvertModelRelatedProduct(relatedCollection);
                if (rndContacts != null && rndContacts.Count > 0)
                {
                    for (int i = 0; i < rndContacts.Count; i++)
                    {
                        for (int j = 0; j < products.Count; j++)
                        {
                            // A match needs product, dosage form, dosage strength and manufacturer
                            // to be equal, with spaces and letter case ignored.
                            if (StringHelper.Equals(products[j].Product.Value, rndContacts[i].Product.Value, ignoreSpaces: true, ignoreCasing: true) && StringHelper.Equals(products[j].DosageForm.Value, rndContacts[i].DosageForm.Value, ignoreSpaces: true, ignoreCasing: true) && StringHelper.Equals(products[j].DosageStrength.Value, rndContacts[i].DosageStrength.Value, ignoreSpaces: true, ignoreCasing: true) && StringHelper.Equals(products[j].Manufacturer.Value, rndContacts[i].Manufacturer.Value, ignoreSpaces: true, ignoreCasing: true))
                            {
                                // GetNodeGroupList picks the first related field that has a node
                                // group ID and returns the matching primary field's ID with it
                                // appended. That result replaces Product.NodeGroupID, even when
                                // the ID came from another field.
                                var nodeGroupID = GetNodeGroupList(products[j], rndContacts[i]);
                                // If none of the related fields carries a node group ID, the
                                // primary entry is left unchanged.
                                if (string.IsNullOrEmpty(nodeGroupID))
                                {
                                    break;
                                }
                                products[j].Product.NodeGroupID = nodeGroupID;
                                products[j].DosageForm.NodeGroupID = products[j].DosageForm.NodeGroupID + "," + rndContacts[i].DosageForm.NodeGroupID;
                                products[j].DosageStrength.NodeGroupID = products[j].DosageStrength.NodeGroupID + "," + rndContacts[i].DosageStrength.NodeGroupID;
                                products[j].Manufacturer.NodeGroupID = products[j].Manufacturer.NodeGroupID + "," + rndContacts[i].Manufacturer.NodeGroupID;
                                // Only related rows carry a ProductIndex value, because
                                // ConvertModelProduct gives primary entries an empty one. When
                                // that value is present it is copied into the primary entry's
                                // ProductIndex.TemplateName.
                                if (string.IsNullOrEmpty(rndContacts[i].ProductIndex.Value))
                                {
                                    break;
                                }
                                products[j].ProductIndex.TemplateName = rndContacts[i].ProductIndex.Value;
                                break;
                            }
                        }
                    }
                }
            }

            List<IndicationMD> indications = ConvertModelIndication(indicationCollection, metaDataVariableService);
            if (indications != null && indications.Count > 0)
            {
                // The primary rows are not passed here; instead ConvertModelRelatedIndication
                // filters the related rows against indicationCollection.
                List<List<IMetaData>> relatedCollection = metaDataService.LoadRelatedIndication(nodegroupCollection, defaultSpecificIchNodeGroup);
                List<IndicationMD> relatedIndications = ConvertModelRelatedIndication(relatedCollection, indicationCollection);
                if (relatedIndications != null && relatedIndications.Count() > 0)
                {
                    for (int i = 0; i < relatedIndications.Count; i++)
                    {
                        for (int j = 0; j < indications.Count; j++)
                        {
                            // Unlike the other merges, indications are matched with exact,
                            // case-sensitive string equality.
                            if (indications[j].Indication.Value == relatedIndications[i].Indication.Value)
                            {
                                var relatedNodeGroupID = relatedIndications[i].Indication.NodeGroupID;
                                var nodeGroupID = indications[j].Indication.NodeGroupID;
                                if (string.IsNullOrEmpty(relatedNodeGroupID))
                                {
                                    break;
                                }
                                // Joins the two IDs and then trims outer commas and spaces. For
                                // example, "3" and "7" become "3,7", and an empty primary ID with
                                // a related "7" becomes ",7", which is trimmed to "7".
                                var newNodeGroupId = $"{nodeGroupID},{relatedNodeGroupID}";
                                indications[j].Indication.NodeGroupID = newNodeGroupId.Trim(',').Trim();
                                break;
                            }
                        }
                    }
                }
            }
            List<Product32AMD> product32 = ConvertModelProduct32A(product32Collection, metaDataVariableService);
            if (product32 != null && product32.Count > 0)
            {
                // Loads the related 3.2.A rows. The service dictionary is then read again, so
                // nodegroupIdRelated reflects it after this second load.
                List<List<IMetaData>> relatedProduct32 = metaDataService.LoadRelatedProduct32(nodegroupCollection, product32Collection, defaultSpecificIchNodeGroup);
                Dictionary<int, long> nodegroupIdRelated = service.dicNodeGroupId;
                List<Product32AMD> relatedCollection = ConvertModelRelatedProduct32(relatedProduct32);
                if (relatedCollection != null && relatedCollection.Count > 0)
                {
                    for (int i = 0; i < relatedCollection.Count; i++)
                    {
                        for (int j = 0; j < product32.Count; j++)
                        {
                            // A match needs all five value fields to be equal under the same
                            // helper, with its three flags passed by position.
                            if (StringHelper.Equals(product32[j].Product.Value, relatedCollection[i].Product.Value, true, true, false) && StringHelper.Equals(product32[j].Substance.Value, relatedCollection[i].Substance.Value, true, true, false) && StringHelper.Equals(product32[j].DosageForm.Value, relatedCollection[i].DosageForm.Value, true, true, false) && StringHelper.Equals(product32[j].DosageStrength.Value, relatedCollection[i].DosageStrength.Value, true, true, false) && StringHelper.Equals(product32[j].Manufacturer.Value, relatedCollection[i].Manufacturer.Value, true, true, false))
                            {
                                // The five fields are appended to without an emptiness check. A
                                // related ID of "" therefore turns "5" into "5,".
                                product32[j].Product.NodeGroupID = product32[j].Product.NodeGroupID + "," + relatedCollection[i].Product.NodeGroupID;
                                product32[j].Substance.NodeGroupID = product32[j].Substance.NodeGroupID + "," + relatedCollection[i].Substance.NodeGroupID;
                                product32[j].DosageForm.NodeGroupID = product32[j].DosageForm.NodeGroupID + "," + relatedCollection[i].DosageForm.NodeGroupID;
                                product32[j].DosageStrength.NodeGroupID = product32[j].DosageStrength.NodeGroupID + "," + relatedCollection[i].DosageStrength.NodeGroupID;
                                product32[j].Manufacturer.NodeGroupID = product32[j].Manufacturer.NodeGroupID + "," + relatedCollection[i].Manufacturer.NodeGroupID;
                                break;
                            }
                        }
                    }
                }
                // Each dictionary key is used as a position in product32, so every key must be
                // below product32.Count, and its value, as text, becomes that entry's NodeGroupId.
                // For example, {0: 101} sets product32[0].NodeGroupId to "101".
                if (nodegroupId != null && nodegroupId.Count > 0)
                {
                    foreach (var item in nodegroupId)
                    {
                        product32[item.Key].NodeGroupId = item.Value.ToString();
                    }
                }
                // Related keys are appended instead of overwriting. With product32[0].NodeGroupId
                // already "101" and the entry {0: 202}, the result is "101,202"; on an empty
                // NodeGroupId the result would be just "202".
                if (nodegroupIdRelated != null && nodegroupIdRelated.Count > 0)
                {
                    foreach (var item in nodegroupIdRelated)
                    {
                        product32[item.Key].NodeGroupId = String.IsNullOrEmpty(product32[item.Key].NodeGroupId) ? item.Value.ToString() : product32[item.Key].NodeGroupId + "," + item.Value.ToString();
                    }
                }
            }

            // Novel excipients are only converted; no related rows are loaded for them.
            List<NovelMD> novele = ConvertModelNovel(noveCollection, metaDataVariableService);
            var result = new MetaDataCollection()
            {
                Substances = substances,
                Products = products,
                Indications = indications,
                Novels = novele,
                Product32A = product32,
            };
            // Every step above is synchronous, so the returned task is already complete.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns a MetaDataCollection in which only Excipients is set, holding the excipient rows
        /// the service finds for the selected product ID.
        /// </summary>
        public async Task<object> LoadExcipient(string selectedMetaDataProductId, ISubmission currentSubmission, IMetaDataService metaDataService, IMetadataVariable metaDataVariableService)
        {
            List<List<IMetaData>> excipientCollection = metaDataService.LoadExcipient(selectedMetaDataProductId, currentSubmission);
            List<ExcipientMD> excipients = ConvertModelExcipient(excipientCollection, metaDataVariableService);
            var result = new MetaDataCollection()
            {
                Excipients = excipients,
            };
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Add a substance.
        /// </summary>
        /// <param name="newMetaDataObject"></param>
        /// <param name="currentSubmission"></param>
        /// <param name="metaDataService"></param>
        /// <param name="selectedMappingName"></param>
        /// <returns>The added substance, manufacturer and folder name.</returns>
        public async Task<SubstanceMD> Add(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, string selectedMappingName)
        {
            // Expects at least three entries in the order substance, manufacturer, folder name; a
            // shorter list throws ArgumentOutOfRangeException before the service is called.
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            string value3 = newMetaDataObject[2].Value;
            // AddSubstance runs synchronously here, and Task.FromResult only wraps what it
            // returns. The result must hold at least three strings, which are read by position
            // below.
            List<string> result = await Task.FromResult(metaDataService.AddSubstance(value1, value2, value3, currentSubmission, selectedMappingName));
            return new SubstanceMD()
            {
                Substance = new MetaDataObject { Value = result[0] },
                Manufacturer = new MetaDataObject { Value = result[1] },
                FolderName = new MetaDataObject { Value = result[2] },
            };
        }

        /// <summary>
        /// Passes the first three values and the mapping name to the service's three-value
        /// AddICHSameData overload; AddICHSameDataProduct uses the five-value overload.
        /// </summary>
        public async Task<List<string>> AddICHSameData(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, string mappingName, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            string value3 = newMetaDataObject[2].Value;
            return await Task.FromResult(metaDataService.AddICHSameData(value1, value2, value3, currentSubmission, mappingName));
        }

        /// <summary>
        /// Passes on the first three values in order, so the list layout must match the one used by
        /// Add.
        /// </summary>
        public async Task<List<string>> AddICHData(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, string mappingName, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            string value3 = newMetaDataObject[2].Value;
            return await Task.FromResult(metaDataService.AddICHData(value1, value2, value3, currentSubmission, mappingName));
        }

        /// <summary>
        /// Checks permission for the fixed metadata kind "Substance".
        /// </summary>
        public async Task<bool> CanAddMetadata(ISubmission currentSubmission, IMetaDataService metaDataService)
        {
            return await Task.FromResult(metaDataService.CanAddMetadata(currentSubmission, "Substance"));
        }

        /// <summary>
        /// The same check as CanAddMetadata, except that the caller names the metadata kind.
        /// </summary>
        public async Task<bool> CanAddMetadataICH(ISubmission currentSubmission, IMetaDataService metaDataService, string name)
        {
            return await Task.FromResult(metaDataService.CanAddMetadata(currentSubmission, name));
        }

        /// <summary>
        /// The service takes substance and manufacturer first and the submission last, which is a
        /// different order from this method's parameters.
        /// </summary>
        public async Task<int> CountNg32ax(ISubmission currentSubmission, IMetaDataService metaDataService, string substance, string manufacturer)
        {
            return await Task.FromResult(metaDataService.CountNg32ax(substance, manufacturer, currentSubmission));
        }

        /// <summary>
        /// updateMetaDataObject[0] holds the new substance, manufacturer and folder name, and
        /// updateMetaDataObject[1][0] carries the node group IDs of the entry being changed. Those
        /// IDs are resolved to a NodeGroupCollection, and the service receives them together with
        /// the MoveMetadataLeaf callback.
        /// </summary>
        public async Task<bool> ModifySubstance(List<List<MetaDataObject>> updateMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, bool userModify)
        {
            string value1 = updateMetaDataObject[0][0].Value;
            string value2 = updateMetaDataObject[0][1].Value;
            string value3 = updateMetaDataObject[0][2].Value;
            string str = updateMetaDataObject[1][0].NodeGroupID;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, str);
            return await Task.FromResult(metaDataService.UpdateSubstance(value1, value2, value3, currentSubmission, userModify, nodeGroups, GetEctdFrameworkCommon().MoveMetadataLeaf));
        }

        /// <summary>
        /// Reads five values in order from the single list; the node group IDs come from a separate
        /// parameter and are resolved before the update.
        /// </summary>
        public async Task<List<string>> ModifyICHDataProduct(List<MetaDataObject> metaDataObject, ISubmission currentSubmission, string nodeGroupId, IMetaDataService metaDataService, bool userModify)
        {
            string value1 = metaDataObject[0].Value;
            string value2 = metaDataObject[1].Value;
            string value3 = metaDataObject[2].Value;
            string value4 = metaDataObject[3].Value;
            string value5 = metaDataObject[4].Value;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, nodeGroupId);
            return await Task.FromResult(metaDataService.ModifyICHDataProduct(value1, value2, value3, value4, value5, currentSubmission, nodeGroups, GetEctdFrameworkCommon().MoveMetadataLeaf, userModify));
        }


        /// <summary>
        /// Turns each Product32AModel into the six-item list that GetElementStatusProduct32 reads
        /// by position. Only the first item carries the node group IDs. Because every per-item call
        /// completes synchronously, the items run one after another as Select enumerates them, and
        /// Task.WhenAll keeps their input order.
        /// </summary>
        public async Task<IEnumerable<ElementStatus>> GetAllElementStatusProduct32(List<Product32AModel> product32AMDs, bool checkAdd, IMetaDataService metaDataService, ISubmission currentSubmission)
        {
            var elements = await Task.WhenAll(product32AMDs.Select(async product => {
                List<MetaDataObject> newMetaDataObject = new List<MetaDataObject>();
                newMetaDataObject.AddRange(new List<MetaDataObject>()
                {
                new MetaDataObject { Value = product.Product, NodeGroupID = product.NodeGroupID },
                new MetaDataObject { Value = product.Substance , },
                new MetaDataObject { Value = product.DosageForm },
                new MetaDataObject { Value = product.DosageStrength },
                new MetaDataObject { Value = product.Manufacturer },
                new MetaDataObject { Value = product.FolderName },
                });
                return await this.GetElementStatusProduct32(newMetaDataObject, currentSubmission, metaDataService, checkAdd);
            }));
            // Null statuses are left out; the rest keep the order of product32AMDs.
            return await Task.FromResult(elements.Where(result => result != null).ToList());
        }

        /// <summary>
        /// Checks permission for the metadata kind "Product32".
        /// </summary>
        public async Task<bool> CanAddProduct32A(ISubmission currentSubmission, IMetaDataService metaDataService)
        {
            return await Task.FromResult(metaDataService.CanAddMetadata(currentSubmission, "Product32"));
        }

        /// <summary>
        /// Expects six entries in order and passes their values on unchanged; AddICHProduct32Data
        /// is the only add method here that returns a bool instead of a list of strings.
        /// </summary>
        public async Task<bool> AddICHProduct32Data(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            string value3 = newMetaDataObject[2].Value;
            string value4 = newMetaDataObject[3].Value;
            string value5 = newMetaDataObject[4].Value;
            string value6 = newMetaDataObject[5].Value;
            return await Task.FromResult(metaDataService.AddICHProduct32Data(value1, value2, value3, value4, value5, value6, currentSubmission));
        }

        /// <summary>
        /// An empty or null title returns string.Empty at once. Any other title is trimmed and
        /// formatted on the thread pool, with 64 passed as FormatTitle's second argument.
        /// </summary>
        public async Task<string> FormatTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return string.Empty;
            }
            return await Task.Run(() =>
            {
                return FrameworkCommon.FormatTitle(title.Trim(), 64);
            });
        }

        /// <summary>
        /// Validates the indication.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="mdObject">The md object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <param name="CommonLocalizer"></param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateIndication(ISubmission sub, IList<MetaDataObject> mdObject, IMetaDataService Metadataservice, IStringLocalizer CommonLocalizer)
        {
            // Checks run in a fixed order, and the first failure returns a single error. Any
            // exception is logged, not rethrown, and yields a single error.
            List<ErrorObject> errors = new List<ErrorObject>();
            try
            {
                // mdObject[0] is the indication and mdObject[1] its folder name. A missing folder
                // name is replaced by the service's default name built from the indication alone.
                string value1 = mdObject[0].Value;
                string str = mdObject[1].Value;
                if (String.IsNullOrEmpty(str))
                {
                    str = Metadataservice.BuildIndicationDefaultFolderName(value1, null, null, null, null);
                }
                // The folder name is formatted before it is checked, so the checks apply to the
                // name that would be stored. Only the local copy changes; mdObject is left as it
                // was.
                str = FrameworkCommon.FormatTitle(str, 64);
                // IsMetadataValid is given a rule key: "Validate.Metadata" for metadata values,
                // and "Validate.FolderName" for folder names.
                if (!FrameworkCommon.IsMetadataValid(value1, "Validate.Metadata"))
                {
                    // The localizer formats the "InvalidMetadata" message with the rejected value;
                    // ?.Value leaves the message null if the localizer returns null.
                    errors.Add(new ErrorObject { Key = "Indication.Validate", Value = CommonLocalizer["InvalidMetadata", value1]?.Value });
                    return errors;
                }
                if (!FrameworkCommon.IsMetadataValid(str, "Validate.FolderName"))
                {
                    errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = CommonLocalizer["InvalidMetadata", str]?.Value });
                    return errors;
                }
                // The allowed folder length comes from the indication logic for the submission's
                // ICH version.
                if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(str))
                {
                    errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = CommonLocalizer["InvalidMetadata", str]?.Value });
                    return errors;
                }

                // The permission check comes last, so it runs only after all format checks have
                // passed.
                if(!Metadataservice.CanAddMetadata(sub, "Indication"))
                {
                    errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = CommonLocalizer["InvalidMetadata", value1]?.Value });
                    return await Task.FromResult(errors);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed version lookup, is logged and reported as a
                // single error with an empty value in the message.
                Log.Error($"{nameof(ValidateIndication)} thown error", ex);
                errors.Add(new ErrorObject { Key = "Indication.Validate", Value = CommonLocalizer["InvalidMetadata", string.Empty]?.Value });
            }

            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Validates the modify substance.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="mdObject">The md object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <param name="CommonLocalizer"></param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateToModifySubstance(ISubmission sub, IList<List<MetaDataObject>> mdObject, IMetaDataService Metadataservice, IStringLocalizer CommonLocalizer)
        {
            // Checks substance, manufacturer, folder name, folder length and finally update
            // permission, in that order. It reads the new values from mdObject[0] and the existing
            // entry's node group IDs from mdObject[1][0].
            List<ErrorObject> errors = new List<ErrorObject>();
            try
            {
                string value1 = mdObject[0][0].Value;
                string value2 = mdObject[0][1].Value;
                string value3 = mdObject[0][2].Value;
                // Only the local folder name is formatted; the caller's object still holds the
                // unformatted text.
                value3 = FrameworkCommon.FormatTitle(value3, 64);
                if (!FrameworkCommon.IsMetadataValid(value1, "Validate.Metadata"))
                {
                    errors.Add(new ErrorObject { Key = "substance.Validate", Value = CommonLocalizer["InvalidMetadata", value1]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!FrameworkCommon.IsMetadataValid(value2, "Validate.Metadata"))
                {
                    errors.Add(new ErrorObject { Key = "menufac.Validate", Value = CommonLocalizer["InvalidMetadata", value2]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!FrameworkCommon.IsMetadataValid(value3, "Validate.FolderName"))
                {
                    errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = CommonLocalizer["InvalidMetadata", value3]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(value3))
                {
                    errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = CommonLocalizer["InvalidMetadata", value3]?.Value });
                    return await Task.FromResult(errors);
                }
                // The node groups are resolved only after the text checks pass, so a request with
                // invalid input never queries them.
                string str = mdObject[1][0].NodeGroupID;
                NodeGroupCollection nodeGroups = Metadataservice.GetNodeGroups(sub, str);
                if (!Metadataservice.CanUpdateMetadata(nodeGroups))
                {
                    errors.Add(new ErrorObject { Key = "Canupdate.Validate", Value = CommonLocalizer["InvalidMetadata", value1]?.Value });
                    return await Task.FromResult(errors);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ValidateToModifySubstance)} thown error", ex);
                errors.Add(new ErrorObject { Key = "substance.Validate", Value = CommonLocalizer["InvalidMetadata", string.Empty]?.Value });
            }

            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Validates the excipient.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="productObject">The product object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <param name="operation">The operation. 1:Modify; 2: Add</param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateExcipient(ISubmission sub, List<MetaDataObject> productObject, IMetaDataService Metadataservice, string stringNodeGroupExcipient, int operation)
        {
            // productObject holds four product fields at 0 to 3, the excipient at 4 and its folder
            // at 5. Operation 1 checks a modification and operation 2 an addition; any other value
            // returns an empty list. No exception is caught here, and the messages are plain
            // English text rather than localized.
            List<ErrorObject> errors = new List<ErrorObject>();
            var value1 = productObject[0].Value;
            var value2 = productObject[1].Value;
            var value3 = productObject[2].Value;
            var value4 = productObject[3].Value;
            var value5 = productObject[4].Value;
            var excipientFolderName = productObject[5].Value;
            // Resolved before the switch for both operations, though only the modify branch uses
            // the result directly; CanAddExcipient resolves the same string again itself.
            NodeGroupCollection nodeGroups = Metadataservice.GetNodeGroups(sub, stringNodeGroupExcipient);
            var invalid = " is invalid";
            switch (operation)
            {
                case 1://Modify
                    excipientFolderName = FrameworkCommon.FormatTitle(excipientFolderName, 64);
                    if (!FrameworkCommon.IsMetadataValid(value5, "Validate.Metadata"))
                    {
                        errors.Add(new ErrorObject { Key = "Excipient.Validate", Value = value5 + invalid });
                        return await Task.FromResult(errors);
                    }
                    if (!FrameworkCommon.IsMetadataValid(excipientFolderName, "Validate.FolderName"))
                    {
                        errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = excipientFolderName + invalid });
                        return await Task.FromResult(errors);
                    }
                    if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(excipientFolderName))
                    {
                        errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = excipientFolderName + invalid });
                        return await Task.FromResult(errors);
                    }
                    // The excipient's own node group key is parsed from productObject[5]. A null
                    // or non-numeric value throws from long.Parse and reaches the caller.
                    var excipientNodeGroupID = long.Parse(productObject[5].NodeGroupID);
                    if (!Metadataservice.CanUpdateExcipient(excipientNodeGroupID, value1, value2, value3, value4, nodeGroups))
                    {
                        errors.Add(new ErrorObject { Key = "Canupdate.Validate", Value = excipientFolderName + invalid });
                        return await Task.FromResult(errors);
                    }
                    break;
                case 2://Add
                    excipientFolderName = FrameworkCommon.FormatTitle(excipientFolderName, 64);
                    if (!FrameworkCommon.IsMetadataValid(value5, "Validate.Metadata"))
                    {
                        errors.Add(new ErrorObject { Key = "Excipient.Validate", Value = value5 + invalid });
                        return await Task.FromResult(errors);
                    }
                    if (!FrameworkCommon.IsMetadataValid(excipientFolderName, "Validate.FolderName"))
                    {
                        errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = excipientFolderName + invalid });
                        return await Task.FromResult(errors);
                    }
                    if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(excipientFolderName))
                    {
                        errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = excipientFolderName + invalid });
                        return await Task.FromResult(errors);
                    }
                    // CanAddExcipient catches its own exceptions and returns false, so a failure
                    // there is reported as a Canadd error, not thrown.
                    if (!await this.CanAddExcipient(productObject, sub, Metadataservice, stringNodeGroupExcipient))
                    {
                        errors.Add(new ErrorObject { Key = "Canadd.Validate", Value = excipientFolderName + invalid });
                        return await Task.FromResult(errors);
                    }
                    break;
            }
            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Validates the modify.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="metaDataObject">The product object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <param name="nodeGroupId">The node group identifier.</param>
        /// <param name="CommonLocalizer"></param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateToModifyProduct(ISubmission sub, IList<MetaDataObject> metaDataObject,
                                    IMetaDataService Metadataservice, string nodeGroupId, IStringLocalizer CommonLocalizer)
        {
            // Runs nine checks in a fixed order: all fields empty, product, manufacturer, dosage
            // form, dosage strength, folder name, folder length, update permission, and finally
            // any 3.2.A use. The folder name is formatted before it is checked, and any exception
            // becomes a single product.Validate error.
            List<ErrorObject> errors = new List<ErrorObject>();
            try
            {
                // This key is read from the process-wide application settings, not from the
                // submission's RegionConfiguration.
                const string ConfigKey = "AllowAmpersandInDosageAttributes";
                string productTitle = metaDataObject[0].Value;
                string dosageFormTitle = metaDataObject[1].Value;
                string dosageStrengthTitle = metaDataObject[2].Value;
                string menufaTitle = metaDataObject[3].Value;

                var folderName = metaDataObject[4].Value;
                folderName = FrameworkCommon.FormatTitle(folderName, 64);
                // The service decides whether all four product fields count as empty; that check
                // runs before any per-field check.
                if (Metadataservice.ProductMetadataEmpty(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle))
                {
                    errors.Add(new ErrorObject { Key = "ProductMetadata.Empty.Validate", Value = CommonLocalizer["InvalidMetadata", productTitle]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!FrameworkCommon.IsMetadataValid(productTitle, "Validate.Metadata"))
                {
                    errors.Add(new ErrorObject { Key = "product.Validate", Value = CommonLocalizer["InvalidMetadata", productTitle]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!FrameworkCommon.IsMetadataValid(menufaTitle, "Validate.Metadata"))
                {
                    errors.Add(new ErrorObject { Key = "manufacturer.Validate", Value = CommonLocalizer["InvalidMetadata", menufaTitle]?.Value });
                    return await Task.FromResult(errors);
                }

                // The setting changes only the rule used for dosage form and dosage strength;
                // product and manufacturer always use "Validate.Metadata". For example, with the
                // setting true, both dosage fields are checked under
                // "Validate.Metadata.AllowAmpersand".
                var configValidateKey = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings[ConfigKey]) ? "Validate.Metadata.AllowAmpersand" : "Validate.Metadata";
                if (!FrameworkCommon.IsMetadataValid(dosageFormTitle, configValidateKey))
                {
                    errors.Add(new ErrorObject { Key = "dosageForm.Validate", Value = CommonLocalizer["InvalidMetadata", dosageFormTitle]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!FrameworkCommon.IsMetadataValid(dosageStrengthTitle, configValidateKey))
                {
                    errors.Add(new ErrorObject { Key = "dosageStrength.Validate", Value = CommonLocalizer["InvalidMetadata", dosageStrengthTitle]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!FrameworkCommon.IsMetadataValid(folderName, "Validate.FolderName"))
                {
                    errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = CommonLocalizer["InvalidMetadata", folderName]?.Value });
                    return await Task.FromResult(errors);
                }
                if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(folderName))
                {
                    errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = CommonLocalizer["InvalidMetadata", folderName]?.Value });
                    return await Task.FromResult(errors);
                }
                var strNodeGroupId = nodeGroupId;
                NodeGroupCollection nodeGroups = Metadataservice.GetNodeGroups(sub, strNodeGroupId);
                if (!Metadataservice.CanUpdateMetadata(nodeGroups))
                {
                    errors.Add(new ErrorObject { Key = "Canupdate.Validate", Value = CommonLocalizer["InvalidMetadata", productTitle]?.Value });
                    return await Task.FromResult(errors);
                }
                // Any count above zero stops the modification with a CannotModifyAppendix error.
                if (Metadataservice.CountNg32axProduct(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, sub) > 0)
                {
                    errors.Add(new ErrorObject { Key = "CannotModifyAppendix.Validate", Value = CommonLocalizer["InvalidMetadata", productTitle]?.Value });
                    return await Task.FromResult(errors);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ValidateToModifyProduct)} thown error", ex);
                errors.Add(new ErrorObject { Key = "product.Validate", Value = CommonLocalizer["InvalidMetadata", string.Empty]?.Value });
            }

            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Validates to delete product ich.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <param name="nodeGroupId">The node group identifier.</param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateToDeleteProduct(ISubmission sub, IMetaDataService Metadataservice, string nodeGroupId)
        {
            // Checks only update permission on the resolved node groups, and returns a fixed
            // English message when it fails.
            List<ErrorObject> errors = new List<ErrorObject>();
            var strNodeGroupId = nodeGroupId;
            NodeGroupCollection nodeGroups = Metadataservice.GetNodeGroups(sub, strNodeGroupId);
            if (!Metadataservice.CanUpdateMetadata(nodeGroups))
            {
                errors.Add(new ErrorObject { Key = "Canupdate.Validate", Value = "Can not update metadata" });
            }
            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Validates the product32.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateProduct32(ISubmission sub, IList<MetaDataObject> newMetaDataObject, IMetaDataService Metadataservice)
        {
            // The six values are passed by position to the version's 3.2.A logic, which validates
            // them all in one call. The folder name is formatted first, and the same ampersand
            // setting as ValidateToModifyProduct is passed as a flag. Any failure produces the
            // same generic message.
            List<ErrorObject> errors = new List<ErrorObject>();
            string productTitle = newMetaDataObject[0].Value;
            string dosageFormTitle = newMetaDataObject[1].Value;
            string dosageStrengthTitle = newMetaDataObject[2].Value;
            string menufaTitle = newMetaDataObject[3].Value;
            string strengthTitle = newMetaDataObject[4].Value;
            string folderName = newMetaDataObject[5].Value;
            var invalid = "Product32 metadata is invalid";
            folderName = FrameworkCommon.FormatTitle(folderName, 64);
            const string ConfigKey = "AllowAmpersandInDosageAttributes";
            // The setting is converted with ConvertHelper from the process-wide application
            // settings.
            var isUseAmpersand = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings[ConfigKey]);
            if (!Product32Instance(sub.IchVersion).ValidateMetadata(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, strengthTitle, folderName, isUseAmpersand))
            {
                errors.Add(new ErrorObject { Key = "Product32Metadata.Validate", Value = invalid });
                return await Task.FromResult(errors);
            }
            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Validates the nove excipient.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="mdObject">The md object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateNoveExcipient(ISubmission sub, IList<List<MetaDataObject>> mdObject, IMetaDataService Metadataservice)
        {
            // Follows the same steps as the first ValidateIndication: a default folder name when
            // the given one is empty, formatting, value and folder checks, and a length check. It
            // ends by checking permission for the "Novel" kind. Messages are plain English, and
            // exceptions are not caught.
            List<ErrorObject> errors = new List<ErrorObject>();
            string value1 = mdObject[0][0].Value;
            string folderName = mdObject[0][1].Value;
            var invalid = " is invalid";
            if (String.IsNullOrEmpty(folderName))
            {
                // The default folder name comes from the same builder the indication path uses,
                // given only the excipient value.
                folderName = Metadataservice.BuildIndicationDefaultFolderName(value1, null, null, null, null);
            }
            folderName = FrameworkCommon.FormatTitle(folderName, 64);
            if (!FrameworkCommon.IsMetadataValid(value1, "Validate.Metadata"))
            {
                errors.Add(new ErrorObject { Key = "NoveExcipient.Validate", Value = value1 + invalid });
                return errors;
            }
            if (!FrameworkCommon.IsMetadataValid(folderName, "Validate.FolderName"))
            {
                errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = folderName + invalid });
                return errors;
            }
            if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(folderName))
            {
                errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = folderName + invalid });
                return errors;
            }
            if (!Metadataservice.CanAddMetadata(sub, "Novel"))
            {
                errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = folderName + invalid });
                return errors;
            }
            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Forwards the indication (position 0) and its folder name (position 1).
        /// </summary>
        public async Task<List<string>> AddICHIndication(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            return await Task.FromResult(metaDataService.AddICHIndication(value1, value2, currentSubmission));
        }

        /// <summary>
        /// Forwards the novel excipient (position 0) and its folder name (position 1).
        /// </summary>
        public async Task<List<string>> AddICHNovelExcipient(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            return await Task.FromResult(metaDataService.AddICHNovelExcipient(value1, value2, currentSubmission));
        }

        /// <summary>
        /// Passes each field's ID together with its new value, so the service can tell which
        /// elements the indication and folder name are. The node group IDs of the entry come from
        /// updateMetaDataObject[1][0].
        /// </summary>
        public async Task<bool> ModifyICHIndication(List<List<MetaDataObject>> updateMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, bool userModify)
        {
            string value1 = updateMetaDataObject[0][0].Value;
            string id1 = updateMetaDataObject[0][0].ID;
            string value2 = updateMetaDataObject[0][1].Value;
            string id2 = updateMetaDataObject[0][1].ID;
            string str = updateMetaDataObject[1][0].NodeGroupID;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, str);
            return await Task.FromResult(metaDataService.UpdateIndication(id1, value1, id2, value2, currentSubmission, userModify, nodeGroups, GetEctdFrameworkCommon().MoveMetadataLeaf));
        }

        /// <summary>
        /// Validates the indication.
        /// </summary>
        /// <param name="sub">The sub.</param>
        /// <param name="mdObject">The md object.</param>
        /// <param name="Metadataservice">The metadataservice.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="snodegroups">The snodegroups.</param>
        /// <returns>List of error messages.</returns>
        public async Task<List<ErrorObject>> ValidateIndication(ISubmission sub, IList<MetaDataObject> mdObject, IMetaDataService Metadataservice, ISubmission currentSubmission, string snodegroups)
        {
            // Differs from the first overload in four ways: it writes the formatted folder name
            // back into mdObject[1], it does not fill in a default name, it checks update
            // permission instead of add permission, and it uses plain English messages. The length
            // check uses sub, while the node groups are resolved against currentSubmission.
            List<ErrorObject> errors = new List<ErrorObject>();
            string value1 = mdObject[0].Value;
            string folderName = mdObject[1].Value;
            var invalid = " is invalid";
            folderName = FrameworkCommon.FormatTitle(folderName, 64);
            // This write-back means the caller's object holds the formatted folder name even when
            // a later check fails.
            mdObject[1].Value = folderName;
            if (!FrameworkCommon.IsMetadataValid(value1, "Validate.Metadata"))
            {
                errors.Add(new ErrorObject { Key = "Indication.Validate", Value = value1 + invalid });
                return errors;
            }
            if (!FrameworkCommon.IsMetadataValid(folderName, "Validate.FolderName"))
            {
                errors.Add(new ErrorObject { Key = "Foldername.Validate", Value = folderName + invalid });
                return errors;
            }
            if (!IndicationInstance(sub.IchVersion).IsMetadataFolderLengthValid(folderName))
            {
                errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = folderName + invalid });
                return errors;
            }
            NodeGroupCollection nodeGroups = Metadataservice.GetNodeGroups(currentSubmission, snodegroups);
            if (!Metadataservice.CanUpdateMetadata(nodeGroups))
            {
                errors.Add(new ErrorObject { Key = "LengthFolderName.Validate", Value = folderName + invalid });
                return errors;
            }

            return await Task.FromResult(errors);
        }

        /// <summary>
        /// Checks the update folder name.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="oldObject">The old object.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="currentObject">The current object.</param>
        /// <returns>
        ///   <c>true</c> if this instance is check update folder Name the specified current submission; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> CheckUpdateFolderName(ISubmission currentSubmission, List<MetaDataObject> oldObject, IMetaDataService metaDataService, List<MetaDataObject> currentObject)
        {
            // Resolves the node groups from the old entry's first item and checks the new folder
            // name at currentObject[1].
            var nodegroup = oldObject[0].NodeGroupID;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, nodegroup);
            var acceptSubstance = metaDataService.CheckUpdateFolderName(currentSubmission, currentObject[1].Value, nodeGroups);
            return await Task.FromResult(acceptSubstance);
        }

        /// <summary>
        /// Checks the update folder name.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="oldObject">The old object.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="currentObject">The current object.</param>
        /// <returns>
        ///   <c>true</c> if this instance is check update folder name the specified current submission; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> CheckUpdateFolderNameProduct32(ISubmission currentSubmission, List<MetaDataObject> oldObject, IMetaDataService metaDataService, List<MetaDataObject> currentObject)
        {
            // The 3.2.A layout puts the folder name at position 5 of the new values.
            var nodegroup = oldObject[0].NodeGroupID;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, nodegroup);
            var acceptSubstance = metaDataService.CheckUpdateFolderNameProduct32(currentSubmission, currentObject[5].Value, nodeGroups);
            return await Task.FromResult(acceptSubstance);
        }

        /// <summary>
        /// Checks the update folder name.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="oldObject">The old object.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="currentObject">The current object.</param>
        /// <returns>
        ///   <c>true</c> if this instance is check update folder name the specified current submission; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> CheckUpdateFolderNameNovel(ISubmission currentSubmission, List<MetaDataObject> oldObject, IMetaDataService metaDataService, List<MetaDataObject> currentObject)
        {
            // A novel excipient is identified by its old value and element name, not by node
            // groups.
            var tagName = new string[] { oldObject[0].Value, oldObject[0].Name };
            var acceptSubstance = metaDataService.CheckUpdateFolderNameNovel(currentSubmission, currentObject[1].Value, tagName);
            return await Task.FromResult(acceptSubstance);
        }

        /// <summary>
        /// Checks the update folder name substance.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="oldObject">The old object.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="currentObject">The current object.</param>
        /// <returns>
        ///   <c>true</c> if this instance is check update folder name substance the specified current submission; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> CheckUpdateFolderNameSubstance(ISubmission currentSubmission, List<MetaDataObject> oldObject, IMetaDataService metaDataService, List<MetaDataObject> currentObject)
        {
            // A substance is identified by its old substance and manufacturer values, and its new
            // folder name is at position 2.
            var index = new string[] { oldObject[0].Value, oldObject[1].Value };
            var acceptSubstance = metaDataService.CheckUpdateFolderNameSubstance(currentSubmission, currentObject[2].Value, index);
            return await Task.FromResult(acceptSubstance);
        }

        /// <summary>
        /// Checks the update folder name product.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="oldObject">The old object.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="currentObject">The current object.</param>
        /// <returns>
        ///   <c>true</c> if this instance is check update folder name product the specified current submission; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> CheckUpdateFolderNameProduct(ISubmission currentSubmission, List<MetaDataObject> oldObject, IMetaDataService metaDataService, List<MetaDataObject> currentObject)
        {
            // A product is identified by its four old values, and its new folder name is at
            // position 4.
            var index = new string[] { oldObject[0].Value, oldObject[1].Value, oldObject[2].Value, oldObject[3].Value };
            var acceptSubstance = metaDataService.CheckUpdateFolderNameProduct(currentSubmission, currentObject[4].Value, index);
            return await Task.FromResult(acceptSubstance);
        }

        /// <summary>
        /// Resolves the comma-separated node group string, then asks the service whether those
        /// groups can be updated; ValidateProduct32ForDelete uses this.
        /// </summary>
        public async Task<bool> CanUpdateMetadata(ISubmission currentSubmission, IMetaDataService metaDataService, string snodeGroups)
        {
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, snodeGroups);
            var acceptSubstance = metaDataService.CanUpdateMetadata(nodeGroups);
            return await Task.FromResult(acceptSubstance);
        }

        /// <summary>
        /// updateMetaDataObject[1][0] carries the node group IDs. updateMetaDataObject[0] holds six
        /// value and ID pairs in the order product, substance, dosage form, dosage strength,
        /// manufacturer and folder name; all are forwarded along with the MoveMetadataLeaf
        /// callback.
        /// </summary>
        public async Task<bool> ModifyICHProduct32(List<List<MetaDataObject>> updateMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, bool userModify)
        {
            string nodeGroupId = updateMetaDataObject[1][0].NodeGroupID;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, nodeGroupId);
            string product = updateMetaDataObject[0][0].Value;
            string productId = updateMetaDataObject[0][0].ID;
            string substance = updateMetaDataObject[0][1].Value;
            string substanceId = updateMetaDataObject[0][1].ID;
            string dosageForm = updateMetaDataObject[0][2].Value;
            string dosageFormId = updateMetaDataObject[0][2].ID;
            string dosageStrength = updateMetaDataObject[0][3].Value;
            string dosageStrengthId = updateMetaDataObject[0][3].ID;
            string manufacturer = updateMetaDataObject[0][4].Value;
            string manufacturerId = updateMetaDataObject[0][4].ID;
            string folderName = updateMetaDataObject[0][5].Value;
            string folderNameId = updateMetaDataObject[0][5].ID;

            return await Task.FromResult(metaDataService.UpdateProduct32(product, productId, substance, substanceId, dosageForm, dosageFormId, dosageStrength, dosageStrengthId, manufacturer, manufacturerId, folderName, folderNameId, currentSubmission, userModify, nodeGroups, GetEctdFrameworkCommon().MoveMetadataLeaf));
        }

        /// <summary>
        /// Here updateMetaDataObject[1] holds the old value pair used to find the element, not node
        /// group IDs; updateMetaDataObject[0] holds the new excipient and folder name with their
        /// IDs.
        /// </summary>
        public async Task<bool> ModifyICHNovelExcipient(List<List<MetaDataObject>> updateMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, bool userModify)
        {
            string excipient = updateMetaDataObject[0][0].Value;
            string excipientId = updateMetaDataObject[0][0].ID;
            string folderName = updateMetaDataObject[0][1].Value;
            string folderNameId = updateMetaDataObject[0][1].ID;
            var tagName = new string[] { updateMetaDataObject[1][0].Value, updateMetaDataObject[1][1].Value };
            return await Task.FromResult(metaDataService.UpdateNovelExcipient(excipientId, excipient, folderNameId, folderName, currentSubmission, userModify, tagName, GetEctdFrameworkCommon().MoveMetadataLeaf));
        }

        /// <summary>
        /// Confirms the modify inherit metadata.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="nodegroupCollection">The nodegroup collection.</param>
        /// <returns>1 modify inherited data</returns>
        public async Task<int> ConfirmModifyInheritMetadata(ISubmission currentSubmission, IMetaDataService metaDataService, string nodegroupCollection)
        {
            // Forwards the service's integer result unchanged; the summary above documents 1 as
            // the value for modifying inherited data.
            return await Task.FromResult(metaDataService.AllowSaveMetadataInherit(currentSubmission, nodegroupCollection));
        }

        /// <summary>
        /// Forwards the service's integer answer for the node group string unchanged.
        /// </summary>
        public async Task<int> AllowModifyMetadata(ISubmission currentSubmission, IMetaDataService metaDataService, string nodegroupCollection)
        {
            return await Task.FromResult(metaDataService.AllowModifyMetadata(currentSubmission, nodegroupCollection));
        }

        /// <summary>
        /// Deleting passes the MoveMetadataLeavesFromCompiledOutput callback instead of
        /// MoveMetadataLeaf.
        /// </summary>
        public async Task<bool> DeleteICHIndication(ISubmission currentSubmission, IMetaDataService metaDataService, string nodegroupCollection)
        {
            return await Task.FromResult(metaDataService.DeleteIndication(currentSubmission, nodegroupCollection, GetEctdFrameworkCommon().MoveMetadataLeavesFromCompiledOutput));
        }

        public async Task<bool> DeleteICHNovelExcipient(ISubmission currentSubmission, IMetaDataService metaDataService, string nodegroupCollection)
        {
            return await Task.FromResult(metaDataService.DeleteNovelExcipient(currentSubmission, nodegroupCollection, GetEctdFrameworkCommon().MoveMetadataLeavesFromCompiledOutput));
        }

        public async Task<bool> DeleteICHSubstance(List<MetaDataObject> updateMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, string nodegroupCollection)
        {
            return await Task.FromResult(metaDataService.DeleteSubstance(currentSubmission, nodegroupCollection, GetEctdFrameworkCommon().MoveMetadataLeavesFromCompiledOutput));
        }

        /// <summary>
        /// The only check is update permission for the node groups of mdObject[0]; when it fails,
        /// the error reads "Update metadata is invalid".
        /// </summary>
        public async Task<List<ErrorObject>> ValidateProduct32ForDelete(ISubmission sub, IList<MetaDataObject> mdObject, IMetaDataService Metadataservice)
        {
            List<ErrorObject> errors = new List<ErrorObject>();
            string nodegroup = mdObject[0].NodeGroupID;
            var invalid = " is invalid";
            if (!await CanUpdateMetadata(sub, Metadataservice, nodegroup))
            {
                errors.Add(new ErrorObject { Key = "CanUpdateMetadata.Validate", Value = "Update metadata" + invalid });
                return errors;
            }
            return errors;
        }

        public async Task<bool> DeleteICHProduct32(List<MetaDataObject> updateMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, string nodeGroupId)
        {
            string nodegroup = updateMetaDataObject[0].NodeGroupID;
            // When the first five values are all the literal "[NULL]" and a nodeGroupId is
            // supplied, that parameter takes the place of the element's own node group IDs.
            if (updateMetaDataObject[0].Value == "[NULL]" && updateMetaDataObject[1].Value == "[NULL]" && updateMetaDataObject[2].Value == "[NULL]" && updateMetaDataObject[3].Value == "[NULL]" && updateMetaDataObject[4].Value == "[NULL]" && (!String.IsNullOrEmpty(nodeGroupId)))
            {
                nodegroup = nodeGroupId.ToString();
            }
            return await Task.FromResult(metaDataService.DeleteProduct32(currentSubmission, nodegroup, GetEctdFrameworkCommon().MoveMetadataLeavesFromCompiledOutput));
        }

        /// <summary>
        /// Each inner row must hold at least three items in the order substance, manufacturer,
        /// folder name. A null collection gives an empty list, and so does an empty one.
        /// </summary>
        public List<SubstanceMD> ConvertModelSubstance(List<List<IMetaData>> subStanceCcllection, IMetadataVariable glMdVar)
        {
            List<SubstanceMD> list = new List<SubstanceMD>();
            if (subStanceCcllection != null)
                for (int index = 0; index < subStanceCcllection.Count; ++index)
                {
                    SubstanceMD subStance1 = new SubstanceMD();
                    subStance1.Substance = new MetaDataObject(subStanceCcllection[index][0]);
                    subStance1.Manufacturer = new MetaDataObject(subStanceCcllection[index][1]);
                    subStance1.FolderName = new MetaDataObject(subStanceCcllection[index][2]);
                    SubstanceMD subStance2 = subStance1;
                    list.Add(subStance2);
                }
            return list;
        }

        /// <summary>
        /// Each row must hold the indication at position 0 and its folder name at position 1.
        /// </summary>
        public List<IndicationMD> ConvertModelIndication(List<List<IMetaData>> indicationCollection, IMetadataVariable glMdVar)
        {
            List<IndicationMD> list = new List<IndicationMD>();
            if (indicationCollection != null)
                for (int index = 0; index < indicationCollection.Count; ++index)
                {
                    IndicationMD indicationMd1 = new IndicationMD();
                    indicationMd1.Indication = new MetaDataObject(indicationCollection[index][0]);
                    indicationMd1.FolderName = new MetaDataObject(indicationCollection[index][1]);
                    IndicationMD indicationMd2 = indicationMd1;
                    list.Add(indicationMd2);
                }
            return list;
        }

        /// <summary>
        /// Uses the same three-item layout as ConvertModelSubstance; GetMetaData matches its output
        /// against the primary substances.
        /// </summary>
        public List<SubstanceMD> ConvertModelRelatedSubstances(List<List<IMetaData>> substanceCollection)
        {
            List<SubstanceMD> list = new List<SubstanceMD>();
            if (substanceCollection != null)
                for (int index = 0; index < substanceCollection.Count; ++index)
                {
                    SubstanceMD subStance1 = new SubstanceMD();
                    subStance1.Substance = new MetaDataObject(substanceCollection[index][0]);
                    subStance1.Manufacturer = new MetaDataObject(substanceCollection[index][1]);
                    subStance1.FolderName = new MetaDataObject(substanceCollection[index][2]);
                    SubstanceMD subStance2 = subStance1;
                    list.Add(subStance2);
                }
            return list;
        }

        /// <summary>
        /// Related product rows carry ProductIndex at position 4, where primary rows carry
        /// FolderName, so this result has no FolderName set.
        /// </summary>
        public List<ProductMD> ConvertModelRelatedProduct(List<List<IMetaData>> productCollection)
        {
            List<ProductMD> list = new List<ProductMD>();
            if (productCollection != null)
                for (int index = 0; index < productCollection.Count; ++index)
                {
                    ProductMD productMd1 = new ProductMD();
                    productMd1.Product = new MetaDataObject(productCollection[index][0]);
                    productMd1.DosageForm = new MetaDataObject(productCollection[index][1]);
                    productMd1.DosageStrength = new MetaDataObject(productCollection[index][2]);
                    productMd1.Manufacturer = new MetaDataObject(productCollection[index][3]);
                    productMd1.ProductIndex = new MetaDataObject(productCollection[index][4]);
                    ProductMD productMd2 = productMd1;
                    list.Add(productMd2);
                }
            return list;
        }

        /// <summary>
        /// Uses the same six-item layout as ConvertModelProduct32A: product, substance, dosage
        /// form, dosage strength, manufacturer and folder name.
        /// </summary>
        public List<Product32AMD> ConvertModelRelatedProduct32(List<List<IMetaData>> product32Collection)
        {
            List<Product32AMD> list = new List<Product32AMD>();
            if (product32Collection != null)
                for (int index = 0; index < product32Collection.Count; ++index)
                {
                    Product32AMD product32Amd1 = new Product32AMD();
                    product32Amd1.Product = new MetaDataObject(product32Collection[index][0]);
                    product32Amd1.Substance = new MetaDataObject(product32Collection[index][1]);
                    product32Amd1.DosageForm = new MetaDataObject(product32Collection[index][2]);
                    product32Amd1.DosageStrength = new MetaDataObject(product32Collection[index][3]);
                    product32Amd1.Manufacturer = new MetaDataObject(product32Collection[index][4]);
                    product32Amd1.FolderName = new MetaDataObject(product32Collection[index][5]);
                    Product32AMD product32Amd2 = product32Amd1;
                    list.Add(product32Amd2);
                }
            return list;
        }

        /// <summary>
        /// Keeps only the related rows whose first value exactly equals the first value of some
        /// primary row. The break adds each related row once even if several primary rows match.
        /// For example, with related values A, B, C and primary values B, C, the output is B and C,
        /// in the related rows' order.
        /// </summary>
        public List<IndicationMD> ConvertModelRelatedIndication(List<List<IMetaData>> indicationCollection, List<List<IMetaData>> indication)
        {
            List<IndicationMD> relatedIndications = new List<IndicationMD>();
            if (indicationCollection != null)
            {
                for (int a = 0; a < indicationCollection.Count; ++a)
                {
                    for (int b = 0; b < indication.Count; ++b)
                    {
                        if (indicationCollection[a][0].Value == indication[b][0].Value)
                        {
                            IndicationMD indicationMd1 = new IndicationMD();
                            indicationMd1.Indication = new MetaDataObject(indicationCollection[a][0]);
                            indicationMd1.FolderName = new MetaDataObject(indicationCollection[a][1]);
                            IndicationMD indicationMd2 = indicationMd1;
                            relatedIndications.Add(indicationMd2);
                            break;
                        }
                    }
                }
            }
            return relatedIndications;
        }

        /// <summary>
        /// Each row must hold the novel excipient at position 0 and its folder name at position 1.
        /// </summary>
        public List<NovelMD> ConvertModelNovel(List<List<IMetaData>> noveCollection, IMetadataVariable glMdVar)
        {
            List<NovelMD> list = new List<NovelMD>();
            if (noveCollection != null)
                for (int index = 0; index < noveCollection.Count; ++index)
                {
                    NovelMD novelMd1 = new NovelMD();
                    novelMd1.Novel = new MetaDataObject(noveCollection[index][0]);
                    novelMd1.FolderName = new MetaDataObject(noveCollection[index][1]);
                    NovelMD novelMd2 = novelMd1;
                    list.Add(novelMd2);
                }
            return list;
        }

        /// <summary>
        /// Primary product rows map position 4 to FolderName. ProductIndex starts as an empty
        /// object, so GetMetaData can set its TemplateName from a matching related row.
        /// </summary>
        public List<ProductMD> ConvertModelProduct(List<List<IMetaData>> productCollection, IMetadataVariable glMdVar)
        {
            List<ProductMD> list = new List<ProductMD>();
            if (productCollection != null)
                for (int index = 0; index < productCollection.Count; ++index)
                {
                    ProductMD productMd1 = new ProductMD();
                    productMd1.Product = new MetaDataObject(productCollection[index][0]);
                    productMd1.DosageForm = new MetaDataObject(productCollection[index][1]);
                    productMd1.DosageStrength = new MetaDataObject(productCollection[index][2]);
                    productMd1.Manufacturer = new MetaDataObject(productCollection[index][3]);
                    productMd1.FolderName = new MetaDataObject(productCollection[index][4]);
                    productMd1.ProductIndex = new MetaDataObject();
                    ProductMD productMd2 = productMd1;
                    list.Add(productMd2);
                }
            return list;
        }

        /// <summary>
        /// Expects six items per row, in the order GetMetaData compares them.
        /// </summary>
        public List<Product32AMD> ConvertModelProduct32A(List<List<IMetaData>> product32Collection, IMetadataVariable glMdVar)
        {
            List<Product32AMD> list = new List<Product32AMD>();
            if (product32Collection != null)
                for (int index = 0; index < product32Collection.Count; ++index)
                {
                    Product32AMD product32Amd1 = new Product32AMD();
                    product32Amd1.Product = new MetaDataObject(product32Collection[index][0]);
                    product32Amd1.Substance = new MetaDataObject(product32Collection[index][1]);
                    product32Amd1.DosageForm = new MetaDataObject(product32Collection[index][2]);
                    product32Amd1.DosageStrength = new MetaDataObject(product32Collection[index][3]);
                    product32Amd1.Manufacturer = new MetaDataObject(product32Collection[index][4]);
                    product32Amd1.FolderName = new MetaDataObject(product32Collection[index][5]);
                    Product32AMD product32Amd2 = product32Amd1;
                    list.Add(product32Amd2);
                }
            return list;
        }

        /// <summary>
        /// Each row must hold the excipient at position 0 and its folder name at position 1.
        /// </summary>
        public List<ExcipientMD> ConvertModelExcipient(List<List<IMetaData>> excipientCollection, IMetadataVariable glMdVar)
        {
            List<ExcipientMD> list = new List<ExcipientMD>();
            if (excipientCollection != null)
                for (int index = 0; index < excipientCollection.Count; ++index)
                {
                    ExcipientMD excipientMd1 = new ExcipientMD();
                    excipientMd1.Excipient = new MetaDataObject(excipientCollection[index][0]);
                    excipientMd1.FolderName = new MetaDataObject(excipientCollection[index][1]);
                    ExcipientMD excipientMd2 = excipientMd1;
                    list.Add(excipientMd2);
                }
            return list;
        }

        /// <summary>
        /// Returns how many 3.2.A entries the service counts for the product's four values;
        /// ValidateToModifyProduct blocks modification when this is above zero.
        /// </summary>
        public async Task<int> CountNg32axProduct(ISubmission currentSubmission, IMetaDataService metaDataService, string product, string dosageForm, string dosageStrength, string manufacturer)
        {
            return await Task.FromResult(metaDataService.CountNg32axProduct(product, dosageForm, dosageStrength, manufacturer, currentSubmission));
        }

        /// <summary>
        /// Uses the five-value overload of the service's AddICHSameData, with the fields in product
        /// order.
        /// </summary>
        public async Task<List<string>> AddICHSameDataProduct(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, string mappingName, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            string value3 = newMetaDataObject[2].Value;
            string value4 = newMetaDataObject[3].Value;
            string value5 = newMetaDataObject[4].Value;
            return await Task.FromResult(metaDataService.AddICHSameData(value1, value2, value3, value4, value5, currentSubmission, mappingName));
        }

        /// <summary>
        /// Expects the same five-item product layout as ValidateToModifyProduct.
        /// </summary>
        public async Task<List<string>> AddICHDataProduct(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, string mappingName, IMetaDataService metaDataService)
        {
            string value1 = newMetaDataObject[0].Value;
            string value2 = newMetaDataObject[1].Value;
            string value3 = newMetaDataObject[2].Value;
            string value4 = newMetaDataObject[3].Value;
            string value5 = newMetaDataObject[4].Value;
            return await Task.FromResult(metaDataService.AddICHDataProduct(value1, value2, value3, value4, value5, currentSubmission, mappingName));
        }

        /// <summary>
        /// Forwards the service's long result from the delete unchanged.
        /// </summary>
        public async Task<long> DeleteICHDataProduct(ISubmission currentSubmission, string nodeGroupId, IMetaDataService metaDataService)
        {
            return await Task.FromResult(metaDataService.DeleteICHDataProduct(currentSubmission, nodeGroupId, GetEctdFrameworkCommon().MoveMetadataLeavesFromCompiledOutput));
        }

        /// <summary>
        /// Adds the ich data excipient.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <returns></returns>
        public async Task<List<string>> AddICHDataExcipient(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService,string nodeGroupdId)
        {
            // Only positions 4 (the excipient) and 5 (its folder name) are read; the product
            // fields at 0 to 3 are left to the node group string passed in.
            string value = newMetaDataObject[4].Value;
            string folderName = newMetaDataObject[5].Value;
            return await Task.FromResult(metaDataService.AddICHDataExcipient(value, folderName,currentSubmission, nodeGroupdId));
        }


        /// <summary>
        /// Modifies the ich data excipient.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <returns></returns>
        public async Task<List<string>> ModifyICHDataExcipient(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, string nodeGroupdId)
        {
            string value = newMetaDataObject[4].Value;
            string folderName = newMetaDataObject[5].Value;
            // The excipient's own node group key is parsed from position 5, so a null or
            // non-numeric value throws before the service is called.
            var nodeGroupId = long.Parse(newMetaDataObject[5].NodeGroupID);
            return await Task.FromResult(metaDataService.ModifyICHDataExcipient(value, folderName, nodeGroupId, currentSubmission, nodeGroupdId, GetEctdFrameworkCommon().MoveMetadataLeaf));
        }

        /// <summary>
        /// Deletes the ich data excipient.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <returns></returns>
        public async Task<long> DeleteICHDataExcipient(long excipientNodeGroupId, ISubmission currentSubmission, IMetaDataService metaDataService, string nodeGroupId)
        {
            return await Task.FromResult(metaDataService.DeleteICHDataExcipient(excipientNodeGroupId, currentSubmission, nodeGroupId, GetEctdFrameworkCommon().MoveMetadataLeavesFromCompiledOutput));
        }

        /// <summary>
        /// Collects the submission, its version's metadata service and the request keys into one
        /// InfApp. A key of zero or below returns at once, with -1 in ApplicationId or, for the
        /// submission, in SubmissionId. Any later exception is logged and swallowed, and the InfApp
        /// is returned with its fields left at their defaults.
        /// </summary>
        public async Task<InfApp> GetInfApplication(long applicationKey, long submissionId, string selectedMappingName = null)
        {
            InfApp infApplication = new InfApp();
            if (applicationKey <= 0)
            {
                infApplication.ApplicationId = -1;
                return infApplication;
            }
            if (submissionId <= 0)
            {
                infApplication.SubmissionId = -1;
                return infApplication;
            }
            try
            {
                // A null mapping name is normalised to an empty string.
                selectedMappingName = string.IsNullOrEmpty(selectedMappingName) ? "" : selectedMappingName;
                var ctdApplication = await GetApplicationFunc().GetApplication(applicationKey);
                var ites = TrsApplication();
                // FirstOrDefault returns null for an unknown submission ID, so reading IchVersion
                // on the next line throws and ends in the catch.
                var currentSubmission = ctdApplication.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionId);
                var version = currentSubmission.IchVersion;
                ites.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);
                // If no package matches the version, the cast gives null and the MetaDataService
                // call throws into the catch.
                IClientMefPackage currentMEPACkge = ites.FindIchMefPackage(version) as IClientMefPackage;
                IMetaDataService metaDataService = currentMEPACkge.MetaDataService();
                // All fields are assigned only after every lookup has succeeded, so a failure
                // never leaves a partly filled result.
                infApplication.CurrenSubmission = currentSubmission;
                infApplication.MetaDataService = metaDataService;
                infApplication.MappingName = selectedMappingName;
                infApplication.ApplicationId = applicationKey;
                infApplication.SubmissionId = submissionId;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return infApplication;
        }

        /// <summary>
        /// Gets the status product32.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="checkAdd">if set to <c>true</c> [check add].</param>
        /// <returns></returns>
        public async Task<ElementStatus> GetElementStatusProduct32(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, bool checkAdd)
        {
            string productTitle = newMetaDataObject[0].Value;
            string dosageFormTitle = newMetaDataObject[1].Value;
            string dosageStrengthTitle = newMetaDataObject[2].Value;
            string menufaTitle = newMetaDataObject[3].Value;
            string strengthTitle = newMetaDataObject[4].Value;
            string folderName = newMetaDataObject[5].Value;

            // Only the first item's NodeGroupID is used, which matches how
            // GetAllElementStatusProduct32 builds its lists.
            string strNodeGroupID = newMetaDataObject[0].NodeGroupID;
            NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, strNodeGroupID);
            // The service returns a list read by index. It must hold at least 13 entries: indexes
            // 0 to 2 are the add button, the remove icon and all columns; 3 to 8 are the six
            // column states; 9 and 10 are the up and down buttons; 11 and 12 are the appendix flag
            // and the checkbox state.
            var result = metaDataService.GetElementStatusProduct32(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, strengthTitle, folderName, nodeGroups, checkAdd, currentSubmission);
            return await Task.FromResult(new ElementStatus
            {
                AddButton = result[0],
                IconRemove = result[1],
                AllColumns = result[2],
                ProductCol = result[3],
                SubstanceCol = result[4],
                DosageFormCol = result[5],
                DosageStrengthCol = result[6],
                ManufacturerCol = result[7],
                FolderNameCol = result[8],
                BottopUp = result[9],
                BottomDown = result[10],
                isAppendix32 = result[11],
                isChkChecked = result[12]
            });
        }

        /// <summary>
        /// Updates the sort order ich.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="editIndex">Index of the edit.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public async Task<bool> UpdateSortOrderICH(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, int editIndex, int operation)
        {
            // Reads the six 3.2.A values by position; the service finds the entry by these values
            // and moves it according to the operation code.
            string productTitle = newMetaDataObject[0].Value;
            string dosageFormTitle = newMetaDataObject[1].Value;
            string dosageStrengthTitle = newMetaDataObject[2].Value;
            string menufaTitle = newMetaDataObject[3].Value;
            string strengthTitle = newMetaDataObject[4].Value;
            string folderName = newMetaDataObject[5].Value;
            return await Task.FromResult(metaDataService.UpdateSortOrderICH(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, strengthTitle, folderName, currentSubmission, operation));
        }

        /// <summary>
        /// Updates the sort order substance.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="editIndex">Index of the edit.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public async Task<bool> UpdateSortOrderSubstance(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, int editIndex, int operation)
        {
            // Identifies the substance by its three values and passes the operation code on to the
            // service.
            string substance = newMetaDataObject[0].Value;
            string manufacture = newMetaDataObject[1].Value;
            string folderName = newMetaDataObject[2].Value;
            return await Task.FromResult(metaDataService.UpdateSortOrderSubstance(substance, manufacture, folderName, currentSubmission, operation));
        }

        /// <summary>
        /// Updates the sort order indication.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="editIndex">Index of the edit.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public async Task<bool> UpdateSortOrderIndication(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, int editIndex, int operation)
        {
            // Identifies the indication by its value and folder name.
            string indication = newMetaDataObject[0].Value;
            string folderName = newMetaDataObject[1].Value;
            return await Task.FromResult(metaDataService.UpdateSortOrderIndication(indication, folderName, currentSubmission, operation));
        }

        /// <summary>
        /// Updates the sort order novel.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="editIndex">Index of the edit.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public async Task<bool> UpdateSortOrderNovel(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, int editIndex, int operation)
        {
            // Identifies the novel excipient by its value and folder name.
            string novel = newMetaDataObject[0].Value;
            string folderName = newMetaDataObject[1].Value;
            return await Task.FromResult(metaDataService.UpdateSortOrderNovel(novel, folderName, currentSubmission, operation));
        }

        /// <summary>
        /// Gets an instance of the Substance Logic for a given Ich Version. The Logic may be null.
        /// If the logic is null, it means that the required ICH DTD init assembly is not in the configuration.
        /// </summary>
        /// <param name="ichVersion">ICH VersionIid class.</param>
        /// <returns></returns>
        protected ICHSubstanceLogic GetSubstanceLogicInstance(String ichVersion)
        {
            // Follows the same resolution chain as IndicationInstance, ending at the substance
            // logic.
            if (!String.IsNullOrEmpty(ichVersion))
            {
                IClientMefPackage currentMEPACkge = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;
                if (currentMEPACkge != null)
                {
                    ClientIch currentICHDTD = currentMEPACkge.EctdIchDtd as ClientIchDtd;
                    if (currentICHDTD != null)
                    {
                        ICHSubstanceLogic instance = currentICHDTD.ICHSubstanceLogic();
                        return instance;
                    }
                }
            }
            return null;
        } 


        /// <summary>
        /// If substance logic exists for the version, the list starts with "Normal". If the
        /// submission lists substance templates, only the templates named in that list are added
        /// after it; otherwise every template name is added. A short name is attached when one is
        /// known. If the version has no substance logic, the array is empty. Exceptions are logged
        /// and rethrown.
        /// </summary>
        public async Task<SubstanceTemplateModel[]> GetSubstanceTemplates(long applicationKey, long submissionId)
        {
            List<SubstanceTemplateModel> results = new List<SubstanceTemplateModel>();
            Dictionary<string, SubstanceTemplate> mapping = new Dictionary<string, SubstanceTemplate>();
            List<string> templateNames = new List<string>() ;
            try
            {
                var application = TrsApplication();
                var ctdApplication = await GetApplicationFunc().GetApplication(applicationKey);
                var currentSubmission = ctdApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionId).FirstOrDefault();
                // Falls back to "ICH" in the same way as GetMetaData.
                string nodeGroupPrimaryId = currentSubmission.RegionConfiguration.AppSettings.Settings["SpecificICHNodeGroup"]?.Value;
                string defaultSpecificIchNodeGroup = String.IsNullOrEmpty(nodeGroupPrimaryId) ? "ICH" : nodeGroupPrimaryId.ToString();
                var currentInstance = GetSubstanceLogicInstance(currentSubmission.IchVersion);
                if (currentInstance != null)
                {
                    // Fills templateNames and mapping through ref parameters for the chosen node
                    // group. The mapping must contain "Normal" and every listed name, or the
                    // indexers below throw KeyNotFoundException.
                    currentInstance.InitSubstanceTemplatesLogic(ref templateNames, ref mapping, defaultSpecificIchNodeGroup);
                    var dicShortNames = currentInstance.dicShortName;
                    var normalTempalte = new SubstanceTemplateModel() { Name = mapping["Normal"].Name };
                    results.Add(normalTempalte);
                    var listTemplate = new List<string>();
                    var substancetemplate = currentSubmission.SubtanceTemplate();
                    // The split is on exact commas with no trimming. For example, "T1,T2" gives T1
                    // and T2, while "T1, T2" gives "T1" and " T2", and " T2" would not match.
                    if (!string.IsNullOrEmpty(substancetemplate))
                        listTemplate = substancetemplate.Split(",").ToList();
                    // A count of zero means no restriction, so every template name is returned.
                    int countListTemplate = listTemplate.Count;
                    foreach (var item in templateNames)
                    {
                        if (countListTemplate > 0)
                        {
                            // Results follow the order of templateNames, not the order of the
                            // submission's list.
                            if (listTemplate.Contains(item))
                            {
                                var template = mapping[item];
                                var _subsTemplate = new SubstanceTemplateModel { Name = template.Name };
                                if (dicShortNames.ContainsKey(template.Name))
                                {
                                    _subsTemplate.ShortName = dicShortNames[template.Name];
                                }
                                results.Add(_subsTemplate);
                            }
                        }
                        else
                        {
                            var template = mapping[item];
                            var _subsTemplate = new SubstanceTemplateModel { Name = template.Name };
                            if (dicShortNames.ContainsKey(template.Name))
                            {
                                _subsTemplate.ShortName = dicShortNames[template.Name];
                            }
                            results.Add(_subsTemplate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetSubstanceTemplates throw exception", ex);
                throw;
            }
            return await Task.FromResult(results.ToArray());
        }

        /// <summary>
        /// Always returns two flags in a fixed order: index 0 says whether the substance template
        /// may be changed, and index 1 is the IsAPIMFDocuments setting. Both are read from the
        /// submission's region configuration.
        /// </summary>
        public async Task<List<bool>> CheckAllowChangeSubstanceTemplate(long applicationKey, long submissionId)
        {
            List<bool> result = new List<bool>();
            try
            {
                var application = TrsApplication();
                var ctdApplication = await GetApplicationFunc().GetApplication(applicationKey);
                var currentSubmission = ctdApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionId).FirstOrDefault();
                result.Add(DoesSubstanceTemplateAllowChange(currentSubmission.RegionConfiguration));
                result.Add(DoesIsAPIMFDocuments(currentSubmission.RegionConfiguration));
            }
            catch (Exception ex)
            {
                Log.Error($"CheckAllowChangeSubstanceTemplate throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// A missing key or configuration gives null, and like any unparseable value it yields
        /// false. bool.TryParse accepts "true" or "false" in any letter case.
        /// </summary>
        private bool DoesSubstanceTemplateAllowChange(System.Configuration.Configuration configuration)
        {
            bool retVal = false;
            //<add key="AllowSubstanceTemplateChange" value="true" />
            if (!bool.TryParse(configuration?.AppSettings.Settings["AllowSubstanceTemplateChange"]?.Value, out retVal))
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Read in the same way as AllowSubstanceTemplateChange, with false as the default.
        /// </summary>
        private bool DoesIsAPIMFDocuments(System.Configuration.Configuration configuration)
        {
            bool retVal = false;
            if (!bool.TryParse(configuration?.AppSettings.Settings["IsAPIMFDocuments"]?.Value, out retVal))
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Searches the submission's node group tree for the key. It returns null if the key is not
        /// found, "Normal" if the group's template header has no alias, and the alias otherwise.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public async Task<SubstanceTemplateModel> GetSubstanceTemplate(long applicationKey, long submissionId, long nodeGroupKey)
        {
            SubstanceTemplateModel result = null;
            try
            {
                var application = TrsApplication();
                var ctdApplication = await GetApplicationFunc().GetApplication(applicationKey);
                var currentSubmission = ctdApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionId).FirstOrDefault();
                //may be the root nodegroup vs ich is the substance
                var substanceNodeGroup = FindNodeGroup(currentSubmission.IchNodeGroup, nodeGroupKey);
                if (substanceNodeGroup != null)
                {
                    // Reads the "alias" header value from the XML document of the node group's
                    // template.
                    var _aliasName = substanceNodeGroup.CreateEctdTemplate().ReadHeaderTemplateInfo(((ITemplate)substanceNodeGroup.Template).XmlDocument, "alias");
                    if (string.IsNullOrEmpty(_aliasName))
                    {
                        result = new SubstanceTemplateModel { Name = "Normal" };
                        return await Task.FromResult(result);
                    }
                    result = new SubstanceTemplateModel { Name = _aliasName };
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetSubstanceTemplate throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// A depth-first, pre-order search that checks the group itself before its children and
        /// returns the first match, or null. The recursion goes as deep as the tree.
        /// </summary>
        private INodeGroup FindNodeGroup(INodeGroup parentNodeGroup, long nodeGroupId)
        {
            if (parentNodeGroup.ID == nodeGroupId)
            {
                return parentNodeGroup;
            }
            foreach (INodeGroup item in parentNodeGroup.NodeGroups)
            {
                var result = FindNodeGroup(item, nodeGroupId);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an instance of the TemplateNodeIdObject for a given Ich Version. The TemplateNodeIdObject may be null.
        /// If the TemplateNodeIdObject is null, it means that the required ICH DTD init assembly is not in the configuration.
        /// </summary>
        /// <param name="ichVersion">ICH VersionIid class.</param>
        /// <returns></returns>
        protected ITemplateNodeId GetTemplateNodeIdInstance(String ichVersion)
        {
            // Follows the same resolution chain as IndicationInstance, ending at the version's
            // template node ID set.
            if (!String.IsNullOrEmpty(ichVersion))
            {
                IClientMefPackage currentMEPACkge = TrsApplication().FindIchMefPackage(ichVersion) as IClientMefPackage;
                if (currentMEPACkge != null)
                {
                    ClientIch currentICHDTD = currentMEPACkge.EctdIchDtd as ClientIchDtd;
                    if (currentICHDTD != null)
                    {
                        ITemplateNodeId instance = currentICHDTD.TemplateNodeId;
                        return instance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the selected groups and narrows them to substance node groups. It then looks up
        /// the target template by name, including "Normal". Each group gets the 2.3.S or 3.2.S
        /// variant of that template, according to its parent template node ID, and its folders are
        /// reset to match. Each group is saved, and the relations are refreshed after every group.
        /// The method returns true only when every group is done; exceptions are logged and
        /// rethrown.
        /// </summary>
        public async Task<bool> ModifySubstanceTemplate(SubstanceTemplateModel model, IMetaDataService metaDataService, ISubmission sub)
        {
            bool result = false;
            try
            {
                var templateNodeId = GetTemplateNodeIdInstance(sub.IchVersion);
                var nodeGroups = metaDataService.GetNodeGroups(sub, model.NodeGroupIDs);
                nodeGroups = metaDataService.GetSubstanceNodeGroups(nodeGroups);
                SubstanceTemplate changeToTemplate = null;
                Dictionary<string, SubstanceTemplate> mapping = new Dictionary<string, SubstanceTemplate>();
                List<string> templateNames = new List<string>();
                var currentInstance = GetSubstanceLogicInstance(sub.IchVersion);
                if (currentInstance != null)
                {
                    // This two-argument overload takes no node group name, unlike the call in
                    // GetSubstanceTemplates.
                    currentInstance.InitSubstanceTemplatesLogic(ref templateNames, ref mapping);
                    // "Normal" is appended so it can be chosen by name, but mapping must still
                    // contain it.
                    templateNames.Add("Normal");
                    foreach (var item in templateNames)
                    {
                        if (item == model.Name)
                        {
                            changeToTemplate = mapping[item];
                            break;
                        }
                    }
                }
                // The collection is enumerated through its CollectionBase type.
                foreach (INodeGroup nodeGroup in ((System.Collections.CollectionBase)nodeGroups))
                {
                    // The cast reaches the data model's parent template node ID and the UpdateDb
                    // call.
                    var wcfNodeGroup = (VELTATIA.TRS.Common.Data.Interface.IWCFObject<VELTATIA.TRS.Common.Data.Domain.EctdNodegroup>)nodeGroup;
                    // Groups whose parent is the 2.3.S node get Template23S; every other group
                    // gets Template32S.
                    if (wcfNodeGroup.DataModel.ParentTemplateNodeId == templateNodeId.IchM23S)
                    {
                        nodeGroup.Template = changeToTemplate.Template23S;
                        currentInstance.ResetFoldersProperties(nodeGroup, changeToTemplate.Template23S);
                    }
                    else
                    {
                        nodeGroup.Template = changeToTemplate.Template32S;
                        currentInstance.ResetFoldersProperties(nodeGroup, changeToTemplate.Template32S);
                    }
                    // The template is set and the folders are reset before UpdateDb, so the
                    // database write includes both changes; the relations are refreshed only after
                    // that.
                    wcfNodeGroup.UpdateDb();
                    sub.IchNodeGroup.RefreshRelation();
                    nodeGroup.ParentGroup.RefreshRelation();
                }
                result = true;
            }
            catch (Exception ex)
            {
                Log.Error($"ModifySubstanceTemplate throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Finds the target template in the same way as ModifySubstanceTemplate, but lets the
        /// substance logic decide whether the change is allowed without applying it. If the name is
        /// not found, changeToTemplate stays null and is passed on as null.
        /// </summary>
        public async Task<bool> CanChangeSubstanceTemplate(ISubmission currentSubmission, IMetaDataService metaDataService, string snodeGroups, string templateName)
        {
            var result = false;
            try
            {
                var templateNodeId = GetTemplateNodeIdInstance(currentSubmission.IchVersion);
                var nodeGroups = metaDataService.GetNodeGroups(currentSubmission, snodeGroups);
                SubstanceTemplate changeToTemplate = null;
                Dictionary<string, SubstanceTemplate> mapping = new Dictionary<string, SubstanceTemplate>();
                List<string> templateNames = new List<string>();
                var currentInstance = GetSubstanceLogicInstance(currentSubmission.IchVersion);
                if (currentInstance != null)
                {
                    currentInstance.InitSubstanceTemplatesLogic(ref templateNames, ref mapping);
                    templateNames.Add("Normal");
                    foreach (var item in templateNames)
                    {
                        if (item == templateName)
                        {
                            changeToTemplate = mapping[item];
                            break;
                        }
                    }
                }
                result = currentInstance.CanChangeTemplate(nodeGroups, changeToTemplate);
            }
            catch (Exception ex)
            {
                Log.Error($"ModifySubstanceTemplate throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Updates the sort order product ich.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="editIndex">Index of the edit.</param>
        /// <param name="operation">The operation.</param>
        /// <returns></returns>
        public async Task<bool> UpdateSortOrderProductICH(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, int editIndex, int operation)
        {
            // This product sort uses five values with the folder name at position 4, while
            // UpdateSortOrderICH uses the six-value 3.2.A layout.
            string productTitle = newMetaDataObject[0].Value;
            string dosageFormTitle = newMetaDataObject[1].Value;
            string dosageStrengthTitle = newMetaDataObject[2].Value;
            string menufaTitle = newMetaDataObject[3].Value;
            string folderName = newMetaDataObject[4].Value;
            return await Task.FromResult(metaDataService.UpdateSortOrderProductICH(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, folderName, currentSubmission, operation));
        }

        /// <summary>
        /// Updates the sort order excipient ich.
        /// </summary>
        /// <param name="newMetaDataObject">The new meta data object.</param>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="metaDataService">The meta data service.</param>
        /// <param name="editIndex">Index of the edit.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="nodeGroupId">The node group identifier.</param>
        /// <returns>True/False</returns>
        public async Task<bool> UpdateSortOrderExcipientICH(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, int editIndex, int operation, string nodeGroupId)
        {
            // Identifies the excipient by its value and folder name, within the product whose node
            // group string is passed.
            string value = newMetaDataObject[0].Value;
            string folderName = newMetaDataObject[1].Value;
            return await Task.FromResult(metaDataService.UpdateSortOrderExcipientICH(value, folderName, currentSubmission, operation, nodeGroupId));
        }

        /// <summary>
        /// Returns the primary entry's ID string with the related one appended, taken from the
        /// first related field that has an ID, checked in the order product, dosage form, dosage
        /// strength, manufacturer. An ID made only of commas counts as empty for all but the
        /// product field. For example, a related Product "" with DosageForm ",," and DosageStrength
        /// "9" returns the primary DosageStrength ID followed by ",9". If no field qualifies, the
        /// result is empty.
        /// </summary>
        private string GetNodeGroupList(ProductMD ng23p, ProductMD input)
        {
            var productNodeGroup = input.Product.NodeGroupID;
            if (!string.IsNullOrEmpty(productNodeGroup))
            {
                return ng23p.Product.NodeGroupID + "," + productNodeGroup;
            }
            if (!string.IsNullOrEmpty(input.DosageForm.NodeGroupID.Replace(',', ' ').Trim()))
            {
                return ng23p.DosageForm.NodeGroupID + "," + input.DosageForm.NodeGroupID;
            }
            if (!string.IsNullOrEmpty(input.DosageStrength.NodeGroupID.Replace(',', ' ').Trim()))
            {
                return ng23p.DosageStrength.NodeGroupID + "," + input.DosageStrength.NodeGroupID;
            }
            var manufacturerNodeGroup = input.Manufacturer.NodeGroupID;
            if (string.IsNullOrEmpty(productNodeGroup) && !string.IsNullOrEmpty(manufacturerNodeGroup.Replace(',', ' ').Trim()))
            {
                return ng23p.Manufacturer.NodeGroupID + "," + input.Manufacturer.NodeGroupID;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the product's four values, resolves the node groups, and asks the service whether
        /// an excipient can be added. Any exception is logged and gives false.
        /// </summary>
        public async Task<bool> CanAddExcipient(List<MetaDataObject> newMetaDataObject, ISubmission currentSubmission, IMetaDataService metaDataService, string snodegroups)
        {
            bool result = false;
            try
            {
                string productTitle = newMetaDataObject[0].Value;
                string dosageFormTitle = newMetaDataObject[1].Value;
                string dosageStrengthTitle = newMetaDataObject[2].Value;
                string menufaTitle = newMetaDataObject[3].Value;
                NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, snodegroups);
                result = metaDataService.CanAddExcipient(productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, nodeGroups);
            }
            catch (Exception ex)
            {
                Log.Error($"CanAddExcipient throw exception", ex);
                result = false;
            }
            return await Task.FromResult(result);
        }
        
        /// <summary>
        /// Like CanAddExcipient, but it also passes the excipient's own node group key so the
        /// service can check an update.
        /// </summary>
        public async Task<bool> CanUpdateExcipient(List<MetaDataObject> productObject, ISubmission currentSubmission, IMetaDataService metaDataService, string snodegroups, long excipientNodeGroupId)
        {
            bool result = false;
            try
            {
                string productTitle = productObject[0].Value;
                string dosageFormTitle = productObject[1].Value;
                string dosageStrengthTitle = productObject[2].Value;
                string menufaTitle = productObject[3].Value;
                NodeGroupCollection nodeGroups = metaDataService.GetNodeGroups(currentSubmission, snodegroups);
                result = metaDataService.CanUpdateExcipient(excipientNodeGroupId, productTitle, dosageFormTitle, dosageStrengthTitle, menufaTitle, nodeGroups);
            }
            catch (Exception ex)
            {
                Log.Error($"CanUpdateExcipient throw exception", ex);
                result = false;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns false if no 3.2.A template is found for the ICH type, or if any exception
        /// occurs; otherwise the framework logic decides whether that template is advanced.
        /// </summary>
        public async Task<bool> IsAdvancedTemplate(string typeICH)
        {
            bool result = false;
            try
            {
                var temp3S = Get32axTemplate(typeICH);
                if (temp3S != null)
                {
                    result = FrameWorkCommonLogic().IsAdvancedTemplate(temp3S);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"IsAdvancedTemplate throw exception", ex);
                result = false;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns the first "3.2" template for the ICH type whose parent template node ID equals
        /// IchM32A1 or IchM32A2, ignoring letter case, or null if there is none. It uses the
        /// default TemplateNodeIdObject, not a version-specific one.
        /// </summary>
        private IEctdTemplate Get32axTemplate(string typeICH)
        {
            IEctdTemplate _Ctdtemplate = null;
            var templates = GetServiceHelper().TemplateManager.GetEctdTemplates<EctdTemplate>(typeICH, "3.2");
            foreach (var ctdTemplate in templates)
            {
                if (StringHelper.Equals(ctdTemplate.ParentTemplateNodeID, TemplateNodeIdObject.IchM32A1, ignoreCasing: true) ||
                    StringHelper.Equals(ctdTemplate.ParentTemplateNodeID, TemplateNodeIdObject.IchM32A2, ignoreCasing: true))
                {
                    _Ctdtemplate = ctdTemplate;
                    break;
                }
            }
            return _Ctdtemplate;
        }

        /// <summary>
        /// Exposes the same AllowAmpersandInDosageAttributes setting the validators use, so a
        /// client can apply the same dosage-field rule. Any exception is logged and gives false.
        /// </summary>
        public async Task<bool> GetConfigAllowAmpersAnd()
        {
            bool result = false;
            try
            {
                const string ConfigKey = "AllowAmpersandInDosageAttributes";
                result = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings[ConfigKey]);
            }
            catch (Exception ex)
            {
                Log.Error($"GetConfigAllowAmpersAnd throw exception", ex);
                result = false;
            }
            return await Task.FromResult(result);
        }
    }
}
