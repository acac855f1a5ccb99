/*
 * Lists categories of bookmark and hyperlink findings, such as non-relative, external, broken or
 * inactive targets and unknown actions.
 */
namespace VELTATIA.TRS.eCTD.Core.Interface.Enums
{
    public enum StatisticOptions
    {
        NonRelativeBookmarks,
        WebEmailDestinationBookmarks,
        ExternalDestinationBookmarks,
        UnknownActionBookmarks,
        InActiveBookmarks,
        BrokenBookmarks,
        NonRelativeHyperlinks,
        WebEmailDestinationHyperlinks,
        ExternalDestinationHyperlinks,
        UnknownActionHyperlinks,
        InActiveHyperlinks,
        BrokenHyperlinks,
        /// <summary>
        /// None of these members has an explicit value, so each takes the next integer in
        /// declaration order; inserting a member shifts every later value.
        /// </summary>
        BmkUnknownAction,
        LnkUnknownAction,
        BmkDestNotAvailable,
        LnkDestNotAvailable,
        BmkAbsPath,
        LnkAbsPath,
        BmkExtDestination,
        LnkExtDestination
    }
}
