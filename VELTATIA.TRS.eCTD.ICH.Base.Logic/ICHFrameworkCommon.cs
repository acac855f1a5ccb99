/*
 * Applies ICH-specific rules for naming the folders of product and 3.2.A appendix entries in a
 * submission. A product folder name joins product, dosage form and strength, and adds a two-digit
 * suffix. The suffix is read from an existing leaf href, or computed by scanning IchM32P node
 * groups. It is then written into every matching node group under IchM32P, IchM32P4, IchM32A1 and
 * IchM32A2 and saved to the database. ResetHrefForProducts and ResetFolderPathForProducts rewrite
 * segment 3 (product) or segment 4 (appendix) of a slash-separated path to that name.
 * ResetHrefForProducts first creates a missing suffix and then reads it back.
 */
using System;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// The metadata names and template ids in every comparison come from the two property overrides
    /// at the end of the class.
    /// </summary>
    public class ICHFrameworkCommon : FrameworkCommon
    {
        /// <summary>
        /// Reads the "section" header value from the template XML. A value that matches the
        /// Substance or Product variable under StringHelper.Equals is replaced by that constant's
        /// own spelling, so callers can compare against a single form. Any other value, including
        /// empty, is returned as read.
        /// </summary>
        public override string GetTemplateMetadataSection(IEctdTemplate template)
        {
            string section = string.Empty;
            section = GetEctdTemplateService().ReadHeaderTemplateInfo(template.XmlDocument, "section");
            if (StringHelper.Equals(section, MetaDataVariableObject.Substance, true, true, true))
            {
                section = MetaDataVariableObject.Substance;
            }
            else if (StringHelper.Equals(section, MetaDataVariableObject.Product, true, true, true))
            {
                section = MetaDataVariableObject.Product;
            }
            return section;
        }

        /// <summary>
        /// Returns true only when the group's template parent id is IchM32A1 or IchM32A2 and its
        /// Is32AAppendixMetadata value equals "true". Missing metadata defaults to "[NULL]", which
        /// never matches, so the result is false.
        /// </summary>
        public override bool IsAppendixMetadata(INodeGroup ng)
        {
            bool output = false;
            if (StringHelper.Equals(ng.Template.ParentTemplateNodeID, TemplateNodeIdObject.IchM32A1, true, true, true) || StringHelper.Equals(ng.Template.ParentTemplateNodeID, TemplateNodeIdObject.IchM32A2, true, true, true))
            {
                string value = ((MetaDataCollection)ng.Properties).GetMetaDataValue(MetaDataVariableObject.Is32AAppendixMetadata, "[NULL]");
                if (StringHelper.Equals(value, "true", true, true, true))
                {
                    output = true;
                }
            }
            return output;
        }

        /// <summary>
        /// Example: product "Aspirin", form "Tablet" and empty strength give "Aspirin-Tablet";
        /// adding strength "10mg" gives "Aspirin-Tablet-10mg". The result goes through FormatTitle,
        /// with the string's own length as the length argument.
        /// </summary>
        public override string GetProdFolderName(string dosageStrength, string product, string dosageForm)
        {
            string prodFolderName = string.Empty;
            if (StringHelper.IsNullOrEmpty(dosageStrength, true))
                prodFolderName = string.Format("{0}-{1}", product, dosageForm);
            else
                prodFolderName = string.Format("{0}-{1}-{2}", product, dosageForm, dosageStrength);

            // Placeholders are removed only after joining, so their hyphens stay. A strength of
            // "[NULL]" is not empty, so the three-part form is chosen and "Aspirin-Tablet-[NULL]"
            // becomes "Aspirin-Tablet-".
            prodFolderName = prodFolderName.Replace("[Empty]", string.Empty);
            prodFolderName = prodFolderName.Replace("[NULL]", string.Empty);

            prodFolderName = new DmsDocumentHelper().FormatTitle(prodFolderName, prodFolderName.Length, false);

            return prodFolderName;
        }

        /// <summary>
        /// An explicit Appendix32AMetadataFolderName always wins. Otherwise the manufacturer name
        /// is used, and it is passed through FormatTitle with 64 only when it is longer than 64
        /// characters. If both are empty, the result is empty as well.
        /// </summary>
        public override string GetDefaultSubstanceApendixMetadataFolderName(INodeGroup nodeGroup)
        {
            MetaDataCollection mdCol = (MetaDataCollection)nodeGroup.Properties;
            string output = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
            if (StringHelper.IsNullOrEmpty(output, true))
            {
                string manufacturerValue = mdCol.GetMetaDataValue(MetaDataVariableObject.Manufacturer);
                if (!StringHelper.IsNullOrEmpty(manufacturerValue, true) && manufacturerValue.Length > 64)
                    manufacturerValue = FormatTitle(manufacturerValue, 64);

                output = manufacturerValue;
            }

            return output;
        }

        /// <summary>
        /// An explicit ProductMetadataFolderName is returned unchanged. Otherwise the name is
        /// FormatTitle(product folder name, 61) plus "-" plus the stored suffix. Sixty-one
        /// characters, a hyphen and a two-digit suffix make 64, the limit checked in
        /// IsMetadataFolderLengthValid. An empty suffix leaves a trailing hyphen.
        /// </summary>
        public override string GetDefaultProdApendixMetadataFolderName(INodeGroup nodeGroup)
        {
            MetaDataCollection mdCol = (MetaDataCollection)nodeGroup.Properties;
            string output = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductMetadataFolderName);

            if (!StringHelper.IsNullOrEmpty(output, true))
            {
                return output;
            }
            else
            {
                string product = mdCol.GetMetaDataValue(MetaDataVariableObject.Product);
                string dosageForm = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageForm);
                string dosageStrength = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageStrength);
                string suffixNumber = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);

                string prodfolderName = GetProdFolderName(dosageStrength, product, dosageForm);
                prodfolderName = string.Format("{0}-{1}", new DmsDocumentHelper().FormatTitle(prodfolderName, 61, false), suffixNumber);

                return prodfolderName;
            }
        }

        /// <summary>
        /// A suffix may be assigned only when none is stored yet and Product metadata exists. The
        /// "[NULL]" default marks a missing product, so a product whose literal value is "[NULL]"
        /// also counts as missing.
        /// </summary>
        public override bool IsValidToUpdateSuffixNumber(INodeGroup ng)
        {
            bool output = false;
            MetaDataCollection mdCntl = (MetaDataCollection)ng.Properties;
            string product = mdCntl.GetMetaDataValue(MetaDataVariableObject.Product, "[NULL]");
            string suffixNumber = mdCntl.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
            if (StringHelper.IsNullOrEmpty(suffixNumber, true) && product != "[NULL]")
            {
                output = true;
            }

            return output;
        }

        /// <summary>
        /// Does nothing if the group already has a suffix. Otherwise it tries the number in the
        /// group's leaf href first. When that gives nothing and dragdrop is set, it takes the next
        /// free number among IchM32P groups with the same product, form and strength.
        /// </summary>
        public override void UpdateProductSuffixNumber(INodeGroup ng, bool dragdrop)
        {
            MetaDataCollection mdCntl = (MetaDataCollection)ng.Properties;
            ISubmission submission = ng.OwnerSubmission;
            string product = mdCntl.GetMetaDataValue(MetaDataVariableObject.Product, "[NULL]");
            string dosageForm = mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageForm, "[NULL]");
            string dosageStrength = mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageStrength, "[NULL]");
            string manufacturer = mdCntl.GetMetaDataValue(MetaDataVariableObject.Manufacturer, "[NULL]");
            string suffixNumber = mdCntl.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
            if (!StringHelper.IsNullOrEmpty(suffixNumber, true))
            {
                return;
            }

            suffixNumber = GetSuffixNumber(ng);
            if (StringHelper.IsNullOrEmpty(suffixNumber, true) & dragdrop)
            {
                //find the 3.2.P and its children greatest number.
                suffixNumber = GetSuffixNumber(submission, product, dosageForm, dosageStrength);
            }

            // With no number from either source, nothing is written to any node group.
            if (StringHelper.IsNullOrEmpty(suffixNumber, true))
            {
                return;
            }

            // The same suffix is written, in this order, to matching groups under IchM32P,
            // IchM32P4, IchM32A1 and IchM32A2. This keeps the product folder and its appendix
            // folders on one number.
            NodeGroupCollection ichProductNodeGroups = submission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { TemplateNodeIdObject.IchM32P }) as NodeGroupCollection;
            UpdateProductSuffixNumber(ichProductNodeGroups, ng, suffixNumber);

            NodeGroupCollection tempIchProductNodeGroups = submission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { TemplateNodeIdObject.IchM32P4 }) as NodeGroupCollection;
            UpdateProductSuffixNumber(tempIchProductNodeGroups, ng, suffixNumber);

            NodeGroupCollection appendix32aNodeGroups = submission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { TemplateNodeIdObject.IchM32A1 }) as NodeGroupCollection;
            UpdateProductSuffixNumber(appendix32aNodeGroups, ng, suffixNumber);

            NodeGroupCollection appendix32a2NodeGroups = submission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { TemplateNodeIdObject.IchM32A2 }) as NodeGroupCollection;
            UpdateProductSuffixNumber(appendix32a2NodeGroups, ng, suffixNumber);
        }

        /// <summary>
        /// A target group matches only when product, dosage form, strength and manufacturer all
        /// equal the source group's values under StringHelper.Equals. Missing values default to
        /// "[NULL]" on both sides, so two groups that both lack a field still match. The source
        /// group is updated too if it is in the collection.
        /// </summary>
        public override void UpdateProductSuffixNumber(NodeGroupCollection ichProductNodeGroups, INodeGroup ng, string suffixNumber)
        {
            MetaDataCollection mdCntl = (MetaDataCollection)ng.Properties;
            string product = mdCntl.GetMetaDataValue(MetaDataVariableObject.Product, "[NULL]");
            string dosageForm = mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageForm, "[NULL]");
            string dosageStrength = mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageStrength, "[NULL]");
            string manufacturer = mdCntl.GetMetaDataValue(MetaDataVariableObject.Manufacturer, "[NULL]");

            foreach (INodeGroup nodeGroup in ichProductNodeGroups)
            {
                // Reusing mdCntl here is harmless because the source values were captured above.
                // From this point it refers to the current target group's metadata.
                mdCntl = (MetaDataCollection)nodeGroup.Properties;
                ISubmission eachSubmission = nodeGroup.OwnerSubmission;
                if (StringHelper.Equals(product, mdCntl.GetMetaDataValue(MetaDataVariableObject.Product, "[NULL]"), true, true, true) &&
                    StringHelper.Equals(dosageForm, mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageForm, "[NULL]"), true, true, true) &&
                    StringHelper.Equals(dosageStrength, mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageStrength, "[NULL]"), true, true, true) &&
                    StringHelper.Equals(manufacturer, mdCntl.GetMetaDataValue(MetaDataVariableObject.Manufacturer, "[NULL]"), true, true, true))
                {
                    // Existing suffix metadata is overwritten and saved. Otherwise a new item is
                    // created, inserted, added to the collection and assigned back to Properties.
                    // In both cases the group is saved, and the submission's IchNodeGroup and the
                    // group's parent refresh their relations.
                    IMetaData suffix = mdCntl.GetMetaData(MetaDataVariableObject.ProductSuffixNumber);
                    if (suffix != null)
                    {
                        suffix.Value = suffixNumber;
                        suffix.UpdateDb();
                        nodeGroup.UpdateDb();
                        eachSubmission.IchNodeGroup.RefreshRelation();
                        nodeGroup.ParentGroup.RefreshRelation();
                    }
                    else
                    {
                        IMetaData aNewMetadata = MetaDataInstanceWith4Params(nodeGroup, MetaDataVariableObject.ProductSuffixNumber, suffixNumber, 5L);
                        aNewMetadata.InsertDb();
                        mdCntl.Add(aNewMetadata);
                        nodeGroup.Properties = mdCntl;
                        nodeGroup.UpdateDb();
                        eachSubmission.IchNodeGroup.RefreshRelation();
                        nodeGroup.ParentGroup.RefreshRelation();
                    }
                }
            }
        }

        /// <summary>
        /// Defers to the base class. GetSuffixNumber(INodeGroup) reaches it through this override
        /// when the group has no direct leaves.
        /// </summary>
        public override LeafObjectCollection GetProductLeafs(INodeGroup ng)
        {
            return base.GetProductLeafs(ng);
        }

        /// <summary>
        /// Gets the next product suffix number in the ICH submission.
        /// </summary>
        public override string GetSuffixNumber(ISubmission submission, string productName, string dosageForm, string dosageStrength)
        {
            // "[Empty]" arguments are cleared so they compare as empty strings. Unset metadata is
            // read as "[NULL]", so callers that pass "[NULL]" for missing values still match
            // groups that lack them.
            int idx = 0;
            if (submission == null)
            {
                return string.Empty;
            }
            if (StringHelper.Equals(productName, "[Empty]", true, true, true))
            {
                productName = string.Empty;
            }
            if (StringHelper.Equals(dosageForm, "[Empty]", true, true, true))
            {
                dosageForm = string.Empty;
            }
            if (StringHelper.Equals(dosageStrength, "[Empty]", true, true, true))
            {
                dosageStrength = string.Empty;
            }

            CollectionBase ichModules = submission.IchNodeGroup.FindChildrenByTemplateNodeID(new string[] { TemplateNodeIdObject.IchM32P });
            // Only IchM32P groups with the same product, form and strength count. Stored suffixes
            // are parsed with Convert.ToInt32, and the largest is kept; a non-numeric stored value
            // makes it throw, and nothing here catches it.
            foreach (INodeGroup productNg in ichModules)
            {
                MetaDataCollection mdCntl = (MetaDataCollection)productNg.Properties;
                if (StringHelper.Equals(mdCntl.GetMetaDataValue(MetaDataVariableObject.Product, "[NULL]"), productName, true, true, true)
                && StringHelper.Equals(mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageForm, "[NULL]"), dosageForm, true, true, true)
                && StringHelper.Equals(mdCntl.GetMetaDataValue(MetaDataVariableObject.DosageStrength, "[NULL]"), dosageStrength, true, true, true))
                {
                    IMetaData meta = mdCntl.GetMetaData(MetaDataVariableObject.ProductSuffixNumber);
                    if (meta != null)
                    {
                        if (!StringHelper.IsNullOrEmpty(meta.Value, true))
                        {
                            if (Convert.ToInt32(meta.Value) > idx)
                            {
                                idx = Convert.ToInt32(meta.Value);
                            }
                        }
                    }
                    else
                        idx = idx + 1;
                }
            }

            // The result is the highest number found plus one: groups "01" and "03" give "04", and
            // no match gives "01".
            idx = idx + 1;
            idx = idx == 0 ? 1 : idx;
            // The "00" format pads to two digits: 4 becomes "04", while 123 stays "123".
            return idx.ToString("00");
        }

        /// <summary>
        /// Recovers a suffix from the last two characters of one folder segment in a leaf href. Any
        /// exception is caught and returns empty, including a missing parent folder, a segment
        /// under two characters (negative Substring start) or a non-numeric ending.
        /// </summary>
        public override string GetSuffixNumber(INodeGroup ng)
        {
            try
            {
                string number = string.Empty;

                // The group's own leaves are tried first, and GetProductLeafs is the fallback when
                // there are none.
                LeafObjectCollection colProductLeaves = ng.Leaves as LeafObjectCollection;
                if (colProductLeaves.Count <= 0)
                {
                    colProductLeaves = this.GetProductLeafs(ng);
                }
                if (colProductLeaves.Count <= 0)
                {
                    return number;
                }

                ILeafObject leaf = null;
                // The loop settles on the first leaf of the collection, whose href supplies the
                // number.
                foreach (ILeafObject oLeaf in colProductLeaves)
                {
                    if (oLeaf == null && !StringHelper.IsNullOrEmpty(oLeaf.HRef, true) && oLeaf.LeafType == LeafType.Application)
                    {
                        continue;
                    }
                    leaf = oLeaf;
                    break;
                }

                if (leaf == null || StringHelper.IsNullOrEmpty(leaf.HRef, true))
                {
                    return number;
                }

                string[] folderPath = leaf.HRef.Split(new char[] { '/' });
                string targetStr = string.Empty;
                // StartsWith is used instead of equality, so any parent template id that begins
                // with IchM32P's value reads segment 3. All others read segment 4. Example:
                // "a/b/c/aspirin-tablet-02/doc.pdf" gives segment 3 "aspirin-tablet-02", so the
                // result is "02".
                if (leaf.ParentFolder.NodeGroup.DataModel.ParentTemplateNodeId.StartsWith(TemplateNodeIdObject.IchM32P))
                {
                    if (folderPath.Length <= 3)
                    {
                        return string.Empty;
                    }
                    targetStr = folderPath[3];
                }
                else
                {
                    if (folderPath.Length <= 4)
                    {
                        return string.Empty;
                    }
                    targetStr = folderPath[4];
                }

                // Only the last two characters are parsed. "x-7a" fails to parse and returns
                // empty, and "x-05" returns "05".
                int startIdx = targetStr.Length - 2;
                number = targetStr.Substring(startIdx);
                int n = Convert.ToInt32(number);
                return n.ToString("00");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Both appendix lookups pass their arguments to the base implementation unchanged.
        /// </summary>
        public override NodeGroupCollection GetAppendixNodeGroups(ISubmission submission, string product, string dosageForm,
            string dosageStrength, string manufacturer)
        {
            return base.GetAppendixNodeGroups(submission, product, dosageForm, dosageStrength, manufacturer);
        }

        public override NodeGroupCollection GetAppendixNodeGroups(ISubmission submission, string substance, string manufacturer)
        {
            return base.GetAppendixNodeGroups(submission, substance, manufacturer);
        }

        /// <summary>
        /// Checks whether the collection contains a 3.2.A section node group.
        /// </summary>
        /// <param name="ngCol"></param>
        /// <returns></returns>
        public override bool Contains32axSectionNodeGroups(NodeGroupCollection ngCol)
        {
            bool c = false;
            // Stops at the first group whose template parent id is IchM32A1 or IchM32A2. An empty
            // collection returns false. It checks Template.ParentTemplateNodeID, not DataModel.
            foreach (INodeGroup ng in ngCol)
            {
                if (StringHelper.Equals(ng.Template.ParentTemplateNodeID, TemplateNodeIdObject.IchM32A1, true, true, true) ||
                    StringHelper.Equals(ng.Template.ParentTemplateNodeID, TemplateNodeIdObject.IchM32A2, true, true, true))
                {
                    c = true;
                    break;
                }
            }
            return c;
        }

        /// <summary>
        /// Rewrites one folder segment of a leaf href to its product or appendix folder name. It
        /// returns the new href when it changed something and an empty string otherwise, including
        /// for deleted leaves.
        /// </summary>
        public override string ResetHrefForProducts(ILeafObject leaf)
        {
            string idhref = string.Empty;
            string folderName = string.Empty;
            string suffix = string.Empty;
            DmsDocumentHelper documentHelper = new DmsDocumentHelper();

            if (leaf.Operation == Operation.DeletedOperate)
            {
                return idhref;
            }

            IFolderObject folder = leaf.ParentFolder;
            // Metadata is taken from the leaf's own folder before a source folder is swapped for
            // its parent. The template checks below use the swapped folder.
            MetaDataCollection mdCol = (MetaDataCollection)folder.NodeGroup.Properties;
            if (folder.FolderType == FolderType.SourceFolder)
            {
                folder = GetParentFolder(folder);
            }

            if (folder.NodeGroup != null)
            {
                string value = string.Empty;
                // Leaves under IchM32S are never renamed here.
                if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32S, true, true, true))
                {
                    return idhref;
                }

                bool isAdvancedTemplate = IsAdvancedTemplate(folder.NodeGroup.Template);
                string section = string.Empty;
                if (isAdvancedTemplate)
                {
                    section = GetTemplateMetadataSection(folder.NodeGroup.Template);
                }

                // For a substance section in an advanced template, an appendix folder takes
                // Appendix32AMetadataFolderName or else the raw manufacturer. Unlike
                // GetDefaultSubstanceApendixMetadataFolderName, this path applies no 64-character
                // trim.
                if (isAdvancedTemplate && StringHelper.Equals(section, MetaDataVariableObject.Substance, true, true, true))
                {
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true)
                        || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        value = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                        if (StringHelper.IsNullOrEmpty(value, true))
                        {
                            value = mdCol.GetMetaDataValue(MetaDataVariableObject.Manufacturer);
                        }
                    }
                }
                else if (IsAppendixMetadata(folder.NodeGroup))
                {
                    value = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                }
                else
                {
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P, true, true, true)
                        || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true)
                        || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        // Builds the same name GetProdFolderName would. An explicit
                        // ProductMetadataFolderName is kept separately in value and takes priority
                        // further down.
                        string product = mdCol.GetMetaDataValue(MetaDataVariableObject.Product);
                        string dosageForm = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageForm);
                        string dosageStrength = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageStrength);
                        if (StringHelper.IsNullOrEmpty(dosageStrength, true))
                            folderName = string.Format("{0}-{1}", product, dosageForm);
                        else
                            folderName = string.Format("{0}-{1}-{2}", product, dosageForm, dosageStrength);

                        folderName = folderName.Replace("[Empty]", string.Empty);
                        folderName = folderName.Replace("[NULL]", string.Empty);
                        folderName = documentHelper.FormatTitle(folderName, folderName.Length, false);
                        suffix = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
                        value = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductMetadataFolderName);
                        if (!isAdvancedTemplate)
                        {
                            // A plain-template appendix that carries a substance but no product,
                            // form, strength or folder name is left alone, and the method returns
                            // empty.
                            if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true)
                                || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                            {
                                string substance = mdCol.GetMetaDataValue(MetaDataVariableObject.Substance);
                                if (!StringHelper.IsNullOrEmpty(substance, true) && StringHelper.IsNullOrEmpty(product, true)
                                    && StringHelper.IsNullOrEmpty(dosageForm, true) && StringHelper.IsNullOrEmpty(dosageStrength, true) && StringHelper.IsNullOrEmpty(value, true))
                                {
                                    return string.Empty;
                                }
                            }
                        }

                        // A missing suffix is created and saved through UpdateProductSuffixNumber,
                        // with dragdrop set, before it is read back. That makes the name computed
                        // below include it.
                        if (StringHelper.IsNullOrEmpty(suffix, true))
                        {
                            INodeGroup ichProductNg = folder.NodeGroup;
                            UpdateProductSuffixNumber(ichProductNg, true);
                            suffix = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
                        }
                    }
                    else if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P4, true, true, true))
                    {
                        string product = mdCol.GetMetaDataValue(MetaDataVariableObject.Product);
                        string dosageForm = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageForm);
                        string dosageStrength = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageStrength);
                        if (StringHelper.IsNullOrEmpty(dosageStrength, true))
                            folderName = string.Format("{0}-{1}", product, dosageForm);
                        else
                            folderName = string.Format("{0}-{1}-{2}", product, dosageForm, dosageStrength);

                        folderName = folderName.Replace("[Empty]", string.Empty);
                        folderName = folderName.Replace("[NULL]", string.Empty);
                        value = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductMetadataFolderName);
                        folderName = documentHelper.FormatTitle(folderName, folderName.Length, false);
                        suffix = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
                        if (StringHelper.IsNullOrEmpty(suffix, true))
                        {
                            // For IchM32P4 the suffix update runs from the parent group, while the
                            // product values and the re-read come from this folder's metadata.
                            INodeGroup ichProductNg = folder.NodeGroup.ParentGroup;
                            UpdateProductSuffixNumber(ichProductNg, true);
                            suffix = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
                        }
                    }
                }

                // An explicit name replaces segment 3 for IchM32P and IchM32P4 and segment 4 for
                // IchM32A1 and IchM32A2. An appendix uses its own Appendix32AMetadataFolderName
                // instead when one is set. A path too short to have that segment, or one that
                // already matches, is left unchanged.
                if (!StringHelper.IsNullOrEmpty(value, true))
                {
                    string[] folderPath = leaf.HRef.Split(new char[] { '/' });
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P, true, true, true) ||
                        StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P4, true, true, true))
                    {
                        if (folderPath.Length > 3 && !StringHelper.Equals(folderPath[3].ToString(), value, true, true, true))
                        {
                            folderPath[3] = value;
                            leaf.HRef = string.Join("/", folderPath);
                            idhref = leaf.HRef;
                        }
                    }
                    else if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true) ||
                         StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        string apendixFolderName = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                        if (!StringHelper.IsNullOrEmpty(apendixFolderName, true))
                        {
                            value = apendixFolderName;
                        }
                        if (folderPath.Length > 4 && !StringHelper.Equals(folderPath[4].ToString(), value, true, true, true))
                        {
                            folderPath[4] = value;
                            leaf.HRef = string.Join("/", folderPath);
                            idhref = leaf.HRef;
                        }
                    }
                }
                else if (!StringHelper.IsNullOrEmpty(suffix, true))
                {
                    // Without an explicit name, the segment becomes the product name cut by
                    // FormatTitle to 61, plus "-" and the suffix, for example "Aspirin-Tablet-02".
                    // With neither an explicit name nor a suffix, the href is left unchanged.
                    value = string.Format("{0}-{1}", documentHelper.FormatTitle(folderName, 61, false), suffix);
                    string[] folderPath = leaf.HRef.Split(new char[] { '/' });
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P, true, true, true) ||
                        StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P4, true, true, true))
                    {
                        if (folderPath.Length > 3 && !StringHelper.Equals(folderPath[3].ToString(), value, true, true, true))
                        {
                            folderPath[3] = value;
                            leaf.HRef = string.Join("/", folderPath);
                            idhref = leaf.HRef;
                        }
                    }
                    else if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true) ||
                         StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        string apendixFolderName = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                        if (!StringHelper.IsNullOrEmpty(apendixFolderName, true))
                        {
                            value = apendixFolderName;
                        }
                        if (folderPath.Length > 4 && !StringHelper.Equals(folderPath[4].ToString(), value, true, true, true))
                        {
                            folderPath[4] = value;
                            leaf.HRef = string.Join("/", folderPath);
                            idhref = leaf.HRef;
                        }
                    }
                }
            }
            return idhref;
        }

        /// <summary>
        /// Applies the same segment rules as ResetHrefForProducts, but to folder.LeafPath and
        /// returns the new path or empty. It returns empty for an IchM23S parent. This method never
        /// creates a suffix, so a product without one keeps its path.
        /// </summary>
        public override string ResetFolderPathForProducts(IFolderObject folder)
        {
            string idhref = string.Empty;
            string folderName = string.Empty;
            string suffix = string.Empty;
            string value = string.Empty;
            MetaDataCollection mdCol = (MetaDataCollection)folder.NodeGroup.Properties;
            if (folder.FolderType == FolderType.SourceFolder)
            {
                folder = GetParentFolder(folder);
            }

            if (folder.NodeGroup != null)
            {
                if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM23S, true, true, true))
                {
                    return idhref;
                }

                bool isAdvancedTemplate = IsAdvancedTemplate(folder.NodeGroup.Template);
                string section = string.Empty;
                if (isAdvancedTemplate)
                {
                    section = GetTemplateMetadataSection(folder.NodeGroup.Template);
                }

                if (isAdvancedTemplate && StringHelper.Equals(section, MetaDataVariableObject.Substance, true, true, true))
                {
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true)
                        || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        // The substance default here goes through
                        // GetDefaultSubstanceApendixMetadataFolderName, so a long manufacturer
                        // name is cut to 64 by FormatTitle.
                        value = GetDefaultSubstanceApendixMetadataFolderName(folder.NodeGroup);
                    }
                }
                else if (IsAppendixMetadata(folder.NodeGroup))
                {
                    value = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                }
                else
                {
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P, true, true, true)
                        || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true)
                        || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        string product = mdCol.GetMetaDataValue(MetaDataVariableObject.Product);
                        string dosageForm = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageForm);
                        string dosageStrength = mdCol.GetMetaDataValue(MetaDataVariableObject.DosageStrength);
                        folderName = GetProdFolderName(dosageStrength, product, dosageForm);
                        suffix = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
                        value = mdCol.GetMetaDataValue(MetaDataVariableObject.ProductMetadataFolderName);
                        if (!isAdvancedTemplate)
                        {
                            if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true)
                                || StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                            {
                                string substance = mdCol.GetMetaDataValue(MetaDataVariableObject.Substance);
                                if (!StringHelper.IsNullOrEmpty(substance, true) && StringHelper.IsNullOrEmpty(product, true)
                                    && StringHelper.IsNullOrEmpty(dosageForm, true) && StringHelper.IsNullOrEmpty(dosageStrength, true) && StringHelper.IsNullOrEmpty(value, true))
                                {
                                    return string.Empty;
                                }
                            }
                        }
                    }
                    else if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P4, true, true, true))
                    {
                        // An IchM32P4 folder takes product, form, strength, folder name and suffix
                        // from its parent group's metadata, not its own.
                        MetaDataCollection pmdCol = (MetaDataCollection)folder.NodeGroup.ParentGroup.Properties;
                        string product = pmdCol.GetMetaDataValue(MetaDataVariableObject.Product);
                        string dosageForm = pmdCol.GetMetaDataValue(MetaDataVariableObject.DosageForm);
                        string dosageStrength = pmdCol.GetMetaDataValue(MetaDataVariableObject.DosageStrength);
                        folderName = GetProdFolderName(dosageStrength, product, dosageForm);
                        value = pmdCol.GetMetaDataValue(MetaDataVariableObject.ProductMetadataFolderName);
                        suffix = pmdCol.GetMetaDataValue(MetaDataVariableObject.ProductSuffixNumber);
                    }
                }
                // An explicit folder name replaces segment 3 for IchM32P and IchM32P4 and segment
                // 4 for appendices. An appendix prefers its own Appendix32AMetadataFolderName. A
                // short or already matching path is left unchanged.
                if (!StringHelper.IsNullOrEmpty(value, true))
                {
                    string[] folderPath = folder.LeafPath.Split(new char[] { '/' });
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P, true, true, true) ||
                        StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P4, true, true, true))
                    {
                        if (folderPath.Length > 3 && !StringHelper.Equals(folderPath[3].ToString(), value, true, true, true))
                        {
                            folderPath[3] = value;
                            folder.LeafPath = string.Join("/", folderPath);
                            idhref = folder.LeafPath;
                        }
                    }
                    else if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true) ||
                         StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        string apendixFolderName = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                        if (!StringHelper.IsNullOrEmpty(apendixFolderName, true))
                        {
                            value = apendixFolderName;
                        }
                        if (folderPath.Length > 4 && !StringHelper.Equals(folderPath[4].ToString(), value, true, true, true))
                        {
                            folderPath[4] = value;
                            folder.LeafPath = string.Join("/", folderPath);
                            idhref = folder.LeafPath;
                        }
                    }
                }
                else if (!StringHelper.IsNullOrEmpty(suffix, true))
                {
                    // Without an explicit name, the segment becomes FormatTitle(name, 61), a
                    // hyphen and the suffix, matching the form built in ResetHrefForProducts.
                    DmsDocumentHelper documentHelper = new DmsDocumentHelper();
                    value = string.Format("{0}-{1}", documentHelper.FormatTitle(folderName, 61, false), suffix);
                    string[] folderPath = folder.LeafPath.Split(new char[] { '/' });
                    if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P, true, true, true) ||
                        StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32P4, true, true, true))
                    {
                        if (folderPath.Length > 3 && !StringHelper.Equals(folderPath[3].ToString(), value, true, true, true))
                        {
                            folderPath[3] = value;
                            folder.LeafPath = string.Join("/", folderPath);
                            idhref = folder.LeafPath;
                        }
                    }
                    else if (StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A1, true, true, true) ||
                         StringHelper.Equals(folder.NodeGroup.DataModel.ParentTemplateNodeId, TemplateNodeIdObject.IchM32A2, true, true, true))
                    {
                        string apendixFolderName = mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName);
                        if (!StringHelper.IsNullOrEmpty(apendixFolderName, true))
                        {
                            value = apendixFolderName;
                        }
                        if (folderPath.Length > 4 && !StringHelper.Equals(folderPath[4].ToString(), value, true, true, true))
                        {
                            folderPath[4] = value;
                            folder.LeafPath = string.Join("/", folderPath);
                            idhref = folder.LeafPath;
                        }
                    }
                }
            }
            return idhref;
        }

        public override bool UpdateICHProductSuffixNumber(ISubmission submission)
        {
            // A null submission throws ArgumentNullException before any work is handed to the base
            // class.
            if (submission == null) throw new ArgumentNullException("submission");

            return base.UpdateICHProductSuffixNumber(submission);
        }

        /// <summary>
        /// Acts only on IchM32A1 groups, and only for product or substance folder-name metadata;
        /// every other case returns false. If the group already has an appendix folder name, it
        /// returns true without adding a node.
        /// </summary>
        public override bool AddApendixMetadataFolder(INodeGroup nodeGroup, IMetaData metadata, ISummaryNode metadataNode)
        {
            MetaDataCollection mdCol = (MetaDataCollection)nodeGroup.Properties;
            if (nodeGroup.DataModel.ParentTemplateNodeId == TemplateNodeIdObject.IchM32A1
          && (metadata.Name == MetaDataVariableObject.ProductMetadataFolderName || metadata.Name == MetaDataVariableObject.SubstanceMetadataFolderName))
            {
                bool isApendixMetadata = !StringHelper.IsNullOrEmpty(mdCol.GetMetaDataValue(MetaDataVariableObject.Appendix32AMetadataFolderName), true);

                if (metadata.Name == MetaDataVariableObject.ProductMetadataFolderName || metadata.Name == MetaDataVariableObject.SubstanceMetadataFolderName)
                {
                    if (isApendixMetadata)
                    {
                        return true;
                    }

                    string value = string.Empty;
                    // The template name picks the default: "ich-m3-2-a-1 (2)" uses the product
                    // default and "ich-m3-2-a-1" the substance default. Any other name leaves the
                    // value empty, but a node is still added.
                    if (nodeGroup.Template.Name == "ich-m3-2-a-1 (2)")
                    {
                        value = GetDefaultProdApendixMetadataFolderName(nodeGroup);
                    }
                    else if (nodeGroup.Template.Name == "ich-m3-2-a-1")
                    {
                        value = GetDefaultSubstanceApendixMetadataFolderName(nodeGroup);
                    }
                    // A summary line "name : value" is added under metadataNode so the appendix
                    // folder name appears next to the metadata.
                    SummaryNode node = new SummaryNode();
                    node.Text = MetaDataVariableObject.Appendix32AMetadataFolderName + " : " + value;
                    metadataNode.Nodes.Add(node);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// At most 64 characters are allowed: 64 is valid and 65 is not. A null name throws a
        /// NullReferenceException.
        /// </summary>
        public virtual bool IsMetadataFolderLengthValid(string folderName)
        {
            int maxLength = 64;
            if (folderName.Length > maxLength)
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Each instance creates its own variable-name and template-id objects once. Every
        /// MetaDataVariableObject and TemplateNodeIdObject lookup in this class resolves through
        /// these.
        /// </summary>
        protected override IMetadataVariable MetaDataVariableObject { get; } = new MetadataVariable();

        protected override ITemplateNodeId TemplateNodeIdObject { get; } = new TemplateNodeId();
    }
}
