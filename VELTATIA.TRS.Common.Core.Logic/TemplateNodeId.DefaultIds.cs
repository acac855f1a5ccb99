/*
 * Each member is a virtual read-only string property whose body here returns string.Empty, so an
 * instance whose class does not override one yields an empty string for it, never null. None of
 * them reads or stores state. A subclass supplies a value by overriding just the property it needs
 * and leaves the rest empty. The members fall into two groups of the same shape, and both behave
 * the same way.
 */
namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The ids the core knows nothing of: every one is empty here and given by the ICH, region and
    /// regional template node id classes that override it.
    /// </summary>
    public partial class TemplateNodeId
    {
        /// <summary>
        /// An id that is not overridden cannot be told apart from one overridden to return an empty
        /// string, because both read as string.Empty.
        /// </summary>
        public virtual string NodeExtension => string.Empty;
        public virtual string IchM23S => string.Empty;
        public virtual string IchM23P => string.Empty;
        public virtual string IchM273 => string.Empty;
        public virtual string IchM32S => string.Empty;
        public virtual string IchM32P => string.Empty;
        public virtual string IchM32P4 => string.Empty;
        public virtual string IchM32R => string.Empty;
        public virtual string IchM32A1 => string.Empty;
        public virtual string IchM32A2 => string.Empty;
        public virtual string IchM32A3 => string.Empty;
        public virtual string IchM535 => string.Empty;
        public virtual string IchM537 => string.Empty;
        public virtual string IchM4232 => string.Empty;
        public virtual string IchM4231 => string.Empty;
        public virtual string IchM42341 => string.Empty;
        public virtual string IchM5351 => string.Empty;
        public virtual string IchM4227 => string.Empty;
        public virtual string IchM4237 => string.Empty;
        public virtual string IchM5314 => string.Empty;
        public virtual string IchM5353 => string.Empty;
        public virtual string IchM5354 => string.Empty;
        public virtual string IchM536 => string.Empty;
        public virtual string IchM43 => string.Empty;
        public virtual string IchM52 => string.Empty;
        public virtual string IchM54 => string.Empty;

        /// <summary>
        /// The members of this group return string.Empty too, so on an instance that does not
        /// override them, string.IsNullOrEmpty is true for each.
        /// </summary>
        public virtual string Admin => string.Empty;
        public virtual string M11 => string.Empty;
        public virtual string ApplicantInfo => string.Empty;
        public virtual string ApplicantContact => string.Empty;
        public virtual string Telephone => string.Empty;
        public virtual string Email => string.Empty;
        public virtual string ApplicationSet => string.Empty;
        public virtual string Form => string.Empty;
        public virtual string AdminApplication => string.Empty;
        public virtual string AdminSubmission => string.Empty;
        public virtual string AdminApplicationAi => string.Empty;
        public virtual string M11521Material => string.Empty;
        public virtual string AdminCrossReferenceApplicationNumber => string.Empty;
        public virtual string AdminApplicationSi => string.Empty;
        public virtual string M1Admin => string.Empty;
        public virtual string AdminForm => string.Empty;
        public virtual string AdminPrimary => string.Empty;
        public virtual string RelatedSequenceNumber => string.Empty;
        public virtual string ProdName => string.Empty;
    }
}
