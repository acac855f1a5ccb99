/*
 * Overrides the core metadata key names with fixed string literals, returned by get-only
 * auto-properties, so every instance yields the same values. M32PDrugProduct stores and reads
 * excipient metadata under Excipient, Product and ExcipientMetadataFolderName.
 * MetaData.ExtractMetdataDataFromTitle locates Substance, Product, DosageForm and Manufacturer in
 * titles without regard to case.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public class MetadataVariable : Core.Logic.MetadataVariable
    {
        #region Overrides of MetadataVariable

        /// <summary>
        /// Substance metadata name.
        /// </summary>
        public override string Substance { get; } = "Substance";

        /// <summary>
        /// Manufacturer metadata name.
        /// </summary>
        public override string Manufacturer { get; } = "Manufacturer";

        public override string SubstanceMetadataFolderName { get; }
            = "Substance Metadata Folder Name";

        /// <summary>
        /// For example, the title "Product: Foo Substance: Bar" with key Product is cut where
        /// Substance starts, at index 13, leaving "Product: Foo ". Splitting that on the colon
        /// gives "Foo".
        /// </summary>
        public override string Product { get; } = "Product";

        public override string ProductName { get; } = "product name:";

        public override string DosageForm { get; } = "Dosage Form";

        public override string DosageFormTemp { get; } = "Dosage Form Temp";

        public override string DosageStrength { get; } = "Dosage Strength";

        public override string DosageStrengthTemp { get; } = "Dosage Strength Temp";

        public override string ProductMetadataFolderName { get; }
            = "Product Metadata Folder Name";

        public override string AppendixMetadata { get; } = "Appendix Metadata";

        /// <summary>
        /// These three values are the exact keys of an excipient child's entries, written with
        /// orders 1 to 3.
        /// </summary>
        public override string Excipient { get; } = "Excipient";

        public override string ExcipientMetadataFolderName { get; }
            = "Excipient Metadata Folder Name";

        public override string Indication { get; } = "Indication";

        public override string IndicationMetadataFolderName { get; }
            = "Indication Metadata Folder Name";

        public override string NovelExcipient { get; } = "Novel Excipient";

        /// <summary>
        /// Spelled without a space after Novel, so it matches only keys stored in exactly that
        /// form.
        /// </summary>
        public override string NovelExcipientMetadataFolderName { get; }
            = "NovelExcipient Metadata Folder Name";

        public override string ProductSuffixNumber { get; } = "Product Index";

        public override string MetaDataIsInherited { get; }
            = "MetaData Is Inherited";

        public override string Appendix32AMetadataFolderName { get; }
            = "Appendix 32A Metadata Folder Name";

        public override string NodeExtension { get; } = "node-extension";

        public override string Is32AAppendixMetadata { get; }
            = "Is32aAppendixMetadata";

        public override string DrugSubstance { get; } = "drug substance";

        public override string DrugProduct { get; } = "drug product";

        public override string SummaryOfClinicalEfficacy { get; }
            = "summary of clinical efficacy";

        public override string FacilitiesAndEquipment { get; }
            = "facilities and equipment";

        public override string AdvantitiousAgentsSafetyEvaluation { get; }
            = "adventitious agents safety evaluation";

        public override string ReportOfEfficacy { get; }
            = "reports of efficacy and safety studies";

        public override string ControlOfExcipient { get; }
            = "control of excipients";

        public override string SubstanceNode { get; } = "Substance:";

        public override string ProductNode { get; } = "Product:";

        public override string ManufacturerNode { get; } = "Manufacturer:";

        public override string DosageFormNode { get; } = "Dosage Form:";

        public override string IndicationNode { get; } = "Indication:";

        /// <summary>
        /// Unlike the other Node values, this one has no trailing colon and is lower case.
        /// </summary>
        public override string NovelExcipientNode { get; } = "excipients";

        #endregion
    }
}
