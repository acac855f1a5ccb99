/*
 * A metadata group that checks its entries against lists of required and optional mapping names.
 * Validate copies the required list into a missing list. ValidateRequiredMetadata removes each
 * name whose entry holds a non-blank value, and ValidateOptionalMetadata flags blank optional
 * entries. Validate then sets the group's Status and Error from whatever is still missing.
 */
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    public class MetaDataGroupAckInfo
    {
        public string Element { get; set; }
        public bool Status { get; set; }

        public string Error { get; set; }

        public List<MetaDataAckInfo> MetaData { get; set; }

        public MetaDataGroupAckInfo()
        {
            MetaData = new List<MetaDataAckInfo>();
        }

        /// <summary>
        /// Example: with required [A, B] and entries A = "x" and B = " ", B is still missing, so
        /// B's entry is flagged, Status becomes false and Error reads "Missing metadata: [B]".
        /// Optional names never make the group invalid. A null or empty MetaData skips both checks,
        /// so every required name counts as missing.
        /// </summary>
        public bool Validate(List<string> requiredRules, List<string> optionalRules, string invalidMetaDataErrorMsg)
        {
            var missingMetadata = new List<string>(requiredRules);

            var isContainsRequiredMetaData = MetaData != null && MetaData.Count > 0;
            if (isContainsRequiredMetaData)
            {
                ValidateRequiredMetadata(requiredRules, missingMetadata, invalidMetaDataErrorMsg);
                ValidateOptionalMetadata(optionalRules, invalidMetaDataErrorMsg);
            }
            var isValid = missingMetadata.Count == 0;

            Status = isValid;
            Error = isValid ? string.Empty : $"Missing metadata: [{string.Join(", ", missingMetadata)}]";

            return isValid;
        }

        private void ValidateRequiredMetadata(List<string> requiredMetadataNames, List<string> missingMetadata, string invalidMetaDataErrorMessage)
        {
            foreach (var requiredName in requiredMetadataNames)
            {
                // Only the first entry with this MappingName is checked, and the match is
                // case-sensitive; a required name with no entry stays in the missing list.
                var metaData = MetaData.FirstOrDefault(md => md.MappingName == requiredName);
                if (metaData == null) continue;

                if (IsMetaDataValid(metaData.Value))
                {
                    missingMetadata.Remove(requiredName);
                }
                else
                {
                    // Validation only marks entries false; a valid entry keeps whatever Status it
                    // already had.
                    metaData.Status = false;
                    metaData.Error = invalidMetaDataErrorMessage;
                }
            }
        }

        private void ValidateOptionalMetadata(List<string> optionalMetadataNames, string invalidMetaDataErrorMessage)
        {
            foreach (var optionalName in optionalMetadataNames)
            {
                var metaData = MetaData.FirstOrDefault(md => md.MappingName == optionalName);
                if (metaData == null) continue;

                if (!IsMetaDataValid(metaData.Value))
                {
                    metaData.Status = false;
                    metaData.Error = invalidMetaDataErrorMessage;
                }
            }
        }

        private bool IsMetaDataValid(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
