/*
 * Maps the integer codes used by action, magnification and link appearance fields to display
 * names, and back. Each FromValue method is a fixed table with a fallback for unknown codes. The
 * two reverse methods accept both these names and PDF names such as GOTOR, URI, FitH or XYZ,
 * ignore case, and return codes that the forward tables understand.
 */
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using System;

namespace VELTATIA.TRS.Common.PDF.Logic
{
    public static class Translation
    {
        /// <summary>
        /// Codes 0 to 3 and 11 have names; any other code, including the default Action value 4,
        /// gives NONE.
        /// </summary>
        public static string GetActionTypeNameFromValue(int nLinkAction)
        {
            string szActionType;

            switch (nLinkAction)
            {
                case 0:
                    szActionType = "Goto_View_Internal";
                    break;
                case 1:
                    szActionType = "Goto_View_External";
                    break;
                case 2:
                    szActionType = "Open_File";
                    break;
                case 3:
                    szActionType = "Web_URL";
                    break;
                case 11:
                    szActionType = "Thread";
                    break;
                default:
                    szActionType = "NONE";
                    break;
            }

            return szActionType;
        }

        /// <summary>
        /// Matching ignores case, and each name from GetActionTypeNameFromValue maps back to its
        /// code, so Web_URL gives 3. A null or unknown name matches no branch and gives 4, which
        /// maps forward to NONE.
        /// </summary>
        public static int GetActionValueFromActionTypeName(string sAction)
        {
            int sActionValue;

            if (string.Compare(sAction, "GOTO", true) == 0 || string.Compare(sAction, "GOTO_VIEW_INTERNAL", true) == 0 || string.Compare(sAction, "GOTO_VIEW", true) == 0)
            {
                sActionValue = 0;
            }
            else if (string.Compare(sAction, "GOTOR", true) == 0 || string.Compare(sAction, "GOTO_VIEW_EXTERNAL", true) == 0)
            {
                sActionValue = 1;
            }
            else if (string.Compare(sAction, "LAUNCH", true) == 0 || string.Compare(sAction, "OPEN_FILE", true) == 0)
            {
                sActionValue = 2;
            }
            else if (string.Compare(sAction, "URI", true) == 0 || string.Compare(sAction, "URL", true) == 0 || string.Compare(sAction, "WEB_URL", true) == 0)
            {
                sActionValue = 3;
            }
            else if (string.Compare(sAction, "THREAD", true) == 0)
            {
                sActionValue = 11;
            }
            else
            {
                sActionValue = 4;
            }
            return sActionValue;
        }

        /// <summary>
        /// Codes 0 to 9 have names and other codes give N/A. In this table the ActionProperties
        /// defaults of 1 and 6 read as FIT_PAGE and INHERIT_ZOOM.
        /// </summary>
        public static string GetMagnificationNameFromValue(int magnification)
        {
            switch (magnification)
            {
                case 0x00: return "FIT_HEIGHT";
                case 0x01: return "FIT_PAGE";
                case 0x02: return "FIT_VIEW";
                case 0x03: return "FIT_VISIBLE";
                case 0x04: return "FIT_WIDTH";
                case 0x05: return "FIXED";
                case 0x06: return "INHERIT_ZOOM";
                case 0x07: return "FIT_NOT_FOUND";
                case 0x08: return "NAMED_DESTINATION";
                case 0x09: return "MAG_TOTALNUM";
                default: return "N/A";
            }
        }

        /// <summary>
        /// szFitType is upper-cased first, so null throws NullReferenceException. Both table names
        /// and PDF fit names are accepted, so FitH gives 4 and FitR gives 2. FIT_NOT_FOUND,
        /// MAG_TOTALNUM and unlisted names give 99.
        /// </summary>
        public static int GetMagnificationValueFromString(string szFitType, int nZoom)
        {
            string szViewType = szFitType.ToUpper();

            if (szViewType.CompareTo("FIT_HEIGHT") == 0 || szViewType.CompareTo("FITV") == 0)
            {
                return 0; // FIT_HEIGHT
            }
            else if (szViewType.ToUpper().CompareTo("FIT_PAGE") == 0 || szViewType.CompareTo("FIT") == 0)
            {
                return 1; // FIT_PAGE
            }
            else if (szViewType.CompareTo("FIT_VIEW") == 0 || szViewType.CompareTo("FITR") == 0)
            {
                return 2; // FIT_VIEW
            }
            else if (szViewType.CompareTo("FIT_VISIBLE") == 0 || szViewType.CompareTo("FITBH") == 0 || szViewType.CompareTo("FITB") == 0)
            {
                // FITB and FITBH both give the same code as FIT_VISIBLE.
                return 3; // FIT_VISIBLE
            }
            else if (szViewType.CompareTo("FIT_WIDTH") == 0 || szViewType.CompareTo("FITH") == 0)
            {
                return 4; // FIT_WIDTH
            }
            else if (szViewType.CompareTo("FIXED") == 0)
            {
                return 5; // FIXED
            }
            else if (szViewType.CompareTo("INHERIT_ZOOM") == 0 || szViewType.CompareTo("XYZ") == 0)
            {
                // XYZ has no fit mode of its own. An nZoom of 0 or int.MinValue gives 6
                // (INHERIT_ZOOM) and any other value gives 5 (FIXED), so a GetDestZoom result of
                // 15000 gives 5.
                if (nZoom == 0 || nZoom == Int32.MinValue)
                    return 6; // INHERIT_ZOOM
                else
                    return 5; // FIXED
            }
            else if (szViewType.CompareTo("NAMED_DESTINATION") == 0)
            {
                return 8;// NAMED_DESTINATION
            }
            else if (szViewType.CompareTo("N/A") == 0)
            {
                // N/A is the name GetMagnificationNameFromValue gives unknown codes, and it maps
                // to 98 rather than 99.
                return 98;
            }
            return 99;
        }

