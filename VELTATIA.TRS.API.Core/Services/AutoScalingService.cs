#nullable disable
using System.Reflection;
using log4net;

namespace VELTATIA.TRS.API.Core.Services
{
    /// <summary>
    /// Holds only a class logger; it has no members.
    /// </summary>
    public class AutoScalingService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public AutoScalingService()
        {
        }       
    }
}
