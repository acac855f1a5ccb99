/*
 * Extends the core schema with values read lazily from the region's server package configuration
 * and then cached. GetServerMEFPackage asks the injected agent application for the package that
 * matches this schema's Name and Version, and keeps it once the result is non-null. SystemId and
 * StyleSheet each read one app setting from that package's configuration, and keep the value once
 * it is non-empty. EnvironRiskSection is available only when Configuration is the region's
 * Configuration.Schema type; otherwise it is null.
 */
using System;
using System.Configuration;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Static;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using IServerMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class Schema : VELTATIA.TRS.eCTD.Core.Base.Schema
    {
        [Dependency]
        public Func<IAgentApplication> AgentApplication { get; set; }

        /// <summary>
        /// Both caches start empty. Because the getters test IsNullOrEmpty, a null or empty result
        /// is looked up again on the next read rather than cached.
        /// </summary>
        string _systemId = string.Empty;
        string _styleSheet = string.Empty;
        IServerMefPackage _serverMEFPackage;

        public IEnvironRiskSection EnvironRiskSection
        {
            get
            {
                return (this.Configuration as Configuration.Schema)?.EnvironRiskSection;
            }
        }

        public IServerMefPackage GetServerMEFPackage()
        {
            if (_serverMEFPackage == null)
            {
                // Runs only while nothing is cached. If the found package is not an
                // IServerMefPackage, the cast yields null, so the lookup repeats on the next call.
                _serverMEFPackage = AgentApplication().FindRegionMefPackage(this.Name, this.Version) as IServerMefPackage;
            }

            return _serverMEFPackage;
        }


        public override string SystemId
        {
            get
            {
                if (string.IsNullOrEmpty(_systemId))
                {
                    // Any missing link in the chain yields null. That covers the package, its
                    // configuration, its appSettings section, or the key itself.
                    _systemId = GetServerMEFPackage()?.Configuration?.AppSettings?.Settings["SystemId"]?.Value;
                }
                return _systemId;
            }
        }

        public override string StyleSheet
        {
            get
            {
                if (string.IsNullOrEmpty(_styleSheet))
                {
                    _styleSheet = GetServerMEFPackage()?.Configuration?.AppSettings?.Settings["StyleSheet"]?.Value;
                }
                return _styleSheet;
            }
        }
    }
}
