/*
 * Abstract ICH client that extends the common ICH client and exposes eCTD services, most of them
 * as factory delegates that Unity fills through [Dependency] properties. Compile calls the
 * injected GetCompiler factory on every read, so each access returns whatever that factory yields.
 */
using System;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using Unity;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Dms;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public abstract class ClientIch : VELTATIA.TRS.Common.ICH.Base.Logic.ClientIch, IClientIch
    {
        public virtual IClone Clone { get; }

        [Dependency]
        public Func<ICompiler> GetCompiler { get; set; }
        /// <summary>
        /// entry point for compile processes
        /// </summary>
        public virtual ICompiler Compile => GetCompiler();
        public virtual IImport Import { get; }

        [Dependency]
        public Func<ApplicationExplorerLogic> ICHApplicationExplorerLogic { get; set; }

        [Dependency]
        public Func<ICreation> Creation { get; set; }

        [Dependency]
        public Func<IAutoRenameModule> AutoRenameLogic { get; set; }

        [Dependency]
        public Func<IAutoTitleModule> AutoTitleLogic { get; set; }

        /// <summary>
        /// This factory and the next two carry no [Dependency] attribute, so they are not marked
        /// for injection and stay null unless something assigns them.
        /// </summary>
        public Func<ICHIndicationLogic> ICHIndicationLogic { get; set; }

        public Func<ICHP32AProductMetadataLogic> ICHProduct32Logic { get; set; }

        public Func<ICHSubstanceLogic> ICHSubstanceLogic { get; set; }
    }
}
