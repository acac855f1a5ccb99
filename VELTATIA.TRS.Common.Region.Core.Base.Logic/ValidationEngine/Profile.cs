/*
 * Validation profile that extends the core profile with a protected ClientRegion property for
 * subclasses.
 */
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic.ValidationEngine
{
    public class Profile : Common.Core.Logic.ValidationEngine.Profile 
    {
        protected IClientRegion ClientRegion { get; set; }
    }
}
