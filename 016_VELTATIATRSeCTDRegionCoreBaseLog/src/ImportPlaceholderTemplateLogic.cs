using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;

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
    }
}
