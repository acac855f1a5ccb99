/*
 * Adds a submission date and a product list to the US region data, both serialized through data
 * contract attributes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.Entity
{
    [DataContract]
    public class Us201Region : UsRegion
    {
        [DataMember]
        public string SubmissionDate { get; set; }
        [DataMember]
        public List<UsProduct> Products { get; set; }
        public Us201Region() : base()
        {
            // Starts the product list empty, not null.
            Products = new List<UsProduct>();
        }
    }
}
