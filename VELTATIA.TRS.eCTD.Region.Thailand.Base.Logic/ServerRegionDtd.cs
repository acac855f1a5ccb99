/*
 * Abstract Thailand regional DTD definition that fixes the region name to "th" and the file name
 * to "th-regional". It takes its import factory and its metadata variable factory from dependency
 * injection. ReadXmlSchema loads the region's schema list by deserializing the Schemas XML at
 * SchemaConfigurationPath.
 */
using System;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Static;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;
using System.IO;
using IImport = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IImport;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
	public abstract class ServerRegionDtd : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ServerRegionDtd
    {
        [Dependency]
        public Func<IMetadataVariable> CreateMetadataVariableInstance { get; set; }

        public override string Name
        {
            get { return "th"; }
        }

        [Dependency]
        public override Func<IImportApplication, IXmlSubmission, IImport> CreateImport { get; set; }

        public override string FileNameWithoutExtension
        {
            get
            {
                return "th-regional";
            }
        }

        public override IMetadataVariable MetadataVariable
        {
            // Calls the factory on every read, so callers should hold the returned instance rather
            // than read this property repeatedly.
            get { return CreateMetadataVariableInstance(); }
        }

        public override ISchema[] ReadXmlSchema()
        {
            // The file is opened before the serializer is fetched. A missing or unreadable path
            // therefore throws, even in the case where no serializer would have been found.
            using (StreamReader reader = new StreamReader(this.SchemaConfigurationPath))
            {
                XmlSerializer serializer = StaticMethods.GetSerializer<Schemas>("Schemas", null);
                // When no serializer is available, the reader is still disposed and the method
                // returns null.
                if (serializer != null)
                {
                    Schemas schemas = (Schemas)serializer.Deserialize(reader);

                    // The Configuration.Schema array is returned directly as ISchema[] through
                    // array covariance, so callers receive the deserialized array itself.
                    ISchema[] schemaArray = schemas.SchemaCollection;
                    return schemaArray;
                }
            }
            return null;
        }
    }
}
