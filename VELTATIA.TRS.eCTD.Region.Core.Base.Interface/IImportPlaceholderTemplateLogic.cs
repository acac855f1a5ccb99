/*
 * Regional rules for importing placeholder templates. They identify product-information country
 * folders by country, language, document type and template node id, and resolve imported file
 * names and titles from an XML node, the current folder and the login service.
 */
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using System.Xml;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IImportPlaceholderTemplateLogic
    {
        bool IsPiDocCountryFolder(IFolderObject folder, string country, string language, string doctype, string templateNodeId);
        /// <summary>
        /// Whether the country folder check above applies to a folder at all.
        /// </summary>
        bool IsSupportCheckPiDocCountryFolder(IFolderObject folder);
        string ImportFileNamePlaceholder(string fileName, XmlNode x, IFolderObject currentfolder, ILoginService loginService);
        string ImportTitlePlaceholder(string fileName, string title, XmlNode x, IFolderObject currentfolder, ILoginService loginService);
    }
}
