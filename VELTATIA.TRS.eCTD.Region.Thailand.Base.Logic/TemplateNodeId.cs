namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class TemplateNodeId : Region.Core.Base.Logic.TemplateNodeId
    {
        /// <summary>
        /// Template node identifiers for the Thai envelope; overridden members replace the base
        /// region's identifiers for product name and related sequence.
        /// </summary>
        public virtual string Envelope => "th-thenv";
        public virtual string Inn => "th-thenv-inn";
        public virtual string ESubmissionId => "th-thenv-esub-id";
        public virtual string RegActivityLead => "th-thenv-reg-activity-lead";
        public override string ProdName => "th-thenv-product-name";
        public virtual string Licensee => "th-thenv-licensee";
        public virtual string SequenceNumber => "th-thenv-sequence-number";
        public override string RelatedSequenceNumber => "th-thenv-related-sequence-number";
        public virtual string SequenceDescription => "th-thenv-seq-description";
        public virtual string SequenceType => "th-thenv-sequence-type";
    }
}
