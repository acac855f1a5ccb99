/*
 * Exposes the framework auto-rename module under this namespace, adding only an empty public
 * constructor.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Framework.Logic;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class AutoRenameModule: VELTATIA.TRS.eCTD.Framework.Logic.AutoRenameModule
    {
        public AutoRenameModule()
        {
        }
    }
}
