using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a folder.
    /// </summary>
    [DataContract(IsReference = true)]
    public class DmsFolder : DmsFolderInfo
    {
    }
}
