using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Describes an implicit version label.
    /// </summary>
	[DataContract]
    public class ImplicitLabel : Label
    {
    }
}
