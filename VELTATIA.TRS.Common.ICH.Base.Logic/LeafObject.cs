using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// A leaf of an ICH submission. A leaf of another application is referenced by a path that
    /// climbs out of this submission into that application's submission index.
    /// </summary>
    public class LeafObject : Common.Core.Logic.LeafObject
    {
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
        /// The application number is kept as given, e.g. "ABC123", "0001" and leaf "x1" give
        /// "../../ABC123/0001/index.xml#x1"; regions may shape it for their module.
        /// </summary>
        protected virtual string GetLeafPathForNonPrimaryApplication(Modules module, string applicationNumber, string subName, string leafId)
        {
            return string.Format("../../{0}/{1}/index.xml#{2}", applicationNumber, subName, leafId);
        }
    }
}
