/*
 * Gives the Thailand region its short code "th" on top of the core server region logic, and
 * changes nothing else.
 */
using System.Xml.Serialization;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Core.Logic.Static;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// The class is abstract, so only a derived class can be created from it.
    /// </summary>
    public abstract class ServerRegion : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ServerRegion
	{
        /// <summary>
        /// Short region code used by the base region logic.
        /// </summary>
        public override string Name
        {
            // ServerRegionDtd.Name returns the same "th", so a change here should be made there as
            // well.
            get { return "th"; }
        }
    }
}