        /// <summary>
        /// Codes 1 and 2 are Italic and Bold, and 3 is both; 0 and any unknown code give Plain.
        /// </summary>
        public static string GetFontStyleNameFromValue(int style)
        {
            switch (style)
            {
                case 0:
                    return "Plain";
                case 1:
                    return "Italic";
                case 2:
                    return "Bold";
                case 3:
                    return "Bold & Italic";
                default:
                    return "Plain";
            }
        }

        /// <summary>
        /// The LinkAnnotAppearance default of 1 reads as Invert; codes outside 0 to 3 give Unknown.
        /// </summary>
        public static string GetHighlightStringFromValue(int nHighlightStyle)
        {
            string szHighLightStyle;

            switch (nHighlightStyle)
            {
                case 0:
                    szHighLightStyle = "None";
                    break;
                case 1:
                    szHighLightStyle = "Invert";
                    break;
                case 2:
                    szHighLightStyle = "Outline";
                    break;
                case 3:
                    szHighLightStyle = "Inset";
                    break;
                default:
                    szHighLightStyle = "Unknown";
                    break;
            }

            return szHighLightStyle;
        }

        /// <summary>
        /// Unknown widths fall back to Thin, the same name as 1, which is the default
        /// LinkAnnotAppearance thickness.
        /// </summary>
        public static string GetLineWidthStringFromValue(int nLineWidth)
        {
            string szLineWidth;

            switch (nLineWidth)
            {
                case 0:
                    szLineWidth = "Invisible";
                    break;
                case 1:
                    szLineWidth = "Thin";
                    break;
                case 2:
                    szLineWidth = "Medium";
                    break;
                case 3:
                    szLineWidth = "Thick";
                    break;
                default:
                    szLineWidth = "Thin";
                    break;
            }

            return szLineWidth;
        }

        /// <summary>
        /// Codes start at 1, so 0 and any other unlisted code give Unknown.
        /// </summary>
        public static string GetLineStyleStringFromValue(int nLineStyle)
        {
            string szLineStyle;

            switch (nLineStyle)
            {
                case 1:
                    szLineStyle = "Solid";
                    break;
                case 2:
                    szLineStyle = "Dashed";
                    break;
                case 3:
                    szLineStyle = "Underline";
                    break;
                default:
                    szLineStyle = "Unknown";
                    break;
            }

            return szLineStyle;
        }

        /// <summary>
        /// 0 and any unlisted code both give the user-preference text.
        /// </summary>
        public static string GetOpenTypeNameFromValue(int nOpenWindowType)
        {
            string szOpenWindowType;
            switch (nOpenWindowType)
            {
                case 0x00:
                    szOpenWindowType = "Window set by user preference";
                    break;
                case 0x01:
                    szOpenWindowType = "New window";
                    break;
                case 0x02:
                    szOpenWindowType = "Existing window";
                    break;
                default:
                    szOpenWindowType = "Window set by user preference";
                    break;
            }
            return szOpenWindowType;
        }

        /// <summary>
        /// Codes 0 to 5 have names; any other code returns an empty string instead of a fallback
        /// name.
        /// </summary>
        public static string GetJustificationNameFromValue(int nJustification)
        {
            string szJustification = string.Empty;

            switch (nJustification)
            {
                case 0x00:
                    szJustification = "Do not use Page Justification";
                    break;
                case 0x01:
                    szJustification = "Left Edge of Page";
                    break;
                case 0x02:
                    szJustification = "Leftmost Item";
                    break;
                case 0x03:
                    szJustification = "Leftmost Text";
                    break;
                case 0x04:
                    szJustification = "Right Edge of Page";
                    break;
                case 0x05:
                    szJustification = "Heading Text";
                    break;
            }
            return szJustification;
        }
    }
}
