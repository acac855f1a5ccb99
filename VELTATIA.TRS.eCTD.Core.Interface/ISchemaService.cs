using System;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    /// <summary>
    /// Finds the schemas of one DTD package and opens them as eCTD schemas.
    /// </summary>
    public interface ISchemaService : IDisposable
    {
        VELTATIA.TRS.Common.Configuration.Interface.ISchema GetXmlSchema(string type, string version);
        string GetAbsolutePathFromRelativePath(string relativePath);
        ISchema CreateInstance(string type, string version);
        ISchema CreateInstance(global::System.Xml.XmlDocumentType documentType, string version);
    }
}
