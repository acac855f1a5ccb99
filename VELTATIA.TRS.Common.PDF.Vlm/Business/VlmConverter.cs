/*
 * Converts a DMS document's VCM links and bookmarks to VLM form. The document goes first to a
 * fresh Hyperlink handler and then to a fresh Bookmark handler; each handler comes from an
 * injected factory, gets this converter's event logger, and is disposed after use.
 */
using VELTATIA.TRS.Common.PDF.Logic;
using Unity;
using System;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    /// <summary>
    /// Class responsible for converting VCM link and bookmark to VLM link and bookmarks
    /// </summary>
    public class VlmConverter : IDisposable
    {
        [Dependency] protected Func<Bookmark> GetBookmarkHandler { get; set; }
        [Dependency] protected Func<Hyperlink> GetHyperlinkHandler { get; set; }
        /// <summary>
        /// Event logger
        /// </summary>
        public VELTATIA.TRS.eCTD.Core.Interface.IEventLog EventLogger { get; set; }
        /// <summary>
        /// Convert VCM link, bookmark to VLM 
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="convertBookmark"></param>
        /// <param name="convertLink"></param>
        /// <param name="user"></param>
        public void Convert(DmsInfo dmsInfo, bool convertBookmark, bool convertLink, bool isGeneric, bool isOverwrite, string user, int appType)
        {
            // Nothing runs for a null document or for one where neither DocumentKey nor
            // LeafNodeKey is positive; one positive key is enough.
            if(dmsInfo==null || (dmsInfo.DocumentKey<=0 && dmsInfo.LeafNodeKey <= 0))
            {
                return;
            }
            if (isGeneric)
            {
                // This clears the group name on the caller's own object, so the change is still
                // visible after Convert returns.
                dmsInfo.GroupName = string.Empty;
            }
             
            if (convertLink)
            {
                using (var hyperlinkHandler = GetHyperlinkHandler())
                {
                    hyperlinkHandler.EventLogger = EventLogger;
                    hyperlinkHandler.ConvertVirtualHyperlink(dmsInfo, isOverwrite, appType, user);
                }    
            }
            
            // When both flags are set, links are always converted before bookmarks.
            if (convertBookmark)
            {
                using (var bookmarkHandler = GetBookmarkHandler())
                {
                    bookmarkHandler.EventLogger = EventLogger;
                    bookmarkHandler.ConvertVirtualBookmarks(dmsInfo,null, isOverwrite, appType, user);
                }
            }
        }

        public void Dispose()
        {
            // After Dispose both factories are null, so a later Convert that requests a handler
            // throws.
            GetBookmarkHandler = null;
            GetHyperlinkHandler = null;
        }
    }
}
