/*
 * Supplies a region leaf whose InfoType is derived on each read from a FileTag built over the
 * leaf, its injected application and a configuration factory.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class LeafObject : Common.Core.Logic.LeafObject
    {
        /// <summary>
        /// Unity builds leaves through this parameterless constructor, not the LeafType one.
        /// </summary>
        [InjectionConstructor]
        public LeafObject()
            : base()
        {
        }
        public LeafObject(LeafType type)
            : base(type)
        {
        }

        /// <summary>
        /// Passed to FileTag still wrapped in Lazy, so the InfoType getter itself does not resolve
        /// the application.
        /// </summary>
        [Dependency]
        public Lazy<Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<Common.Configuration.Base.Configuration> GetConfiguration { get; set; }

        /// <summary>
        /// Computed fresh from a FileTag built over this leaf on every read, never cached.
        /// </summary>
        public override string InfoType
        {
            get
            {
                var fileTag = new FileTag(this, TrsApplication, GetConfiguration);
                return fileTag.InfoType;
            }
        }

    }    
}
