/*
 * Defines this region's metadata field names and the fixed sort order of the single fields. It
 * also lists the fields stored as repeated nodes and the fields that carry a separate version
 * value. Import reads these names to find fields, GetMetadataSortOrder to order them, and
 * VersionMetadataMappings to decide where a version is saved.
 */
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class MetadataVariable : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.MetadataVariable
    {
        /// <summary>
        /// To get the sortOrder of  metadata
        /// </summary>
        /// <param name="metadataKey"></param>
        /// <returns></returns>
        public override long GetMetadataSortOrder(string metadataKey)
        {
            int sortOrder = 0;
            // The table is rebuilt on every call. Unknown keys return 0. For example, "Licensee"
            // returns 5 and "Sequence Number" returns 7. If two names ever had the same text, the
            // initializer would throw an ArgumentException for the duplicate key.
            Dictionary<string, int> MetadataSortOrder = new Dictionary<string, int>() {
                { eSubmissionIdentifier,1 },
                { SequenceType,2 },
                { RegulatoryActivityLead,3 },
                { ProductName,4},
                { Licensee,5 },
                { INNGenericName,6},
                { SequenceNumber,7},
                { RelatedSequence,8},
                { SequenceDescription,9},
             };
            if (MetadataSortOrder.ContainsKey(metadataKey))
            {
                sortOrder = MetadataSortOrder[metadataKey];
            }
            return sortOrder;
        }

        #region Multiple Metadata
        /// <summary>
        /// Names the fields that Import saves as one child node per value rather than as a single
        /// value.
        /// </summary>
        public virtual IList<string> MultipleFieldsMetadata => new List<string> { INNGenericName, ProductName };
        #endregion

        #region Version Metadata
        /// <summary>
        /// Maps each version field to the field it versions. Import searches by value, so "Sequence
        /// Type" leads to "Sequence Type Version". A new dictionary is built on each read.
        /// </summary>
        public virtual Dictionary<string, string> VersionMetadataMappings
           => new Dictionary<string, string>
           {
                {SequenceTypeVersion, SequenceType},
                {RegulatoryActivityLeadVersion, RegulatoryActivityLead},
           };
        #endregion
        public override string ProductName { get ; } = "Product Name";
        #region Original eCTD Model
        public override string SequenceNumber { get ; } = "Sequence Number";
        public override string RelatedSequence { get ; } = "Related Sequence Number";
        /// <summary>
        /// SubmissionType and SequenceType hold the same text, so both match the same metadata key
        /// and both sort as 2.
        /// </summary>
        public override string SubmissionType { get; }  = "Sequence Type";
        #endregion
        public virtual string SequenceDescription { get ; } = "Sequence Description";
        public virtual string Licensee { get;  } = "Licensee";
        public virtual string INNGenericName { get;  } = "INN";
        public virtual string eSubmissionIdentifier { get ; } = "eSubmission Identifier";
        public virtual string SequenceType { get; } = "Sequence Type";
        public virtual string SequenceTypeVersion { get; }  = "Sequence Type Version";
        public virtual string RegulatoryActivityLead { get; } = "Regulatory Activity Lead";
        public virtual string RegulatoryActivityLeadVersion { get; } = "Regulatory Activity Lead Version";
        public virtual string MetadataRegion { get; } = "";
        public virtual string MetadataVersion { get; } = "";
    }
}
