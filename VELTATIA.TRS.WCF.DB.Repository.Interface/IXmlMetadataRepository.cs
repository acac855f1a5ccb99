/*
 * Declares data access that returns a template as an XmlDocument, looked up by file name.
 */
using System;
using System.Xml;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IXmlMetadataRepository : IDBAccess, IDisposable
    {
        XmlDocument GetTemplateXml(string fileName);
    }
}
