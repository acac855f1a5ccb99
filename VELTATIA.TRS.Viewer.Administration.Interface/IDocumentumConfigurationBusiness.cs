/*
 * Reads webtop information for a volume and the DMS configuration element, and saves the webtop
 * server, port, URL and volume name.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IDocumentumConfigurationBusiness
    {
        string GetWebtopInformation(string volume);
        XElement GetDmsConfigureElement();
        bool SaveSetting(string webtopServer, string webtopPort, string webtopUrl, string volumeName);
    }
}
