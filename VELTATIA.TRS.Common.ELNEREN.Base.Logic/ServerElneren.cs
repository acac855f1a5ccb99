/*
 * Abstract base for server-side ELNEREN services. Unity fills its Open factory through property
 * injection.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using Unity;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public abstract class ServerElneren : IServerElneren
    {
        #region Variables

        /// <summary>
        /// With no initializer and no setter, this stays null unless a subclass overrides it.
        /// </summary>
        public virtual IMetadataVariable MetadataVariable { get; }

        #endregion Variables

        #region Properties

        [Dependency]
        public Func<IOpen> Open { get; set; }

        #endregion Properties

        #region Methods

        #endregion Methods
    }
}
