namespace VELTATIA.TRS.Common.PDF.Logic {
    // The APIs constants
    public struct AfcConst {


        // Adobe Acrobat Version constants
        public const int UNKNOWN = 99;
        /// <summary>
        /// Values 98 and 99 lie outside the version range 5 to 9, so they never match a real
        /// version number. Because these are const fields, their values are copied into calling
        /// assemblies at compile time, so any change here needs those assemblies rebuilt.
        /// </summary>
        public const int NOT_APPLICABLE = 98;
        public const int ACROBAT_VERSION5 = 5;
        public const int ACROBAT_VERSION6 = 6;
        public const int ACROBAT_VERSION7 = 7;
        public const int ACROBAT_VERSION8 = 8;
        public const int ACROBAT_VERSION9 = 9;

        // constants used to set destination view mode and zoom value
        public const int FIT_HEIGHT = 0;
        public const int FIT_PAGE = 1;
        public const int FIT_VIEW = 2;
        public const int FIT_VISIBLE = 3;
        public const int FIT_WIDTH = 4;
        public const int FIT_FIXED = 5;
        public const int INHERIT_ZOOM = 6;
        public const int FIT_NOT_FOUND = 7;
        public const int NAMED_DEST = 8;
        /// <summary>
        /// MAG_TOTALNUM is 9, the count of the values 0 to 8 above it. A new mode placed before it
        /// must move it up.
        /// </summary>
        public const int MAG_TOTALNUM = 9;

        // constants used to set cropbox for original document page
        public const int JUSTIFICATION_NONE = 0;
        public const int JUSTIFICATION_LEFT = 1;
        public const int JUSTIFICATION_LEFTMOST_ITEM = 2;
        public const int JUSTIFICATION_LEFTMOST_TEXT = 3;
        public const int JUSTIFICATION_RIGHT = 4;
        public const int JUSTIFICATION_HEADING_TEXT = 5;
        /// <summary>
        /// JUSTIFICATION_COMBO_CNT is 6, the count of the values 0 to 5.
        /// </summary>
        public const int JUSTIFICATION_COMBO_CNT = 6;

        /// <summary>
        /// -1 is below every valid page index, which start at 0. INVALID_PAGE_INDEX uses the same
        /// value.
        /// </summary>
        public const int DESTINATION_PAGE_NONE = (-1);

        // Constants used to indicate the units for text or line weight
        public const int UNIT_INCH = 0;
        public const int UNIT_CENTIMETER = 1;
        /// <summary>
        /// Centimetres are inches times this factor, for example 3 inches gives 7.62 cm, and
        /// centimetres divided by it gives inches.
        /// </summary>
        public const float CENTIMETERPERINCH = 2.54F;

        // link actions: go to, go to remove, open document, go to web, null and
        // open pdf bookmark link actions
        public const int ACT_GOTO = 0;
        public const int ACT_GOTOR = 1;
        public const int ACT_OPENFILE = 2;
        public const int ACT_URL = 3;
        public const int ACT_NONE = 4;
        public const int ACT_ULTRALINK = 5;
        public const int ACT_SOUND = 6;
        public const int ACT_MOVIE = 7;
        public const int ACT_ANNOT_HIDE = 8;
        public const int ACT_ANNOT_SET_STATE = 9;
        public const int ACT_NAMED = 10;
        public const int ACT_THREAD = 11;
        /// <summary>
        /// ACT_ENDNUMBER is 12, one past the last action value, so it works as the count of the
        /// values 0 to 11.
        /// </summary>
        public const int ACT_ENDNUMBER = 12;

        // Constants used for page operations, e.g. move page, copy page, delete page,
        // export page and print page
        public const int ACT_KEEP_ORIGINAL_DESTINATION = 0;
        /// <summary>
        /// These share the values 0 to 3 with ACT_GOTO and the others above, so they must not be
        /// mixed with link action codes.
        /// </summary>
        public const int ACT_GOTO_PREV_PAGE = 1;
        public const int ACT_GOTO_PAGE = 2;
        public const int ACT_GOTO_NEXT_PAGE = 3;

