using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Describes a symbolic version label.
    /// </summary>
    [DataContract]
    public class SymbolicLabel : Label
    {
    }
}
