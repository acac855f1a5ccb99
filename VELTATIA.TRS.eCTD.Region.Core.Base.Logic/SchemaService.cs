/*
 * Region schema service that reads its schema list and its schema root directory from a
 * server-region DTD object, building a fresh one from the injected factory on each call.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using System;
using System.IO;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class SchemaService : VELTATIA.TRS.eCTD.Core.Base.SchemaService
    {
        [Dependency]
        public Func<IServerRegionDtd> CreateServerRegionDtd { get; set; }

        protected override ISchema[] ReadXmlFile()
        {
            var serverRegion = CreateServerRegionDtd();
            return serverRegion.ReadXmlSchema();
        }

        /// <summary>
        /// Relative paths resolve against the directory of the schema configuration file: a
        /// configuration at schemas/config.xml and "a/b.xsd" give schemas/a/b.xsd. A rooted
        /// relativePath is returned unchanged by Path.Combine.
        /// </summary>
        public override string GetAbsolutePathFromRelativePath(string relativePath)
        {
            var rootSchemaPath = Path.GetDirectoryName(CreateServerRegionDtd().SchemaConfigurationPath);
            return Path.Combine(rootSchemaPath, relativePath);
        }

        public override void Dispose()
        {
            // The factory is released before base cleanup runs, so neither override can be used
            // after disposal.
            CreateServerRegionDtd = null;
            base.Dispose();
        }
    }
}