        // Constants used to filter actions that not been selected by
        // the AcroAction.SelectAction() method
        public const int ACT_SELECT_GOTO = 1;
        /// <summary>
        /// The select values are single bits (1, 2, 4, 8, 16) so they can be OR-ed together.
        /// ALL_SELECT_ACTION is 31, which is 1|2|4|8|16, so every new flag must be a power of two
        /// and be added to that total.
        /// </summary>
        public const int ACT_SELECT_GOTOR = 2;
        public const int ACT_SELECT_OPENFILE = 4;
        public const int ACT_SELECT_URL = 8;
        public const int ACT_SELECT_NONE = 16;
        public const int ALL_SELECT_ACTION = 31;

        // Constant that indicates the window opening state 
        public const int WINDOW_SET_BY_USER_PREFERENCE = 0;
        public const int NEW_WINDOW = 1;
        public const int EXISTING_WINDOW = 2;

        // Constants used for Link Appearance
        // Possible values for GetSetLinkLineType(), GetSetLinkLineWeight(),
        // GetSetLinkHighlight()
        public const int LNK_LINE_INVISIBLE = 0;
        /// <summary>
        /// The thickness, line style and highlight groups reuse the values 0 to 3, so a value only
        /// has meaning inside its own group. For example, 1 is both LNK_LINE_THIN and
        /// LNK_LINE_SOLID.
        /// </summary>
        public const int LNK_LINE_THIN = 1;
        public const int LNK_LINE_MEDIUM = 2;
        public const int LNK_LINE_THICK = 3;

        public const int LNK_LINE_SOLID = 1;
        public const int LNK_LINE_DASH = 2;
        public const int LNK_LINE_UNDERLINE = 3;

        public const int LNK_LINE_HIGHLIGHT_NONE = 0;
        public const int LNK_LINE_HIGHLIGHT_INVERT = 1;
        public const int LNK_LINE_HIGHLIGHT_OUTLINE = 2;
        public const int LNK_LINE_HIGHLIGHT_PUSH = 3;

        // Constants to describe the text appearance and format style of Bookmark Object
        // Title font sytle constant: plain, italic, aold and bold italic
        public const int BK_TITLE_PLAIN = 0;
        public const int BK_TITLE_ITALIC = 1;
        public const int BK_TITLE_BOLD = 2;
        public const int BK_TITLE_BOLD_ITALIC = 3;
        // Title case style: title case, lower case, upper case and sentence case
        public const int BK_TITLECASE = 0;
        public const int BK_LOWERCASE = 1;
        public const int BK_UPPERCASE = 2;
        public const int BK_SENTENCECASE = 3;
        // Expand and shrink of Bookmark Comment
        public const int EXPAND_BOOKMARK_TITLE = 0;
        public const int SHRINK_BOOKMARK_TITLE = 1;
        // Valiate the bookmark object
        public const int INVALID_BOOKMARK = 0;	// Invalid AFCBookmarkObj pointer.
        /// <summary>
        /// This is the same value as DESTINATION_PAGE_NONE.
        /// </summary>
        public const int INVALID_PAGE_INDEX = -1; // Invalid page index in pdf document

        // Constants indicate the result of ISOpen() and ISOpenDifferentPath()
        public const int VELVOVO_SUCCESS = 0;         // Success
        public const int VELVOVO_INVALIDPATH = 1;     // Invalid path: path name contains invalid characters or wildcards
        public const int VELVOVO_INVALIDFILENAME = 2; // Invalid filename
        public const int VELVOVO_DOESNOTEXIST = 3;    // Cannot find the file
        public const int VELVOVO_NULL = 4;            // NULL parameter
        public const int VELVOVO_NOTACCESSIBLE = 5;   // File cannot be accessed to set permission
        public const int VELVOVO_FAIL = 6;            // Fail to set FileInfo struct
        public const int VELVOVO_NOWRITEPERMISION = 7;// No write permission when set security dialog
        public const int VELVOVO_INVALID_AVDOC = 8;   // Invalid AVDocument to set security modification
        public const int VELVOVO_ABORT = 9;           // User cancel operation in Password Setting Secrity 

