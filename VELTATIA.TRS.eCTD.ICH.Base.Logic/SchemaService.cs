/*
 * Schema service that reads ICH schemas and resolves schema-relative paths through a new ICH DTD
 * server object obtained from the injected factory on each call.
 */
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using Unity;
using System.IO;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class SchemaService : VELTATIA.TRS.eCTD.Core.Base.SchemaService
    {
        [Dependency]
        public Func<IServerIchDtd> CreateServerIchDtd { get; set; }

        protected override ISchema[] ReadXmlFile()
        {
            return this.CreateServerIchDtd().ReadXmlSchema();
        }

        public override string GetAbsolutePathFromRelativePath(string relativePath)
        {
            // Null or empty paths give an empty string. Otherwise, configuration path
            // C:\cfg\ich.xml and "a.xsd" give C:\cfg\a.xsd.
            if (string.IsNullOrEmpty(relativePath))
            {
                return string.Empty;
            }
            string serverICHPath = Path.GetDirectoryName(this.CreateServerIchDtd().SchemaConfigurationPath);
            return Path.Combine(serverICHPath, relativePath);
        }
    }
}
