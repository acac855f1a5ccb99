using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Base logic for regional creation, usually called by CreationManager
    /// </summary>
    public abstract class Creation : ICreation
    {
    }
}
