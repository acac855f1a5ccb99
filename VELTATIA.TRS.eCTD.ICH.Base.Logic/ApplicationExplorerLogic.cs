/*
 * Decides which eCTD folders a document can be placed in automatically, and builds the matching
 * folder chain in the DMS. The AutoEctd methods compare caller-supplied product, substance,
 * dosage, manufacturer, excipient, novel excipient or indication values against a folder's
 * node-group metadata. They return the folder only when every relevant value matches and the
 * folder can hold leaves. The CreateMetadataFolders overloads turn a folder's leaf path into a DMS
 * folder path under the application and submission names, and rename the product or appendix
 * segment from metadata. They number duplicates through GetSuffixNumber and may write a new suffix
 * metadata entry back onto the node group. FileExistInFolder and IsXlinkHrefExists detect whether
 * the href a file would get already exists among leaves, while services arrive as Unity-injected
 * factories, two of them resolved lazily and cached.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;
using LogManager = log4net.LogManager;

using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// This class defines the application explorer logic.
    /// </summary>
    public abstract class ApplicationExplorerLogic
    {
        /// <summary>
        /// One logger is shared by all instances and named after the declaring type; it backs the
        /// DMS timers and the error logging done before exceptions are rethrown.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Protected Properties and Fields

        /// <summary>
        /// This variable gets the ICH framework commons.
        /// </summary>
        private FrameworkCommon _ichFrameworkCommon;

        /// <summary>
        /// This variable gets the leaf object logic.
        /// </summary>
        private ILeafObject _leafObjectLogic;

        /// <summary>
        /// This variable gets the ICH node id object logic.
        /// </summary>
        protected abstract ITemplateNodeId TemplateNodeIdObject { get; }

        /// <summary>
        /// This variable gets the ICH metadata object logic.
        /// </summary>
        protected abstract IMetadataVariable MetadataVariableObject { get; }

        #endregion

        #region Public Properties and Fields

        /// <summary>
        /// This variable gets the services helper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// This Variable gets the Dms rendition instance
        /// </summary>
        [Dependency]
        public Func<IDmsRendition> DmsRenditionInstance { get; set; }

        /// <summary>
        /// This variable gets the framework common.
        /// </summary>
        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// This variable gets the ICH framework commons.
        /// </summary>
        public FrameworkCommon ICHFrameworkCommon
        {
            get
            {
                // Resolves the framework helper on first use and caches it. If no factory was
                // injected this returns null, and if the factory returns null it is called again
                // on the next access.
                if (this._ichFrameworkCommon == null && this.GetFrameworkCommon != null)
                {
                    this._ichFrameworkCommon = this.GetFrameworkCommon();
                }

                return this._ichFrameworkCommon;
            }
        }

        /// <summary>
        /// This variable gets the leaf object logic.
        /// </summary>
        [Dependency]
        public Func<ILeafObject> GetLeafObject { get; set; }

        /// <summary>
        /// This variable gets the leaf object logic.
        /// </summary>
        public ILeafObject LeafObjectLogic
        {
            get
            {
                // Same lazy pattern as ICHFrameworkCommon: the injected factory runs until it
                // yields a non-null leaf object, which FileExistInFolder then uses to create
                // temporary leaves.
                if (this._leafObjectLogic == null && this.GetLeafObject != null)
                {
                    this._leafObjectLogic = this.GetLeafObject();
                }

                return this._leafObjectLogic;
            }
        }

        /// <summary>
        /// This variable gets the metadata object.
        /// </summary>
        [Dependency]
        public Func<IMetaData> GetMetaData { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Automatically creates the 3.2.A.1 or 3.2.A.2 eCTD folder for Xml file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="product">The product.</param>
        /// <param name="substance">The substance.</param>
        /// <param name="dosageForm">The dosage form.</param>
        /// <param name="dosageStrength">The dosage strength.</param>
        /// <param name="productManufacturer">The product manufacturer.</param>
        /// <param name="substanceManufacturer">The substance manufacturer.</param>
        /// <returns></returns>
        public virtual IFolderObject AutoEctdAppendix32a(IFolderObject folder, string product, string substance, string dosageForm, string dosageStrength, string productManufacturer, string substanceManufacturer)
        {
            // Requires product, substance and dosage form, plus at least one of the two
            // manufacturers. Dosage strength may be null and then matches only a metadata value
            // that is also null. E.g. product "A", substance "S", form "Tablet" with both
            // manufacturers null returns null at once.
            if (!(product != null && substance != null && dosageForm != null) || (productManufacturer == null && substanceManufacturer == null))
            {
                return null;
            }

            // Set initial value
            var match = true;

            // Walks the recursive metadata of the folder's node group. Every recognised name must
            // equal its argument under exact, case-sensitive string equality, and the first
            // mismatch stops the loop. Names not listed are ignored, so a folder carrying none of
            // these entries matches.
            foreach (IMetaData metaData in folder.NodeGroup.RecursiveProperties)
            {
                if (metaData.Name == "Product")
                {
                    if (product != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Substance")
                {
                    if (substance != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Dosage Form")
                {
                    if (dosageForm != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Dosage Strength")
                {
                    if (dosageStrength != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Manufacturer")
                {
                    // A Manufacturer entry matches if it equals either the product or the
                    // substance manufacturer. E.g. value "M1" with productManufacturer "M1" and
                    // substanceManufacturer "M2" keeps match true.
                    if (productManufacturer != metaData.Value && substanceManufacturer != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }
                else
                {
                }
            }

            // Validate
            if (!match)
            {
                return null;
            }

            // Validate if folder can have leaf 
            if (folder.CanHaveLeaf)
            {
                // Even a fully matching folder is returned only when it can hold leaves; otherwise
                // the result is null, the same as for a mismatch.
                return folder;
            }

            return null;
        }

        /// <summary>
        /// Automatically creates the 3.2.Excipient or 3.2.Novel.Excipient eCTD folder for Xml file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="product">The product.</param>
        /// <param name="dosageForm">The dosage form.</param>
        /// <param name="dosageStrength">The dosage strength.</param>
        /// <param name="manufacuturer">The manufacuturer.</param>
        /// <param name="excipient">The excipient.</param>
        /// <returns></returns>
        public virtual IFolderObject AutoEctdExcipient(IFolderObject folder, string product, string dosageForm, string dosageStrength, string manufacuturer, string excipient)
        {
            // Product, dosage form and manufacturer are required; dosage strength and excipient
            // may be null.
            if (!(product != null && dosageForm != null) || (manufacuturer == null))
            {
                return null;
            }

            // Set initial value
            var match = true;

            // Same matching loop as AutoEctdAppendix32a but with a single manufacturer. Excipient
            // metadata is checked only when an excipient value was given, so a null excipient
            // accepts folders with any excipient.
            foreach (IMetaData metaData in folder.NodeGroup.RecursiveProperties)
            {
                if (metaData.Name == "Product")
                {
                    if (product != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Dosage Form")
                {
                    if (dosageForm != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Dosage Strength")
                {
                    if (dosageStrength != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }

                else if (metaData.Name == "Manufacturer")
                {
                    if (manufacuturer != metaData.Value)
                    {
                        match = false;
                        break;
                    }
                }
                else if (excipient != null)
                {
                    if (metaData.Name == "Excipient")
                    {
                        if (excipient != metaData.Value)
                        {
                            match = false;
                            break;
                        }
                    }
                    else
                    {
                    }
                }
                else
                {
                }
            }

            // Validate
            if (!match)
            {
                return null;
            }

            // Validate if folder can have leaf 
            if (folder.CanHaveLeaf)
            {
                return folder;
            }

            return null;
        }

        /// <summary>
        /// Automatics the ectd indication.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="indication">The indication.</param>
        /// <returns></returns>
        public virtual IFolderObject AutoEctdIndication(IFolderObject folder, string indication)
        {
            // A null indication yields null. Only the node group's own Properties are read here,
            // not the recursive ones used by the Appendix 3.2.A and excipient matchers.
            if (indication != null)
            {
                if (indication != (folder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("Indication"))
                {
                    return null;
                }

                if (folder.CanHaveLeaf)
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Automatics the ectd.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="novelExcipient">The novel excipient.</param>
        public virtual IFolderObject AutoEctdNovel(IFolderObject folder, string novelExcipient)
        {
            // Same shape as AutoEctdIndication, matched on the Novel Excipient value in the node
            // group's own properties.
            if (novelExcipient != null)
            {
                if (novelExcipient != (folder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("Novel Excipient"))
                {
                    return null;
                }

                if (folder.CanHaveLeaf)
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Automatics the ectd.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="substance">The substance.</param>
        /// <param name="substanceManufacturer">The substance manufacturer.</param>
        /// <returns></returns>
        public virtual IFolderObject AutoEctdSubstance(IFolderObject folder, string substance, string substanceManufacturer)
        {
            // Both values are required, and each must equal the node group's own Substance and
            // then Manufacturer metadata before the leaf check runs.
            if (substance == null || substanceManufacturer == null)
            {
                return null;
            }

            if (substance != (folder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("Substance"))
            {
                return null;
            }

            if (substanceManufacturer != (folder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue("Manufacturer"))
            {
                return null;
            }

            if (folder.CanHaveLeaf)
            {
                return folder;
            }

            return null;
        }

        /// <summary>
        /// Create metadata folders
        /// </summary>
        /// <param name="copyFolder">The copy folder dms object</param>
        /// <param name="targetFolder">The target folder object</param>
        /// <param name="seletedSubmission">The selected submission object</param>
        /// <returns>The  Folder object</returns>
        public virtual DmsFolder CreateMetadataFolders(DmsFolder copyFolder, IFolderObject targetFolder, ISubmission seletedSubmission)
        {
            try
            {
                // The whole build runs inside a DMS timer scope, and the repository is disposed
                // when the scope ends, including when an exception escapes.
                using (LogTimerFactory.DMSTimer(Log, "CreateMetadataFolders"))
                {
                    using (IDmsMetaRepository dmsMetaRepository = this.ServiceHelper().GetDmsMetaRepository())
                {

                    string suffix = string.Empty;
                    string folderName = string.Empty;
                    string nameWithSuffix = string.Empty;
                    // Builds the application-name folder under copyFolder and the submission-name
                    // folder under it; every later path segment nests beneath the submission
                    // folder.
                    DmsFolder parentFolder = dmsMetaRepository.FolderCreateFolderWithNativeType(copyFolder, seletedSubmission.Application.Name, null);
                    DmsFolder befDotFolder = dmsMetaRepository.FolderCreateFolderWithNativeType(parentFolder, seletedSubmission.Name, null);
                    IFolderObject currentfolder = targetFolder.GetCurrentFolder(seletedSubmission);
                    // The default folder path is the leaf path of the folder as resolved for the
                    // selected submission; only product-level sections below change it.
                    string updatePath = currentfolder.LeafPath;
                    // Applies to any 3.2.P folder, and to 3.2.A.1 or 3.2.A.2 folders whose
                    // SectionNumber is "Product" in any letter case.
                    if (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32P) ||
                        (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32A1) && string.Compare(targetFolder.SectionNumber, "Product", true) == 0) ||
                        (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32A2) && string.Compare(targetFolder.SectionNumber, "Product", true) == 0))
                    {
                        IFolderObject rootFolder = targetFolder.GetCurrentFolder(seletedSubmission);
                        MetaDataCollection metaDataCollection = rootFolder.NodeGroup.Properties as MetaDataCollection;
                        // 3.2.P.4 folders take product metadata from the parent node group rather
                        // than from their own.
                        if (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32P4))
                        {
                            metaDataCollection = rootFolder.NodeGroup.ParentGroup.Properties as MetaDataCollection;
                        }
                        IMetaData metaData = metaDataCollection.GetMetaData(this.MetadataVariableObject.ProductSuffixNumber);
                        string product = metaDataCollection.GetMetaDataValue(this.MetadataVariableObject.Product).ToLower();
                        string dosageForm = metaDataCollection.GetMetaDataValue(this.MetadataVariableObject.DosageForm).ToLower();
                        string dosageStrength = metaDataCollection.GetMetaDataValue(this.MetadataVariableObject.DosageStrength).ToLower();
                        // Builds the lowercase product folder name. E.g. product "Abc", form
                        // "Tablet" and strength "10mg" give "abc-tablet-10mg" before FormatTitle.
                        folderName = product + "-" + dosageForm + "-" + dosageStrength;
                        folderName = new DmsDocumentHelper().FormatTitle(folderName, folderName.Length, false);
                        // With no stored suffix, the next number is computed and saved as new
                        // metadata on the node group, so later calls reuse it instead of
                        // renumbering. E.g. GetSuffixNumber returning 2 is stored and used as
                        // "02".
                        if (metaData == null)
                        {
                            suffix = this.GetSuffixNumber(rootFolder.NodeGroup, product, dosageForm, dosageStrength, false, seletedSubmission).ToString("00");
                            IMetaData newMetaData = this.GetMetaData();
                            newMetaData.SetProperties(rootFolder.NodeGroup, this.MetadataVariableObject.ProductSuffixNumber, suffix, 5);
                            (rootFolder.NodeGroup.Properties as MetaDataCollection).Add(newMetaData);
                        }
                        else
                        {
                            suffix = metaData.Value;
                        }
                        // When the name ends with '-', e.g. because the dosage strength is empty,
                        // only that trailing dash is removed before the suffix is appended.
                        if (folderName.EndsWith("-"))
                            folderName = folderName.Substring(0, folderName.LastIndexOf("-"));
                        nameWithSuffix = folderName + "-" + suffix;
                        // Every occurrence of the plain name in the path becomes the suffixed
                        // name, e.g. ".../abc-tablet-10mg/..." becomes
                        // ".../abc-tablet-10mg-02/...". If the plain name does not appear, the
                        // path stays unchanged.
                        updatePath = updatePath.Replace(folderName, nameWithSuffix);
                    }
                    // Each '/'-separated segment becomes a child of the previous folder, one
                    // repository call per segment, and the deepest folder is returned.
                    string[] folderNames = updatePath.Split('/');
                    for (int i = 0; i < folderNames.Length; i++)
                    {
                        befDotFolder = dmsMetaRepository.FolderCreateFolderWithNativeType(befDotFolder, folderNames[i], null);
                    }
                    return befDotFolder;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs at error level when enabled, then rethrows with the original stack trace,
                // so the caller still receives the exception.
                if (Log.IsErrorEnabled) Log.Error("CreateMetadataFolders threw exception: ", ex );
                throw;
            }
        }

        /// <summary>
        /// Create metadata folders
        /// </summary>
        /// <param name="copyFolder"></param>
        /// <param name="targetFolder"></param>
        /// <param name="leafObject"></param>
        /// <param name="operation"></param>
        /// <param name="seletedSubmission"></param>
        /// <returns>The DLL object</returns>
        public virtual DmsFolder CreateMetadataFolders(DmsFolder copyFolder, IFolderObject targetFolder, ILeafObject leafObject, Operation operation, ISubmission seletedSubmission, bool isPlaceHolderleaf, bool isLabel = false)
        {
            string suffix = string.Empty;
            string nameWithSuffix = string.Empty;
            string folderName = string.Empty;
            DmsFolder parentFolder = null;
            try
            {
                // The timer label reads copyFolder.FullPath and targetFolder.LeafPath, so both
                // arguments must be non-null before anything else runs.
                using (LogTimerFactory.DMSTimer(Log, "CreateMetadataFolders - Parameters (copyFolder: '" + copyFolder.FullPath + "', targetFolder: '" + targetFolder.LeafPath + "')"))
                {
                    using (IDmsMetaRepository dmsMetaRepository = this.ServiceHelper().GetDmsMetaRepository())
                {
                    IFolderObject currentfolder = targetFolder.GetCurrentFolder(seletedSubmission);
                    string updatePath = string.Empty;
                    updatePath = currentfolder.LeafPath;
                    // For a leaf target, the path comes from the current folder's LeafPath
                    // metadata when present. targetFolder then switches to the parent folder, so
                    // the section checks below see the containing folder.
                    if (targetFolder.FolderType == FolderType.Leaf)
                    {
                        IMetaData href = (currentfolder.NodeGroup.Properties as MetaDataCollection).GetMetaData("LeafPath");
                        targetFolder = targetFolder.GetCurrentFolder(seletedSubmission).ParentFolder;
                        if (href != null)
                        {
                            updatePath = href.Value;
                        }
                    }

                    // Placeholder leaves override any earlier path with the directory part of the
                    // leaf's own HRef.
                    if (isPlaceHolderleaf)
                    {
                        updatePath = Path.GetDirectoryName(leafObject.HRef);
                    }


                    // Same section test as the first overload, evaluated against the possibly
                    // replaced targetFolder.
                    if (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32P) || (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32A1) && string.Compare(targetFolder.SectionNumber, "Product", true) == 0) || (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32A2) && string.Compare(targetFolder.SectionNumber, "Product", true) == 0))
                    {
                        currentfolder = targetFolder.GetCurrentFolder(seletedSubmission);
                        CollectionBase rootProperties = currentfolder.NodeGroup.Properties;
                        if (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32P4))
                        {
                            rootProperties = currentfolder.NodeGroup.ParentGroup.Properties;
                        }

                        IMetaData metaData = (rootProperties as MetaDataCollection).GetMetaData(this.MetadataVariableObject.ProductSuffixNumber);
                        string product = (rootProperties as MetaDataCollection).GetMetaDataValue(this.MetadataVariableObject.Product).ToLower();
                        string dosageForm = (rootProperties as MetaDataCollection).GetMetaDataValue(this.MetadataVariableObject.DosageForm).ToLower();
                        string dosageStrength = (rootProperties as MetaDataCollection).GetMetaDataValue(this.MetadataVariableObject.DosageStrength).ToLower();
                        // When a ProductMetadataFolderName value is present, it is used verbatim
                        // as the product folder name and bypasses both the generated name and the
                        // suffix.
                        string productMetadataFolderName = (rootProperties as MetaDataCollection).GetMetaDataValue(this.MetadataVariableObject.ProductMetadataFolderName);

                        // Dosage strength is left out when empty, giving e.g. "abc-tablet" instead
                        // of "abc-tablet-". The literal texts "[Empty]" and "[NULL]" are then
                        // removed from the name.
                        if (!StringHelper.IsNullOrEmpty(dosageStrength, true))
                            folderName = product + "-" + dosageForm + "-" + dosageStrength;
                        else
                            folderName = product + "-" + dosageForm;

                        folderName = folderName.Replace("[Empty]", string.Empty);
                        folderName = folderName.Replace("[NULL]", string.Empty);
                        folderName = new DmsDocumentHelper().FormatTitle(folderName, folderName.Length, false);

                        if (StringHelper.IsNullOrEmpty(productMetadataFolderName, true))
                            nameWithSuffix = folderName;
                        else
                            nameWithSuffix = productMetadataFolderName;

                        if (StringHelper.IsNullOrEmpty(productMetadataFolderName, true))
                        {
                            // Same suffix handling as the first overload: a missing suffix is
                            // computed, formatted to two digits and stored on the current node
                            // group.
                            if (metaData == null)
                            {
                                suffix = this.GetSuffixNumber(currentfolder.NodeGroup, product, dosageForm, dosageStrength, false, seletedSubmission).ToString("00");
                                IMetaData newMetaData = this.GetMetaData();
                                newMetaData.SetProperties(currentfolder.NodeGroup, this.MetadataVariableObject.ProductSuffixNumber, suffix, 5);
                                (currentfolder.NodeGroup.Properties as MetaDataCollection).Add(newMetaData);
                            }
                            else
                            {
                                suffix = metaData.Value;
                            }

                            if (folderName.EndsWith("-"))
                                folderName = folderName.Substring(0, folderName.LastIndexOf("-"));

                            // The suffix is appended only when non-empty, so an empty stored
                            // suffix leaves the plain name.
                            if (!StringHelper.IsNullOrEmpty(suffix, true))
                                nameWithSuffix = folderName + "-" + suffix;
                        }

                        // For 3.2.P the product folder is the fourth path segment (index 3), e.g.
                        // "a/b/c/old/d" becomes "a/b/c/abc-tablet-02/d". Paths with three or fewer
                        // segments are left alone, as is an index-3 segment already equal under
                        // StringHelper.Equals.
                        if (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32P))
                        {
                            string[] tokens = updatePath.Split('/');

                            if (tokens.Length > 3 && !StringHelper.Equals(tokens[3].ToString(), nameWithSuffix, true, true, true))
                            {
                                tokens[3] = nameWithSuffix;
                                updatePath = string.Join("/", tokens);
                            }
                        }
                        else if (targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32A1) ||
                                targetFolder.AlternateTitle.StartsWith(this.TemplateNodeIdObject.IchM32A2))
                        {
                            // For 3.2.A.1 and 3.2.A.2 the name comes from appendix metadata
                            // instead. Advanced templates whose metadata section is Substance use
                            // the Appendix32AMetadataFolderName value and fall back to
                            // Manufacturer.
                            bool isAdvancedTemplate = this.ICHFrameworkCommon.IsAdvancedTemplate(currentfolder.NodeGroup.Template);
                            string templateSection = string.Empty;
                            if (isAdvancedTemplate)
                            {
                                templateSection = this.ICHFrameworkCommon.GetTemplateMetadataSection(currentfolder.NodeGroup.Template);
                            }

                            if (isAdvancedTemplate && StringHelper.Equals(templateSection, MetadataVariableObject.Substance, true, true, true))
                            {
                                var value = (currentfolder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.Appendix32AMetadataFolderName);
                                if (!StringHelper.IsNullOrEmpty(value, true))
                                {
                                    nameWithSuffix = value;
                                }
                                else
                                {
                                    nameWithSuffix = (currentfolder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.Manufacturer);
                                }
                            }
                            else if (this.ICHFrameworkCommon.IsAppendixMetadata(currentfolder.NodeGroup))
                            {
                                // When IsAppendixMetadata holds, the folder-name metadata value is
                                // taken as is, with no fallback.
                                nameWithSuffix = (currentfolder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.Appendix32AMetadataFolderName);
                            }
                            else
                            {
                                // Otherwise the folder-name value replaces the product name only
                                // when it is non-empty.
                                var value = (currentfolder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.Appendix32AMetadataFolderName);
                                // Error in metadata titles specific to traditionally approved templates
                                if (!StringHelper.IsNullOrEmpty(value, true))
                                {
                                    nameWithSuffix = value;
                                }
                            }

                            // Here the fifth segment (index 4) is replaced, under the same length
                            // and equality guard as for 3.2.P.
                            string[] tokens = updatePath.Split('/');

                            if (tokens.Length > 4 && !StringHelper.Equals(tokens[4].ToString(), nameWithSuffix, true, true, true))
                            {
                                tokens[4] = nameWithSuffix;
                                updatePath = string.Join("/", tokens);
                            }
                        }
                    }
                    // An "spl" sub-folder is added only when a label is requested, the submission
                    // is a label submission, the folder is in module 1 and it can hold labels.
                    // Backslashes are then turned into '/', so the later join uses one separator.
                    if (isLabel)
                    {
                        if (currentfolder.Submission.IsLabel() && currentfolder.Module == Modules.m1 && currentfolder.CanHaveLabel)
                        {
                            updatePath = Path.Combine(updatePath, "spl");
                            updatePath = updatePath.Replace('\\', '/');
                        }
                    }
                    isLabel = false;
                    // Prefixes the application and submission names, e.g. "App/Seq/m1/...". The
                    // whole path is then created in one FolderCreateFolder call under copyFolder,
                    // unlike the segment-by-segment loop of the first overload.
                    updatePath = seletedSubmission.Application.Name + "/" + seletedSubmission.Name + "/" + updatePath;

                    using (LogTimerFactory.DMSTimer(Log, "CreateMetadataFolders - FolderCreateFolder (Folder: '" + copyFolder.FullPath + "', name: '" + updatePath + "')"))
                    {
                        parentFolder = dmsMetaRepository.FolderCreateFolder(copyFolder, updatePath);
                    }
                    return parentFolder;
                    }
                }
            }
            catch (Exception ex)
            {
                // Same log-and-rethrow handling as the first overload.
                if (Log.IsErrorEnabled) Log.Error("CreateMetadataFolders threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the suffix number.
        /// </summary>
        /// <param name="nGroup">The NodeGroup</param>
        /// <param name="productValue">Product Name metadata value</param>
        /// <param name="dosageFormValue">DosageForm metadata value</param>
        /// <param name="dosageStrengthValue">DosageStrength metadata value</param>
        /// <param name="manufacturerChanged">True if Manufacturer metadata value can be changed.</param>
        /// <param name="selectedSubmission">Selected Submission to get NodeGroup</param>
        /// <returns></returns>
        public virtual int GetSuffixNumber(INodeGroup nGroup, string productValue, string dosageFormValue, string dosageStrengthValue, bool manufacturerChanged, ISubmission selectedSubmission)
        {
            int returnSuffixValue = 0;
            // The candidates are all node groups of the submission found by the template's parent
            // node ID, and nGroup itself is among them.
            var r = (selectedSubmission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { nGroup.Template.ParentTemplateNodeID }) as NodeGroupCollection);
            IMetaData valMetaData = null;

            foreach (INodeGroup childNodeGroup in r)
            {
                string productGivenValue = (childNodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.Product);
                string dosageForm = (childNodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.DosageForm);
                string dosageStrength = (childNodeGroup.Properties as MetaDataCollection).GetMetaDataValue(MetadataVariableObject.DosageStrength);
                // Only node groups whose product, dosage form and dosage strength all match under
                // StringHelper.Equals take part.
                if (StringHelper.Equals(productGivenValue, productValue, true, true, true) && StringHelper.Equals(dosageForm, dosageFormValue, true, true, true) && StringHelper.Equals(dosageStrength, dosageStrengthValue, true, true, true))
                {
                    valMetaData = (childNodeGroup.Properties as MetaDataCollection).GetMetaData(MetadataVariableObject.ProductSuffixNumber);
                    if (valMetaData != null)
                    {
                        // nGroup's own suffix counts only when manufacturerChanged is true, and it
                        // is then returned directly, without the final increment.
                        if (childNodeGroup.ID == nGroup.ID)
                        {
                            if (manufacturerChanged)
                            {
                                returnSuffixValue = Convert.ToInt32(valMetaData.Value);
                                break;
                            }
                        }
                        else
                        {
                            // Other matching groups raise the result to the largest stored suffix,
                            // while matching groups without a suffix each add one. The order
                            // therefore matters: a suffix-less group seen before one with suffix
                            // 01 leaves 1, whereas the reverse order leaves 2.
                            if (Convert.ToInt32(valMetaData.Value) > returnSuffixValue)
                            {
                                returnSuffixValue = Convert.ToInt32(valMetaData.Value);
                            }
                        }
                    }
                    else if (childNodeGroup.ID != nGroup.ID)
                        returnSuffixValue = returnSuffixValue + 1;
                }
            }
            // The result is one past the highest. E.g. matching groups with suffixes 01 and 03
            // give 3 + 1 = 4, and no matching groups give 0 + 1 = 1.
            if (!manufacturerChanged)
            {
                returnSuffixValue = returnSuffixValue + 1;
            }
            // The result can be 0 here only when manufacturerChanged is true and nothing matched;
            // it is then raised to the minimum of 1.
            returnSuffixValue = returnSuffixValue == 0 ? 1 : returnSuffixValue;
            return returnSuffixValue;
        }

        /// <summary>
        /// This function checks whether
        /// all three lot template is new 3.2.A.1
        /// introduced in canada sprint batch.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsNew32ATemplate()
        {
            // Returns false here; derived classes can override it.
            return false;
        }

        /// <summary>
        /// This function Finds file existence with in the folder 
        /// recursively if the give folder is folder type document
        /// by searching xml href
        /// </summary>
        /// <param name="parentFolder"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public virtual bool FileExistInFolder(IFolderObject parentFolder,FolderObjectCollection folderCol, string fileName)
        {
            // A throwaway leaf parented to parentFolder, with a rendition attached, is used to
            // compute the href that fileName would get.
            ILeafObject duplicateLeaf = LeafObjectLogic.CreateLeafObject();
            duplicateLeaf.ParentFolder = parentFolder;
            duplicateLeaf.DmsRendition = DmsRenditionInstance();
            duplicateLeaf.PrepareHref(fileName, false);
            duplicateLeaf.HRef = duplicateLeaf.xlinkHref;
            // ResetHrefForProducts can supply a different href; an empty result keeps the
            // xlinkHref produced by PrepareHref.
            string parentHref = ICHFrameworkCommon.ResetHrefForProducts(duplicateLeaf);
            duplicateLeaf.HRef = parentHref == string.Empty ? duplicateLeaf.HRef : parentHref;

            // Only folders in folderCol are searched, so parentFolder counts only if it is listed.
            // The first folder holding a leaf with an equal href ends the search, and an empty
            // collection gives false.
            foreach (IFolderObject c1 in folderCol)
            {
                bool hrefExists = IsXlinkHrefExists(c1, duplicateLeaf.HRef);
                if (hrefExists)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// This function will check if the href already exists or not.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="href">The href.</param>
        /// <returns>
        /// If file already exists return true
        /// else returns false.
        /// </returns>
        protected bool IsXlinkHrefExists(IFolderObject folder, string href)
        {
            using (LogTimerFactory.DMSTimer(Log, "IsXlinkHrefExists"))
            {
                // Leaves with a null or empty HRef are skipped. CompareTo is the culture-sensitive
                // string comparison, and Any stops at the first equal href.
                return folder.GetLeafNodes().Cast<ILeafObject>().Any(leaf => !string.IsNullOrEmpty(leaf.HRef) && leaf.HRef.CompareTo(href) == 0);
            }
        }
        #endregion
    }
}
