using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using System.Xml;

using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;


namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// if we need override sub logic's function we create two but same logic class .
    /// else we just implement this interface .
    /// </summary>
    public abstract partial class ImportPlaceholderTemplateLogic : IImportPlaceholderTemplateLogic
    {
        /// <summary>
        /// Default for regions without country-specific product information folders: no folder
        /// counts as one unless a subclass overrides this.
        /// </summary>
        public virtual bool IsPiDocCountryFolder(IFolderObject folder, string country, string language, string doctype, string templateNodeId)
        {

            return false;
        }

        /// <summary>
        /// Returns false by default, so a region reports no support for the country-folder check
        /// until a subclass overrides it.
        /// </summary>
        public virtual bool IsSupportCheckPiDocCountryFolder(IFolderObject folder)
        {
            return false;
        }

        /// <summary>
        /// The file name a placeholder of the template gets in the folder; the template's own,
        /// unless a region derives it.
        /// </summary>
        public virtual string ImportFileNamePlaceholder(string fileName, XmlNode x, IFolderObject currentfolder, ILoginService loginService)
        {
            return fileName;
        }

        /// <summary>
        /// The title a placeholder of the template gets in the folder; the template's own, unless a
        /// region fills in its title variables.
        /// </summary>
        public virtual string ImportTitlePlaceholder(string fileName, string title, XmlNode x, IFolderObject currentfolder, ILoginService loginService)
        {
            return title;
        }
    }
}