        // Constants indicate the AcroAction APIs return
        public const int ACT_VALID = 0;           // Adobe actions are supported by Acrobat version
        public const int ACT_INVALID_PAGE = 1;    // Cannot find the destination view for Link
        public const int ACT_INVALID_FILE = 2;    // Cannot find the remote file
        public const int ACT_INVALID_CANTOPEN = 3;// Security setting has prevent open the file
        public const int ACT_INVALID_THREAD = 4;  // Invalid thread
        public const int ACT_INVALID_URL = 5;     // Invalid URL

        // Constants indicate the CAcroPDPage::Highlight return
        public const int FAILED_SELECT_FONT = 0;	// Failed to select font for temp document	
        public const int NOT_HIGHLIGHT_TEXT = 1;	// No text to be highlight

        // associative information to a text in the PDF document 
        // (for internal use only, in CGetSetWord, CGetSetIndex and CGetSetDoc) 
        // to indicate whether highlight only the first searched text meet the
        // condition or all
        public const int HIGHLIGHT_FULLTEXT = 2;
        /// <summary>
        /// These continue on from the highlight results 0 and 1 above, so all four codes stay
        /// distinct.
        /// </summary>
        public const int HIGHLIGHT_SUCCESS = 3;

        // Adobe annotation constants
        public const string ANNOT_LIN = "Link";
        public const string ANNOT_TEXT = "Text";
        public const string ANNOT_STAMP = "Stamp";

        // Constants that indicate the PAGE Object
        public const int PAGE_ALL = 0;
        public const int PAGE_CURRENT = 1;
        public const int PAGE_PART = 2;

        // Constants that indicate the Word Object
        public const int WORD_ONEBYONE = 3;

        // Convert approach constants
        public const int SUCCESS = 0;
        /// <summary>
        /// SUCCESS is 0, the same success value as VELVOVO_SUCCESS and ACT_VALID. Nonzero means failure
        /// in all three sets.
        /// </summary>
        public const int OPEN_ERROR = 1;
        public const int ABORT = 2;
        public const int CREATE_ERROR = 3;

        // Text matrix operations
        public const int TEXT_MATRIX_TRANSLATION = 0;
        public const int TEXT_MATRIX_SCALING = 1;
        public const int TEXT_MATRIX_ROTATION = 2;
        public const int TEXT_MATRIX_SKEWING = 3;

        // Vertical and horizontal alignments
        public const int ALIGN_LEFT = 0;
        public const int ALIGN_CENTER = 1;
        public const int ALIGN_RIGHT = 2;

        // Stamp size and Stamp postion constants
        public const int STAMP_SMALL_SIZE = 1;
        /// <summary>
        /// Stamp sizes and positions start at 1, so 0 is not a valid choice.
        /// </summary>
        public const int STAMP_DEFAULT_SIZE = 2;

        public const int STAMP_POSITION_TOP = 1;
        public const int STAMP_POSITION_MIDDLE = 2;
        public const int STAMP_POSITION_BOTTOM = 3;


        // Constants used to HeaderFooter style
        public const int POS_LEFT = 1;
        /// <summary>
        /// These share 1 and 2 with POS_HEADER and POS_FOOTER, so placement and header/footer
        /// choice have to be passed as separate values.
        /// </summary>
        public const int POS_CENTER = 2;
        public const int POS_RIGHT = 3;
        public const int POS_HEADER = 1;
        public const int POS_FOOTER = 2;
        public const int STYLE_NUMERIC = 1;
        public const int STYLE_ALPHA = 2;
        public const int STYLE_ROMAN_UPPERCASE = 3;
        public const int STYLE_ROMAN_LOWERCASE = 4;

        // Constants about color
        public const int COLOR_BLACK = 0;
        public const int COLOR_BLUE = 1;
        public const int COLOR_GRAY = 2;
        public const int COLOR_GREEN = 3;
        public const int COLOR_CYAN = 4;
        public const int COLOR_RED = 5;
        public const int COLOR_MAGENTA = 6;
        public const int COLOR_YELLOW = 7;
        public const int COLOR_WHITE = 8;

