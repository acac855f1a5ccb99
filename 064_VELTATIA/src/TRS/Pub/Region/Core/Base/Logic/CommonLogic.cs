using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Add common logic here and add to ClientRegionalMetadata setup in service adapter    
    /// </summary>
    public class CommonLogic : CommonLogicBase
    {
    }
}
