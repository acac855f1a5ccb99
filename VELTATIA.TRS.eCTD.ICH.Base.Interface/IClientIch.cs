/*
 * ICH client contract. Clone, Compile and Import are exposed as service objects. Creation is a
 * read-only factory, while the auto-rename and auto-title factories can be replaced.
 */
using System;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface IClientIch : VELTATIA.TRS.Common.ICH.Base.Interface.IClientIch
    {
        IClone Clone { get; }
        ICompiler Compile { get; }
        IImport Import { get; }
        /// <summary>
        /// Returns a new ICreation on each call of the delegate rather than one held instance.
        /// </summary>
        System.Func<ICreation> Creation { get; }
        System.Func<IAutoRenameModule> AutoRenameLogic { get; set; }
        System.Func<IAutoTitleModule> AutoTitleLogic { get; set; }
    }
}
