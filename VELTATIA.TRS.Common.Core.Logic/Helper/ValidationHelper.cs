/*
 * Checks a string against a regular expression chosen by ruleset name, read from appSettings under
 * "ruleset:<name>" with a built-in fallback for three names.
 */
using System.Configuration;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic.Helper
{
    public class ValidationHelper
    {
        public ValidationHelper() {}

        public ValidationResults Validate(string target, params string[] rulesets)
        {
            // Only the first ruleset is used; calling with none throws IndexOutOfRangeException.
            var ruleset = rulesets[0];
            var regex = ConfigurationManager.AppSettings[string.Format("ruleset:{0}", ruleset)];

            if (StringHelper.IsNullOrEmpty(regex, true))
            {
                switch (ruleset)
                {
                    case "Formatted Attribute Name":
                    case "Cluster Name":
                    case "Machine Name":
                        // Requires at least two characters, with first and last not whitespace,
                        // "/" or "\", and no slash of either kind anywhere: "ab" passes, "a"
                        // fails.
                        regex = @"^[^\s\\//]{1}([^\\//]*[^\s\\//]{1})$";
                        break;
                    default:
                        break;
                }
            }

            // Having no pattern at all counts as valid.
            var result = StringHelper.IsNullOrEmpty(regex, true) || Regex.IsMatch(target, regex);
            return new ValidationResults(result);
        }
    }
}
