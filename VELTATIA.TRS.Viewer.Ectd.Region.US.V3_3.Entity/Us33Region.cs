using System.Collections.Generic;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Ectd.Region.US.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.V3_3.Entity
{
    /// <summary>
    /// The US regional information of DTD 3.3: besides the primary application, every application
    /// the sequence's us-regional.xml lists (grouped submissions name several).
    /// </summary>
    [DataContract]
    public class Us33Region : UsRegion
    {
        [DataMember]
        public List<Us33Application> Applications { get; set; }

        public Us33Region() : base()
        {
            Applications = new List<Us33Application>();
        }
    }
}
