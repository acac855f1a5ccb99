/*
 * Thailand editing logic that supplies the metadata variable object used by the core Edit logic,
 * created lazily through a factory injected by Unity.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using Unity;
using System;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Provides function to handle different editing
    /// </summary>
    public class Edit : Core.Base.Logic.Edit, VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IEdit, VELTATIA.TRS.Common.Region.Core.Base.Interface.IEdit
    {
        #region Injector
        private IMetadataVariable _metadataVariable = null;

        [Dependency]
        public Func<IMetadataVariable> GetMetadataVariable { get; set; }

        /// <summary>
        /// Creates the variable object on first read and caches it; it stays null while no factory
        /// is injected, and a value set directly replaces the cached one.
        /// </summary>
        protected override IMetadataVariable metadataVariable
        {
            get
            {
                if (_metadataVariable == null && GetMetadataVariable != null)
                {
                    _metadataVariable = GetMetadataVariable();
                }
                return _metadataVariable;
            }
            set { _metadataVariable = value; }
        }
        #endregion

        public Edit() { }
    }
}
