/*
 * Supplies the ICH-specific entries of the log message catalog by overriding base properties. Each
 * entry is a LogMessage built from a string key. Several keys use dotted forms that differ from
 * the property names. Each auto-property initializer runs once per instance, so every read returns
 * the same object.
 */
using VELTATIA.TRS.Common.Logging.LogEntry;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Validations
{
    /// <seealso cref="VELTATIA.TRS.Common.Logging.LogEntry.LogMessages" />
    public class LogMessages : VELTATIA.TRS.Common.Logging.LogEntry.LogMessages
    {
        /// <summary>
        /// The three DTD version messages use keys identical to their property names.
        /// </summary>
        public override VELTATIA.TRS.Common.Data.Domain.LogMessage IchDtdVersionSucceeding { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("IchDtdVersionSucceeding");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage IchDtdVersion { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("IchDtdVersion");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage IndexChecksumInvalidFormat { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("Index.Checksum.InvalidFormat");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage IchDtdVersionPreceding { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("IchDtdVersionPreceding");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage ICHMetadataAttributeEmptyValue { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("ICHMetadataAttribute.EmptyValue");

        /// <summary>
        /// The substances and products variants carry keys separate from the general
        /// InvalidMetaDataCombination entry below.
        /// </summary>
        public override VELTATIA.TRS.Common.Data.Domain.LogMessage InvalidSubstancesMetadataCombination { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("Invalid.Metadata.Combination.Substances");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage InvalidProductsMetadataCombination { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("Invalid.Metadata.Combination.Products");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage InvalidMetaDataCombination { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("InvalidMetaDataCombination");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage ICHM1RootNotExist { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("ICH.M1Root.NotExist");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage AttributeInvalidInBackbone { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("Attribute.Invalid.InBackbone");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage ELNERENNotExist { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("Elneren.NotExist");

        public override VELTATIA.TRS.Common.Data.Domain.LogMessage SpecialFileSize { get; } = new VELTATIA.TRS.Common.Data.Domain.LogMessage("SpecialFile.Size");
    }

}
