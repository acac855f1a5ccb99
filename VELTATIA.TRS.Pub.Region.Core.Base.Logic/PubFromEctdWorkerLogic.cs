/*
 * Exposes the common worker logic under this namespace without adding or changing any behaviour.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    public class PubFromEctdWorkerLogic : VELTATIA.TRS.Common.Region.Core.Base.Logic.PubFromEctdWorkerLogic
    {
    }
}
