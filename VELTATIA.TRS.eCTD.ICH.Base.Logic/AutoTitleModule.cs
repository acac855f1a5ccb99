/*
 * Exposes the framework auto-title module here with only an empty public constructor.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class AutoTitleModule : VELTATIA.TRS.eCTD.Framework.Logic.AutoTitleModule
    {
        public AutoTitleModule()
        {
        }
    }
}
