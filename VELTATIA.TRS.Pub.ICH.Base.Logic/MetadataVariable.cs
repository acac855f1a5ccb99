using VELTATIA.TRS.Pub.ICH.Base.Interface;

namespace VELTATIA.TRS.Pub.ICH.Base.Logic
{
    /// <summary>
    /// The ICH metadata names, as the publisher reads them.
    /// </summary>
    public class MetadataVariable : VELTATIA.TRS.Common.ICH.Base.Logic.MetadataVariable, IMetadataVariable
    {
    }
}
