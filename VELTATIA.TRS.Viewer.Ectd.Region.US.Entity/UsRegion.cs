/*
 * Adds US application fields (type, company, application number, sequence number) to the general
 * region data and gives its region name as "US".
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.Entity
{
    [DataContract]
    public class UsRegion : GeneralRegion
    {
      public override string RegionName => "US";
      [DataMember]
      public string ApplicationType { get; set; }
      [DataMember]
      public string CompanyName { get; set; }
      [DataMember]
      public string ApplicationNumber { get; set; }
      [DataMember]
      public int SequenceNumber { get; set; }

      public UsRegion() : base()
      {
            // Sets the inherited related-sequence list to an empty list, so it is not null after
            // construction.
            RelatedSequence = new List<string>();
      }
    }
}
