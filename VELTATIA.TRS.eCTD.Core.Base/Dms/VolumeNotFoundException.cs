using System;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    /// <summary>
    /// The driver has no volume of the given name (or object id).
    /// </summary>
    public class VolumeNotFoundException : Exception
    {
        public VolumeNotFoundException(IDriver driver, string name) :
            base(string.Format("Volume '{0}' not found on driver '{1}'", name, driver?.Name))
        {
        }
    }
}
