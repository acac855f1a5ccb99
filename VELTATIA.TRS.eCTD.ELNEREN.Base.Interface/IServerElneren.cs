/*
 * Server-side ELNEREN contract that adds a schema configuration path and reads the XML schemas as
 * an array.
 */
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IServerElneren : VELTATIA.TRS.Common.ELNEREN.Base.Interface.IServerElneren
    {
        string SchemaConfigurationPath { get; }
        ISchema[] ReadXmlSchema();
    }
}