        // Constants about font size
        public const int FONTSIZE_1 = 0;
        /// <summary>
        /// These are indexes into a size list, not point sizes: FONTSIZE_14 is 12 and FONTSIZE_72
        /// is 22. The sequence must stay unbroken from 0 to 22 so each index keeps its size.
        /// </summary>
        public const int FONTSIZE_2 = 1;
        public const int FONTSIZE_3 = 2;
        public const int FONTSIZE_4 = 3;
        public const int FONTSIZE_5 = 4;
        public const int FONTSIZE_6 = 5;
        public const int FONTSIZE_7 = 6;
        public const int FONTSIZE_8 = 7;
        public const int FONTSIZE_9 = 8;
        public const int FONTSIZE_10 = 9;
        public const int FONTSIZE_11 = 10;
        public const int FONTSIZE_12 = 11;
        public const int FONTSIZE_14 = 12;
        public const int FONTSIZE_16 = 13;
        public const int FONTSIZE_18 = 14;
        public const int FONTSIZE_20 = 15;
        public const int FONTSIZE_22 = 16;
        public const int FONTSIZE_24 = 17;
        public const int FONTSIZE_26 = 18;
        public const int FONTSIZE_28 = 19;
        public const int FONTSIZE_36 = 20;
        public const int FONTSIZE_48 = 21;
        public const int FONTSIZE_72 = 22;


        // describe the method to identify the destination type
        public const int BY_DEST_NONE = -1;
        public const int BY_PAGE_NUMBER = 0;
        // if the destination is a NameDest link action
        public const int BY_NAMEDDEST = 1;
        // if the destination belongs to bookmark
        public const int BY_BOOKMARK = 2;

        // constants indicate the color space
        public const int CS_DEVICE_GRAY = 1;
        /// <summary>
        /// Colour space codes start at 1, so 0 matches none of them.
        /// </summary>
        public const int CS_DEVICE_GRAY_ABIT = 2;
        public const int CS_DEVICE_RGB = 3;
        public const int CS_DEVICE_RGB_ABIT = 4;
        public const int CS_DEVICE_CMYK = 5;
        public const int CS_CIE_CALGRAY = 6;
        public const int CS_CIE_CALRGB = 7;
        public const int CS_CIE_LAB = 8;
        public const int CS_CIE_ICCBASED = 9;
        public const int CS_SPE_SEP = 10;
        public const int CS_SPE_DEVICEN = 11;
        public const int CS_SPE_INDEXED = 12;
        public const int CS_SPE_PATTERN = 13;


        // AFC Common Interface constants
        public const int NONE_SUGGESTION_WORD = (-1);
        /// <summary>
        /// NONE_SUGGESTION_WORD and REACHED_LAST_INDEX share -1, so a caller can't tell them apart
        /// by value. NOT_FOUND is -2. All three are negative, so none of them clashes with an index
        /// of 0 or more.
        /// </summary>
        public const int REACHED_LAST_INDEX = (-1);
        public const int NOT_FOUND = (-2);

        // constants that indicates the font matching
        public const int FONT_MATCH_EXACT = 0;     // CPR_GetTextContent_Font()
        public const int FONT_MATCH_PARTIAL = 1;   // CPR_GetTextContent_Font()
        public const int FONT_MATCH_NONE = 2;      // CPR_GetTextContent_Font()

        // Describe the member of destination rect   
        public const int PAGE_NUM_OF_DEST_PAGE	= 0;
        /// <summary>
        /// ZOOM_VALUE uses index 4, the same slot as THIRD_DEST_REC, so reading either name gets
        /// the same element of the destination rect array. These indexes run 0 to 5, so the array
        /// needs at least six entries.
        /// </summary>
        public const int FIT_VIEW_TYPE		= 1;
        public const int FIRST_DEST_REC		= 2;
        public const int SECOND_DEST_REC	= 3;
        public const int THIRD_DEST_REC		= 4;
        public const int FOURTH_DEST_REC	= 5;
        public const int ZOOM_VALUE		= 4;
    }
}
