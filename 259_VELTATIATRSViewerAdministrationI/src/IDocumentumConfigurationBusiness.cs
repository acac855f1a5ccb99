using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Administration.Interface
{
    public interface IDocumentumConfigurationBusiness
    {
        string GetWebtopInformation(string volume);
        XElement GetDmsConfigureElement();
        bool SaveSetting(string webtopServer, string webtopPort, string webtopUrl, string volumeName);
    }
}
