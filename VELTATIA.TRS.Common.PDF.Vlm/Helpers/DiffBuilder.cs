using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    /// <summary>
    /// Builds the history descriptions stored with a bookmark or link: what was done, to what, and
    /// where its action leads. Pages are shown one-based.
    /// </summary>
    public static class DiffBuilder
    {
        /// <summary>
        /// For example "Convert link on page 3: Goto_View_External file.pdf page 2". With
        /// includeAppearance the colour, line style and width follow.
        /// </summary>
        public static string GetLinkProcessScript(LinkAnnotInfo link, bool includeAppearance, string process)
        {
            var script = $"{process} link on page {link.SourcePage + 1}: {GetActionScript(link.ActionInfo)}";
            if (includeAppearance && link.AnnotAppearance != null)
            {
                script += $", color {link.AnnotAppearance.ColorValue.ToRGBString()}" +
                          $", style {Translation.GetLineStyleStringFromValue(link.AnnotAppearance.LineStyle)}" +
                          $", width {Translation.GetLineWidthStringFromValue(link.AnnotAppearance.LineThickness)}";
            }
            return script;
        }

        public static string GetBookmarkCreateScript(BookmarkInfo bookmarkInfo)
        {
            return $"Create bookmark '{bookmarkInfo.Title}': {GetActionScript(bookmarkInfo.ActionInfo)}";
        }

        public static string GetBookmarkConvertScript(string title, int style, int color, ActionInfo actionInfo)
        {
            return $"Convert bookmark '{title}': {GetActionScript(actionInfo)}" +
                   $", style {Translation.GetFontStyleNameFromValue(style)}, color {color.ToRGBString()}";
        }

        /// <summary>
        /// The action name, then the destination file, then the named destination or page.
        /// </summary>
        private static string GetActionScript(ActionInfo actionInfo)
        {
            if (actionInfo == null)
            {
                return Translation.GetActionTypeNameFromValue(AfcConst.ACT_NONE);
            }
            var parts = new List<string> { Translation.GetActionTypeNameFromValue(actionInfo.Action) };
            if (!string.IsNullOrEmpty(actionInfo.DestFile))
            {
                parts.Add(actionInfo.DestFile);
            }
            if (actionInfo.Action == TRS_ACTION_TYPE.TRS_GOTO || actionInfo.Action == TRS_ACTION_TYPE.TRS_GOTO_REMOTE)
            {
                parts.Add(!string.IsNullOrEmpty(actionInfo.NamedDestination)
                    ? $"'{actionInfo.NamedDestination}'"
                    : $"page {actionInfo.DestPage + 1}");
            }
            return string.Join(" ", parts);
        }
    }
}
