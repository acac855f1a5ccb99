using VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Agents;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.ValidationEngine
{
    /// <summary>
    /// Country-specific base for validation profiles; it adds only a logger over the core profile,
    /// so rule sets for this region derive from it.
    /// </summary>
    public abstract class Profile : Core.Base.Logic.ValidationEngine.Profile
    {
        #region LOG
        /// <summary>Validations log.</summary>
        private static readonly ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Profile"/> class.
        /// </summary>
        public Profile()
        {
        }
        #endregion
    }
}
