using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a compound document.
    /// </summary>
    [DataContract]
    public class DmsCompound : DmsFile
    {
    }
}
