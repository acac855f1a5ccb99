/*
 * Supplies a subclass of the shared log-message catalogue in which each property returns a
 * LogMessage built from one fixed key string, so code holding a base-class reference gets these
 * keys when handed an instance of this class. Each property is a get-only auto-property with an
 * initializer, so its LogMessage is created once per instance of this class and every later read
 * returns that same object. The class holds no other state and needs no call order.
 */
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.Validations
{
    /// <summary>
    /// Overrides the shared log-message catalogue so study-tagging-file checks resolve to the
    /// Elneren-specific message keys below.
    /// </summary>
    public class LogMessages : Common.Logging.LogEntry.LogMessages
    {
        /// <summary>
        /// Every key here is a verbatim literal with no escape characters or quotes, so the @
        /// prefix changes nothing, and the key is the only argument given to LogMessage.
        /// </summary>
        public override LogMessage ElnerenReferencedMultiple { get; } = new LogMessage
        (@"Elneren.ReferencedMultiple");

        public override LogMessage ELNERENTitleNotMatch { get; } = new LogMessage
        (@"Elneren.Title.NotMatch");

        /// <summary>
        /// Unlike most keys in this class, this one has no dotted Elneren prefix and is the bare
        /// string InvalidElnerenFileName.
        /// </summary>
        public override LogMessage InvalidElnerenFileName { get; } = new LogMessage
        (@"InvalidElnerenFileName");

        public override LogMessage ELNERENCumulative { get; } = new LogMessage
        (@"Elneren.Cumulative");

        public override LogMessage ELNERENStudyIdNotMatch { get; } = new LogMessage
        (@"Elneren.StudyId.NotMatch");

        public override LogMessage ELNERENStudyIdEmpty { get; } = new LogMessage
        (@"Elneren.StudyId.Empty");

        public override LogMessage ELNERENTitleEmpty { get; } = new LogMessage
        (@"Elneren.Title.Empty");

        /// <summary>
        /// The key passed is Elneren.LeafId.NotExist; the key string, not the property name, is
        /// what reaches LogMessage.
        /// </summary>
        public override LogMessage ElnerenReferencedLeafExist { get; } = new LogMessage
        (@"Elneren.LeafId.NotExist");

        public override LogMessage ElnerenNotHasReferencedLeaf { get; } = new LogMessage
        (@"Elneren.NotHasReferencedLeaf");

        public override LogMessage ELNERENNotExist { get; } = new LogMessage
        (@"Elneren.NotExist");

        public override LogMessage NotReferencedInELNEREN { get; } = new LogMessage
        (@"Elneren.NotReferencedInELNEREN");

        public override LogMessage ELNERENFailed { get; } = new LogMessage
        (@"Elneren.Failed");

        public override LogMessage ElnerenReferencedElneren { get; } = new LogMessage
        (@"Elneren.ReferenceElneren");

        /// <summary>
        /// The key has no dot and writes Href with a lower-case r, so it does not match the
        /// property name letter for letter; this exact spelling is what is passed.
        /// </summary>
        public override LogMessage ElnerenHRefHasBackslashes { get; } = new LogMessage
        (@"ElnerenHrefHasBackslashes");

        public override LogMessage ElnerenDocContentTitleNotMatch { get; } = new LogMessage
        (@"Elneren.DocContent.Title.NotMatch");

        public override LogMessage ELNERENContentBlockNotAccepted { get; } = new LogMessage
        (@"Elneren.ContentBlock.NotAccepted");

        public override LogMessage E3Reference { get; } = new LogMessage
        (@"Elneren.E3Info");

        public override LogMessage InvalidLifeCycleElnerenAppend { get; } = new LogMessage
        (@"Elneren.AppendOperation");

        public override LogMessage ELNERENFileTagNotExist { get; } = new LogMessage
        (@"Elneren.FileTag.NotExist1");

        public override LogMessage ELNERENWrongSection { get; } = new LogMessage
        (@"Elneren.WrongSection");

        public override LogMessage ELNERENCategoriesEmpty { get; } = new LogMessage
         (@"Elneren.Categories.Empty");

        public override LogMessage ELNERENCategoryInvalid { get; } = new LogMessage
         (@"Elneren.Category.Invalid");

        /// <summary>
        /// ELNERENCategoryMissing and StCategoryInformationMissing use equal key strings but each
        /// builds its own LogMessage instance, so the two properties never return the same object.
        /// </summary>
        public override LogMessage ELNERENCategoryMissing { get; } = new LogMessage
         (@"Elneren.Category.Missing");

        /// <summary>
        /// ElnerenFileTagAndCategory near the end of the class builds a separate LogMessage from
        /// this same key string.
        /// </summary>
        public override LogMessage ELNERENCategoryNotSupported { get; } = new LogMessage
         (@"Elneren.Category.NotSupported");

        public override LogMessage ELNERENDtdVersionNotMatch { get; } = new LogMessage
         (@"Elneren.DtdVersionNotMatch");

        /// <summary>
        /// Uses the general "Xml.Dtd" key rather than an Elneren-prefixed one, so it shares wording
        /// with other XML DTD checks.
        /// </summary>
        public override LogMessage ELNERENXmlDtdDeclarationMissing { get; } = new LogMessage
         (@"Xml.Dtd");

        public override LogMessage ELNERENStyleSheetDeclarationMissing { get; } = new LogMessage
         (@"Elneren.StyleSheet");

        public override LogMessage ELNERENCategoryDuplicate { get; } = new LogMessage
         (@"Elneren.Category.Duplicate");

        public override LogMessage ELNERENFileTagNotSupported { get; } = new LogMessage
         (@"Elneren.FileTag.NotSupported");

        public override LogMessage ELNERENPropertyNotSupported { get; } = new LogMessage
         (@"Elneren.Property.NotSupported");

        public override LogMessage ELNERENSiteIdInvalid { get; } = new LogMessage
         (@"Elneren.SiteId.Invalid");

        /// <summary>
        /// Separate from ELNERENTitleEmpty: this uses the key Elneren.TitleNotProvided, while the
        /// empty-title check uses Elneren.Title.Empty.
        /// </summary>
        public override LogMessage TitleNotProvided { get; } = new LogMessage
         (@"Elneren.TitleNotProvided");

        /// <summary>
        /// The key is unprefixed, and ElectronicFormatM4 at the end of the class adds a different
        /// key with an M4 suffix rather than reusing this one.
        /// </summary>
        public override LogMessage ElectronicFormat { get; } = new LogMessage
         (@"ElectronicFormat");

        public override LogMessage ELNERENFileNameSpecific { get; } = new LogMessage
         (@"Elneren.FileName.Specific");

        public override LogMessage ELNERENXptFileTagInvalid { get; } = new LogMessage
         (@"Elneren.XptFileTag.Invalid");

        public override LogMessage ElnerenTrialSummaryPresent { get; } = new LogMessage
         (@"Elneren.TrialSummary.Present");

        /// <summary>
        /// Declared virtual rather than override, so this key is new here and not part of the base
        /// catalogue.
        /// </summary>
        public virtual LogMessage ElnerenMissingDtdAttribute { get; } = new LogMessage
         (@"Elneren.MissingDtdAttribute");

        /// <summary>
        /// Although it overrides a base entry like the others, its key starts with Attribute rather
        /// than Elneren.
        /// </summary>
        public override LogMessage AttributeInvalidInBackbone { get; } = new LogMessage
         (@"Attribute.Invalid.InBackbone");

        /// <summary>
        /// The key Elneren.PropertyBeforeFiletag is distinct from the property and file-tag keys
        /// above, such as Elneren.Property.NotSupported and Elneren.FileTag.NotSupported.
        /// </summary>
        public override LogMessage ElnerenPropertyBeforeFiletag { get; } = new LogMessage
         (@"Elneren.PropertyBeforeFiletag");

        /// <summary>
        /// Shares the key "Elneren.Category.Missing" with ELNERENCategoryMissing, so both log the same
        /// message text.
        /// </summary>
        public override LogMessage StCategoryInformationMissing { get; } = new LogMessage
         (@"Elneren.Category.Missing");

        /// <summary>
        /// The key Elneren.Append.ReferenceOtherElneren is distinct from Elneren.AppendOperation,
        /// which InvalidLifeCycleElnerenAppend uses, and from Elneren.ReferenceElneren, which
        /// ElnerenReferencedElneren uses.
        /// </summary>
        public override LogMessage ElnerenReference { get; } = new LogMessage
             (@"Elneren.Append.ReferenceOtherElneren");

         /// <summary>
         /// Shares the key "Elneren.Category.NotSupported" with ELNERENCategoryNotSupported; the two
         /// entries are indistinguishable by key.
         /// </summary>
         public override LogMessage ElnerenFileTagAndCategory { get; } = new LogMessage
             (@"Elneren.Category.NotSupported");

        /// <summary>
        /// Virtual and new in this class, like ElnerenMissingDtdAttribute; the only other entry that is
        /// not an override.
        /// </summary>
        public virtual LogMessage ElectronicFormatM4 { get; } = new LogMessage
				 (@"ElectronicFormatM4");

        }
    }
