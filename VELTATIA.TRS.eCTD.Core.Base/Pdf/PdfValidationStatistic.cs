/*
 * Tallies bookmark and hyperlink findings from PDF validation in twelve counters, six for
 * bookmarks and six for hyperlinks, and sums each group on demand. Callers pass a StatisticOptions
 * value to IncreaseStatisticNumberByOption, which bumps the matching counter; the counters also
 * have public setters, so they can be assigned directly. Alongside them sit eighteen boolean flags
 * whose setters are private and which the constructor sets to false. The totals are computed on
 * each read and never stored, so they always reflect the current counters.
 */
using VELTATIA.TRS.eCTD.Core.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public class PdfValidationStatistic
    {
        #region Properties

        /// <summary>
        /// Nothing in this class sets any of these flags to true, and the private setters mean only
        /// this class can change them.
        /// </summary>
        public bool StatisticForNonRelativeBookmarks { get; private set; }

        public bool StatisticForWebEmailDestinationBookmarks { get; private set; }

        public bool StatisticForExternalDestinationBookmarks { get; private set; }

        public bool StatisticForUnknownActionBookmarks { get; private set; }

        public bool StatisticForInActiveBookmarks { get; private set; }

        public bool StatisticForBrokenBookmarks { get; private set; }

        public bool StatisticForNonRelativeHyperlinks { get; private set; }

        public bool StatisticForWebEmailDestinationHyperlinks { get; private set; }

        public bool StatisticForExternalDestinationHyperlinks { get; private set; }

        public bool StatisticForUnknownActionHyperlinks { get; private set; }

        public bool StatisticForInActiveHyperlinks { get; private set; }

        public bool StatisticForBrokenHyperlinks { get; private set; }

        public bool StatisticForBookmarksPerDocument { get; private set; }

        public bool StatisticTotalBookmarksInSubmission { get; private set; }

        public bool StatisticTotalHyperlinksPerDocument { get; private set; }

        public bool StatisticTotalHyperlinksInSubmission { get; private set; }

        public bool StatisticForBookmarks { get; private set; }

        public bool StatisticForHyperlinks { get; private set; }

        /// <summary>
        /// Counters for bookmark findings; each starts at 0 and grows by one through
        /// IncreaseStatisticNumberByOption for each reported finding of its kind.
        /// </summary>
        public int CountOfNonRelativeBookmarks { get; set; }

        public int CountOfWebEmailDestinationBookmarks { get; set; }

        public int CountOfExternalDestinationBookmarks { get; set; }

        public int CountOfUnknownActionBookmarks { get; set; }

        public int CountOfInActiveBookmarks { get; set; }

        public int CountOfBrokenBookmarks { get; set; }

        /// <summary>
        /// Hyperlink counters mirror the bookmark ones, one per finding kind; note the capital L in
        /// HyperLinks, unlike the matching StatisticFor flags.
        /// </summary>
        public int CountOfNonRelativeHyperLinks { get; set; }

        public int CountOfWebEmailDestinationHyperLinks { get; set; }

        public int CountOfExternalDestinationHyperLinks { get; set; }

        public int CountOfUnknownActionHyperLinks { get; set; }

        public int CountOfInActiveHyperLinks { get; set; }

        public int CountOfBrokenHyperLinks { get; set; }

        /// <summary>
        /// Sum of the six bookmark counters: for example, 2 broken plus 3 inactive plus 1 external
        /// gives 6. Hyperlink counters are not included.
        /// </summary>
        public int TotalBookmarks
        {
            get
            {   
                return  CountOfNonRelativeBookmarks +
                        CountOfWebEmailDestinationBookmarks +
                        CountOfExternalDestinationBookmarks +
                        CountOfUnknownActionBookmarks +
                        CountOfInActiveBookmarks +
                        CountOfBrokenBookmarks;
            }
        }

        /// <summary>
        /// Sum of the six hyperlink counters, added in a different order than the bookmark total,
        /// which does not change the result: for example, 4 broken and 1 unknown-action give 5.
        /// </summary>
        public int TotalHyperLinks
        {
            get
            {   
                return  CountOfBrokenHyperLinks +
                        CountOfExternalDestinationHyperLinks +
                        CountOfInActiveHyperLinks +
                        CountOfNonRelativeHyperLinks +
                        CountOfUnknownActionHyperLinks +
                        CountOfWebEmailDestinationHyperLinks;
            }
        }

        #endregion Properties

        /// <summary>
        /// Puts every flag at false and every counter at 0, giving a fresh, empty statistic.
        /// </summary>
        public PdfValidationStatistic(string schemaVersion)
        {
            StatisticForNonRelativeBookmarks = false;
            StatisticForWebEmailDestinationBookmarks = false;
            StatisticForExternalDestinationBookmarks = false;
            StatisticForUnknownActionBookmarks = false;
            StatisticForInActiveBookmarks = false;
            StatisticForBrokenBookmarks = false;

            StatisticForNonRelativeHyperlinks = false;
            StatisticForWebEmailDestinationHyperlinks = false;
            StatisticForExternalDestinationHyperlinks = false;
            StatisticForUnknownActionHyperlinks = false;
            StatisticForInActiveHyperlinks = false;
            StatisticForBrokenHyperlinks = false;

            // The per-document and per-submission flags have no matching counters in this class;
            // the sums come from TotalBookmarks and TotalHyperLinks.
            StatisticTotalHyperlinksPerDocument = false;
            StatisticForBookmarksPerDocument = false;
            StatisticTotalHyperlinksInSubmission = false;
            StatisticTotalBookmarksInSubmission= false;

            StatisticForBookmarks = false;
            StatisticForHyperlinks = false;

            // Counters are reset here too, so TotalBookmarks and TotalHyperLinks both read 0 on a
            // new instance.
            CountOfNonRelativeBookmarks = 0;
            CountOfWebEmailDestinationBookmarks = 0;
            CountOfExternalDestinationBookmarks = 0;
            CountOfUnknownActionBookmarks = 0;
            CountOfInActiveBookmarks = 0;
            CountOfBrokenBookmarks = 0;

            CountOfNonRelativeHyperLinks = 0;
            CountOfWebEmailDestinationHyperLinks = 0;
            CountOfExternalDestinationHyperLinks = 0;
            CountOfUnknownActionHyperLinks = 0;
            CountOfInActiveHyperLinks = 0;
            CountOfBrokenHyperLinks = 0;
        }

        /// <summary>
        /// Adds one to the counter that matches the option; an option without a case here leaves
        /// all counters unchanged and raises no error.
        /// </summary>
        public void IncreaseStatisticNumberByOption(StatisticOptions statisticOption)
        {
            switch (statisticOption)
            {
                case StatisticOptions.NonRelativeBookmarks:
                    this.CountOfNonRelativeBookmarks++;
                    break;

                case StatisticOptions.WebEmailDestinationBookmarks:
                    this.CountOfWebEmailDestinationBookmarks++;
                    break;

                case StatisticOptions.ExternalDestinationBookmarks:
                    this.CountOfExternalDestinationBookmarks++;
                    break;

                case StatisticOptions.UnknownActionBookmarks:
                    this.CountOfUnknownActionBookmarks++;
                    break;

                case StatisticOptions.InActiveBookmarks:
                    this.CountOfInActiveBookmarks++;
                    break;

                case StatisticOptions.BrokenBookmarks:
                    this.CountOfBrokenBookmarks++;
                    break;

                // From here on the cases update hyperlink counters, so a bookmark option can never
                // affect TotalHyperLinks.
                case StatisticOptions.NonRelativeHyperlinks:
                    this.CountOfNonRelativeHyperLinks++;
                    break;

                case StatisticOptions.WebEmailDestinationHyperlinks:
                    this.CountOfWebEmailDestinationHyperLinks++;
                    break;

                case StatisticOptions.ExternalDestinationHyperlinks:
                    this.CountOfExternalDestinationHyperLinks++;
                    break;

                case StatisticOptions.UnknownActionHyperlinks:
                    this.CountOfUnknownActionHyperLinks++;
                    break;

                case StatisticOptions.InActiveHyperlinks:
                    this.CountOfInActiveHyperLinks++;
                    break;

                // Calling this twice with BrokenHyperlinks moves CountOfBrokenHyperLinks from 0 to
                // 2 and raises TotalHyperLinks by the same amount.
                case StatisticOptions.BrokenHyperlinks:
                    this.CountOfBrokenHyperLinks++;
                    break;
            }
        }
    }
}
