/*
 * Reads the page-modifier setting from the viewer app settings on first access, falling back to an
 * empty string, and caches it in a static field.
 */
namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// Dms configuration
    /// </summary>
    class DmsConfiguraton
    {
        private static string _pageModifier = null;

        public static string PageModifier
        {
            get
            {
                if (_pageModifier == null)
                {
                    _pageModifier = Viewer.Configuration.ViewerAppSettings.GetConfigValue<string>("TMF.Document.PageModifier", string.Empty);
                }

                return _pageModifier;
            }
        }
    }
}
