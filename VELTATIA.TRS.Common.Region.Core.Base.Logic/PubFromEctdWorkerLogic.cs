/*
 * Makes the common PubFromEctdWorkerLogic available in this namespace, adding nothing but a
 * parameterless constructor.
 */
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    using Common.Core.Interface;
    using Common.Core.Logic;
    using Interface;
    using DB.Interface.Tables;
    using Data.Interface;
    
    using WCF.DB.Interface;

    public class PubFromEctdWorkerLogic : Common.Core.Logic.PubFromEctdWorkerLogic
    {
        public PubFromEctdWorkerLogic()
        {
        }
    }
}
