/*
 * Implements IMetadataEntryVariable with every property returning null and holding no state. Each
 * property is virtual, so a derived class overrides only the values it can supply and the rest
 * stay null. Callers must therefore treat null as a valid result for any of these members.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetadataEntryVariable : IMetadataEntryVariable
    {
        public virtual string Product => null;

        public virtual string Substance => null;

        public virtual string Indication => null;

        public virtual string NovelExcipient => null;

        public virtual string Excipient => null;

        public virtual string USAdmin => null;

        public virtual string USAdminProduct => null;

        public virtual string ApplicantInformation => null;

        /// <summary>
        /// This ID is a string and is unrelated to MetaDataEntry.ID, which is a long database key.
        /// </summary>
        public virtual string ID => null;

        public virtual string CompanyName => null;

        public virtual string SubmissionDescription => null;

        public virtual string ApplicantContacts => null;

        public virtual string ApplicantContact => null;

        public virtual string ApplicantContactName => null;

        public virtual string ApplicantContactType => null;

        public virtual string Telephones => null;

        public virtual string Telephone => null;

        public virtual string Emails => null;

        public virtual string Email => null;

        public virtual string ApplicationSet => null;

        public virtual string Application => null;

        public virtual string ApplicationInformation => null;

        public virtual string ApplicationNumber => null;

        public virtual string CrossReferenceApplicationNumber => null;

        public virtual string SubmissionInformation => null;

        public virtual string SubmissionID => null;

        public virtual string SequenceNumber => null;
        /// <summary>
        /// These trailing members follow the same pattern, returning null unless a subclass
        /// overrides them.
        /// </summary>
        public virtual string Form => null;
        public virtual string M11Forms => null;
        public virtual string Additional => null;
        public virtual string Material => null;
    }
}
