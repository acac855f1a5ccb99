using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>The regional part of an eCTD4 sequence: region and DTD version read from its submission unit.</summary>
    [DataContract]
    public class Ectd4Region : GeneralRegion
    {
    }
}
