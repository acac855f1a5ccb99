using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    /// <summary>
    /// Base for client ELNEREN definitions; subclasses supply version and function definition,
    /// MetadataVariable defaults to null.
    /// </summary>
    public abstract class ClientElnerenDtd : IClientElnerenDtd
    {
        public abstract string ElnerenDtdVersion { get; }
        public abstract IElnerenFuncDtd ElnerenFuncDtd { get; }
        public virtual IMetadataVariable MetadataVariable { get { return null; } }
        /// <summary>
        /// Open is injected by Unity as a factory, so each call can yield a fresh IOpen.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IOpen> Open { get; set; }
    }
}
