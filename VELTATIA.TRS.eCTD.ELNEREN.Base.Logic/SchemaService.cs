/*
 * Supplies ELNEREN schemas read from a server ELNEREN DTD object made by the injected factory, and
 * resolves relative paths against the folder of that object's schema configuration file.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Unity;

using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using IServerElnerenDtd = VELTATIA.TRS.Common.ELNEREN.Base.Interface.IServerElnerenDtd;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class SchemaService : VELTATIA.TRS.eCTD.Core.Base.SchemaService
    {
        #region Dependencies

        /// <summary>
        /// Creates the server ELNEREN DTD.
        /// </summary>
        [Dependency]
        public Func<IServerElnerenDtd> CreateServerElnerenDtd { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Reads the configuration file.
        /// </summary>
        /// <returns></returns>
        protected override ISchema[] ReadXmlFile()
        {
            var schemas = new List<ISchema>();

            // The factory result is cast to IServerElneren, and the factory is called again on
            // every read.
            schemas.AddRange(((IServerElneren)this.CreateServerElnerenDtd()).ReadXmlSchema());

            return schemas.ToArray();
        }

        /// <summary>
        /// Gets the absolute path from relative path.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <returns></returns>
        public override string GetAbsolutePathFromRelativePath(string relativePath)
        {
            // Null or empty input gives an empty string. Otherwise the path is joined to the
            // configuration file's folder: C:\cfg\schemas.xml and dtd\a.dtd give C:\cfg\dtd\a.dtd.
            // A rooted relative path is returned as it is by Path.Combine.
            if (string.IsNullOrEmpty(relativePath))
            {
                return string.Empty;
            }
            string nextPath = Path.GetDirectoryName(((IServerElneren)this.CreateServerElnerenDtd()).SchemaConfigurationPath);

            return Path.Combine(nextPath, relativePath);
        }

        #endregion
    }
}
