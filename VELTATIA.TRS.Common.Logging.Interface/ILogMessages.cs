using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Logging.Interface
{
    public interface ILogMessages
    {
        LogMessage AbsolutePathInPdf { get; }

        LogMessage AttributeCharacterInvalid { get; }

        LogMessage BlankLinkInPdf { get; }

        LogMessage BrokenLinkInPdf { get; }

        LogMessage ChecksumFailed { get; }

        LogMessage InvalidLinkInPdf { get; }

        LogMessage InvalidMetaDataCombination { get; }

        LogMessage InvalidProductsMetadataCombination { get; }

        LogMessage InvalidSubstancesMetadataCombination { get; }

        LogMessage LeafAttributeEmptyValue { get; }

        LogMessage LeafIdInvalid { get; }

        LogMessage LongFileName { get; }

        LogMessage LongPath { get; }

        LogMessage PathInvalid { get; }

        LogMessage PdfBackslash { get; }

        LogMessage PdfExternalDestinationBookmark { get; }

        LogMessage PdfExternalDestinationHyperLink { get; }

        LogMessage PdfReferencedDocumentCorrupted { get; }

        LogMessage PdfUnknownAction { get; }

        LogMessage RefOutsideSeqOrApp { get; }

        LogMessage ValidationFailed { get; }
    }
}
