/*
 * Service contract whose one member of its own returns an XmlDocument for a given template file
 * name.
 */
using System.Xml;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IMetaDataService : IDBService
    {
        XmlDocument GetTemplateXml(string fileName);
    }
}
