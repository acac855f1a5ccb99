using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using System;
using Unity;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    /// <summary>
    /// Extends the common ELNEREN DTD logic with eCTD dependencies injected by Unity. Func properties
    /// defer resolution until the value is needed.
    /// </summary>
    public abstract class ClientElnerenDtd : Common.ELNEREN.Base.Logic.ClientElnerenDtd, Interface.IClientElnerenDtd
    {
        [Dependency]
        public Func<IElneren> ElnerenLogic { get; set; }

        [Dependency]
        public Func<ApplicationExplorerLogic> ELNERENApplicationExplorerLogic { get; set; }

        /// <summary>
        /// Injected as an instance rather than a factory, so it is resolved when the object is
        /// built up.
        /// </summary>
        [Dependency]
        public FrameworkCommon ElnerenFrameworkCommonLogic { get; set; }

        [Dependency]
        public Func<LeafType,ILeafObject> CreateLeafObjectWithParam { get; set; }
    }
}
