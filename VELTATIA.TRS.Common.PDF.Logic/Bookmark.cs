/*
 * Plain data for a bookmark entry: its title, nesting, open state, action, appearance and stored
 * keys. A second class holds the options that say whether appearance, action and title case are
 * applied.
 */
using Newtonsoft.Json;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public class BookmarkAppearance
    {
        public int Style = 0;
        public int ColorValue = 0;
    }

    public class BookmarkInfo
    {
        #region Bookmark Info
        public string Title;
        public string GroupName;
        public bool IsOpen = false;
        public int Indent = 0;
        public bool Selected = true;
        /// <summary>
        /// Each bookmark creates its own ActionInfo and BookmarkAppearance, so changing one
        /// bookmark's nested objects doesn't reach another unless the same object is assigned to
        /// both.
        /// </summary>
        public ActionInfo ActionInfo = new ActionInfo();
        public BookmarkAppearance BookmarkAppearance = new BookmarkAppearance();
        public long BookmarkKey = 0;
        public long Reconciled = 0;
        public long Migrate = 0;
        public string Author;
        public string AppCategory;
        public string KeyWord;
        #endregion
    }

    public class BookmarkProperties
    {
        public bool ApplyAppearance = true;
        public bool ApplyAction = true;
        public bool ApplyTitleCase = false;
        public BookmarkAppearance BookmarkAppearance = new BookmarkAppearance();
        public ActionProperties ActionProperties = new ActionProperties();
    }
}
