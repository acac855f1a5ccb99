using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using log4net;
using Unity;
using ConfigurationSchema = VELTATIA.TRS.Common.Configuration.Interface.ISchema;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// Looks schemas up among those a DTD package declares (ReadXmlFile) and opens them through
    /// the injected schema factory. Each package says where its schema files lie.
    /// </summary>
    public abstract class SchemaService : Interface.ISchemaService
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ConfigurationSchema, Interface.ISchema> CreateConfigurationSchema { get; set; }

        private ConfigurationSchema[] _schemas;

        /// <summary>
        /// The schemas the package declares.
        /// </summary>
        protected abstract ConfigurationSchema[] ReadXmlFile();

        public abstract string GetAbsolutePathFromRelativePath(string relativePath);

        protected virtual ConfigurationSchema[] Schemas
        {
            get
            {
                if (_schemas == null) _schemas = ReadXmlFile() ?? new ConfigurationSchema[0];
                return _schemas;
            }
        }

        /// <summary>
        /// The schema of the given type (its name) and version, compared without case; null when
        /// the package has none.
        /// </summary>
        public virtual ConfigurationSchema GetXmlSchema(string type, string version)
        {
            return Schemas.FirstOrDefault(s => s != null
                && string.Equals(s.Name, type, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.Version, version, StringComparison.OrdinalIgnoreCase));
        }

        public virtual Interface.ISchema CreateInstance(string type, string version)
        {
            return Open(GetXmlSchema(type, version));
        }

        /// <summary>
        /// The schema whose document type (or prefix:root-node) is the DOCTYPE's name, in the given
        /// version; null when none is, so that callers can fall back to another lookup.
        /// </summary>
        public virtual Interface.ISchema CreateInstance(XmlDocumentType documentType, string version)
        {
            if (documentType == null) return null;
            var schema = Schemas.FirstOrDefault(s => s != null
                && string.Equals(GetDocumentTypeName(s), documentType.Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(s.Version, version, StringComparison.OrdinalIgnoreCase));
            return Open(schema);
        }

        protected virtual string GetDocumentTypeName(ConfigurationSchema schema)
        {
            if (!string.IsNullOrWhiteSpace(schema.DocumentTypeName)) return schema.DocumentTypeName;
            return string.Join(":", new[] { schema.Prefix, schema.RootNodeName }.Where(x => !string.IsNullOrEmpty(x)));
        }

        protected virtual Interface.ISchema Open(ConfigurationSchema schema)
        {
            if (schema == null) return null;
            if (CreateConfigurationSchema == null)
            {
                Log.Error($"No schema factory to open schema '{schema.Name}' {schema.Version}.");
                return null;
            }
            return CreateConfigurationSchema(schema);
        }

        public virtual void Dispose()
        {
            _schemas = null;
            CreateConfigurationSchema = null;
        }
    }
}
