/*
 * Supplies the regional set of validation log messages. It subclasses the shared LogMessages and
 * overrides 50 properties, each of which returns a LogMessage built from a fixed string key. Code
 * that holds the base type gets these entries through virtual dispatch. Each property is a
 * getter-only auto-property with an initializer, so its LogMessage is created once when an
 * instance is constructed and the same object comes back on every read of that instance.
 */
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Validations
{
    public class LogMessages : VELTATIA.TRS.Common.Logging.LogEntry.LogMessages
    {
        /// <summary>
        /// Keys without dots match the property name exactly, as this one does. Other keys split
        /// the name into dot-separated parts, for example FileTypeInvalid becomes FileType.Invalid.
        /// </summary>
        public override LogMessage RegionalDtdExists { get; } = new LogMessage("RegionalDtdExists");
        public override LogMessage FileTypeInvalid { get; } = new LogMessage("FileType.Invalid");
        public override LogMessage SubmissionFolderRedundantFiles { get; } = new LogMessage("SubmissionFolder.RedundantFiles");
        public override LogMessage SameSequenceNumber { get; } = new LogMessage("SameSequenceNumber");
        public override LogMessage RegionalDtdVersion { get; } = new LogMessage("RegionalDtdVersion");
        public override LogMessage RelatedSequenceNumberCharacters { get; } = new LogMessage("RelatedSequenceNumber.Characters");
        public override LogMessage RelatedSequenceNumberNumeric { get; } = new LogMessage("RelatedSequenceNumber.Numeric");
        public override LogMessage RelatedSequenceNumberNotExists { get; } = new LogMessage("RelatedSequenceNumber.NotExists");
        /// <summary>
        /// This group and the next two entries use three-part keys that end in FirstLevel,
        /// SecondLevel or Required.
        /// </summary>
        public override LogMessage SubmissionTypeRelatedSequenceNumberFirstLevel { get; } = new LogMessage("SubmissionType.RelatedSequenceNumber.FirstLevel");
        public override LogMessage SubmissionTypeRelatedSequenceNumberSecondLevel { get; } = new LogMessage("SubmissionType.RelatedSequenceNumber.SecondLevel");
        public override LogMessage SubmissionTypeRelatedSequenceNumberRequired { get; } = new LogMessage("SubmissionType.RelatedSequenceNumber.Required");
        public override LogMessage MultipleRelatedSequence { get; } = new LogMessage("MultipleRelatedSequence");
        public override LogMessage ChecksumTypeIncorrect { get; } = new LogMessage("ChecksumType.Incorrect");
        public override LogMessage SubmissionIdentifierValue { get; } = new LogMessage("SubmissionIdentifierValue");
        public override LogMessage ImportNonPrimarySubmission { get; } = new LogMessage("ImportNonPrimarySubmission");
        public override LogMessage MultipleAppNumberExists { get; } = new LogMessage("MultipleAppNumberExists");
        public override LogMessage NonPrimaryApplicationTypeNotMatch { get; } = new LogMessage("NonPrimaryApplicationTypeNotMatch");
        public override LogMessage NonPrimarySubmissionTypeNotMatch { get; } = new LogMessage("NonPrimarySubmissionTypeNotMatch");
        public override LogMessage NonPrimarySubmissionSubTypeNotMatch { get; } = new LogMessage("NonPrimarySubmissionSubTypeNotMatch");
        public override LogMessage HrefInvalid { get; } = new LogMessage("HrefInvalid");
        public override LogMessage ModifiedFileNotExist { get; } = new LogMessage("ModifiedFileNotExist");
        public override LogMessage FolderEmptyTGA { get; } = new LogMessage("FolderEmptyTGA");
        public override LogMessage NoneLeafElement { get; } = new LogMessage("NoneLeafElement");
        public override LogMessage SpecialFileSize { get; } = new LogMessage("SpecialFile.Size");
        public override LogMessage GalenicFormIsNotPresent { get; } = new LogMessage("GalenicForm.IsNotPresent");
        public override LogMessage RiskManagementPlanOperation { get; } = new LogMessage("RiskManagementPlan.Operation");
        public override LogMessage SequenceNumberIncreasesIncrementally { get; } = new LogMessage("SequenceNumber.IncreasesIncrementally");
        /// <summary>
        /// The key puts the leading CA into a part of its own.
        /// </summary>
        public override LogMessage CAHighestSequenceInvalid { get; } = new LogMessage("CA.HighestSequence.Invalid");
        public override LogMessage RegionalDtdVersionSucceeding { get; } = new LogMessage("RegionalDtdVersionSucceeding");
        public override LogMessage SubmissionDateExpired { get; } = new LogMessage("SubmissionDateExpired");
        /// <summary>
        /// This key splits RegionalBackbone into two parts, while the key two entries down keeps
        /// RegionalBackboneReferenced whole.
        /// </summary>
        public override LogMessage RegionalBackboneUnreferenced { get; } = new LogMessage("Regional.Backbone.Unreferenced");
        /// <summary>
        /// The key adds a NotMatch part that is not in the property name.
        /// </summary>
        public override LogMessage M1NamingConvention { get; } = new LogMessage("M1.NamingConvention.NotMatch");
        public override LogMessage WrongRegionalBackboneReferencedOperationAttribute { get; } = new LogMessage("RegionalBackboneReferenced.WrongOperationAttribute");
        /// <summary>
        /// The property name is spelled IndentifierInconsistency and must keep that spelling to
        /// override the base member. Its key is spelled Identifier.Inconsistency.
        /// </summary>
        public override LogMessage IndentifierInconsistency { get; } = new LogMessage("Identifier.Inconsistency");
        /// <summary>
        /// In this key and the next two, the key has no Seq: CurrentSeqSubmissionModeMissing gives
        /// CurrentSubmission.SubmissionMode.Missing, and RelatedSeqSubmissionNotAvailable gives
        /// RelatedSubmission.NotAvailable.
        /// </summary>
        public override LogMessage CurrentSeqSubmissionModeMissing { get; } = new LogMessage("CurrentSubmission.SubmissionMode.Missing");
        public override LogMessage RelatedSeqSubmissionModeMissing { get; } = new LogMessage("RelatedSubmission.SubmissionMode.Missing");
        public override LogMessage RelatedSeqSubmissionNotAvailable { get; } = new LogMessage("RelatedSubmission.NotAvailable");
        public override LogMessage SequenceNumberUnused { get; } = new LogMessage("SequenceNumber.Unused");
        /// <summary>
        /// This key and the key for ReferenceFileOutsideSequence share the References prefix,
        /// although that property's name starts with Reference.
        /// </summary>
        public override LogMessage ReferencesAcrossApplication { get; } = new LogMessage("References.AcrossApplication");
        public override LogMessage RelatedSequenceNumberLower { get; } = new LogMessage("RelatedSequenceNumber.Lower");
        public override LogMessage MultipleOperationOnSingleLeaf { get; } = new LogMessage("MultipleOperationOnSingleLeaf");
        /// <summary>
        /// The Append, Delete and Replace keys, and the MultipleDelete key further down, share the
        /// InvalidLifeCycleOperation prefix and put the operation in the last part.
        /// InvalidLifeCyclePatternAppendOnAppend has no dots.
        /// </summary>
        public override LogMessage InvalidLifeCycleOperationForAppend { get; } = new LogMessage("InvalidLifeCycleOperation.Append");
        public override LogMessage InvalidLifeCycleOperationForDelete { get; } = new LogMessage("InvalidLifeCycleOperation.Delete");
        public override LogMessage InvalidLifeCycleOperationForReplace { get; } = new LogMessage("InvalidLifeCycleOperation.Replace");
        /// <summary>
        /// The key says Files where the property name says File.
        /// </summary>
        public override LogMessage ReferenceFileOutsideSequence { get; } = new LogMessage("References.FilesOutsideSequence");
        public override LogMessage InvalidLifeCyclePatternAppendOnAppend { get; } = new LogMessage("InvalidLifeCyclePatternAppendOnAppend");
        public override LogMessage InvalidLifeCycleOperationForMultipleDelete { get; } = new LogMessage("InvalidLifeCycleOperation.MultipleDelete");
        public override LogMessage InitialSequenceInvalid { get; } = new LogMessage("InitialSequence.Invalid");
        public override LogMessage FirstSequenceInvalid { get; } = new LogMessage("FirstSequence.Invalid");
        /// <summary>
        /// The key Href.Reused shares no part with the property name FilesReused, so this entry has
        /// to be found by its key.
        /// </summary>
        public override LogMessage FilesReused { get; } = new LogMessage("Href.Reused");
    }
}
