/*
 * Contract that gives template node ids as named string properties. Most names follow numbered
 * sections, for example IchM23S or IchM5351. The rest cover administrative, applicant and contact
 * fields and NodeExtension. Code holding this interface reads each id from the implementation, so
 * the string values are set there and not spread across callers. Each property is read-only.
 */
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ITemplateNodeId
    {
        string NodeExtension { get; }
        string IchM23S { get; }
        string IchM23P { get; }
        string IchM273 { get; }
        string IchM32S { get; }
        string IchM32P { get; }
        string IchM32P4 { get; }
        string IchM32R { get; }
        string IchM32A1 { get; }
        string IchM32A2 { get; }
        string IchM32A3 { get; }
        string IchM535 { get; }
        string IchM537 { get; }
        string IchM4232 { get; }
        string IchM4231 { get; }
        string IchM42341 { get; }
        string IchM5351 { get; }
        string IchM4227 { get; }
        string IchM4237 { get; }
        string IchM5314 { get; }
        string IchM5353 { get; }
        string IchM5354 { get; }
        string IchM536 { get; }
        string Admin { get; }
        string M11 { get; }
        string ApplicantInfo { get; }
        string ApplicantContact { get; }
        string Telephone { get; }
        string Email { get; }
        string ApplicationSet { get; }
        string Form { get; }
        string AdminApplication { get; }
        string AdminSubmission { get; }
        string AdminApplicationAi { get; }
        string M11521Material { get; }
        string AdminCrossReferenceApplicationNumber { get; }
        string AdminApplicationSi { get; }
        string M1Admin { get; }
        string AdminForm { get; }
        string AdminPrimary { get; }
        string RelatedSequenceNumber { get; }
        string ProdName { get; }
    }
}
