/*
 * Region clone of an application that hands everything to ApplicationBase.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Clones
{
    public class Application : ApplicationBase
    {
        /// <summary>
        /// The explicit cast throws InvalidCastException if the settings object does not also
        /// implement eCTD.Core.Interface.IConfigurationSettings.
        /// </summary>
        public Application(IEctdApplication ectdApplication, string applicationName, IConfigurationSettings configurationSettings) : base(ectdApplication, applicationName, (eCTD.Core.Interface.IConfigurationSettings)configurationSettings)
        {
        }
    }
}
