/*
 * Holds a product's name and type as serializable strings for US region data.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Region.US.Entity
{
    [DataContract]
    public class UsProduct
    {
      [DataMember]
      public string ProductName { get; set; }
      [DataMember]
      public string ProductType { get; set; }
    }
}
