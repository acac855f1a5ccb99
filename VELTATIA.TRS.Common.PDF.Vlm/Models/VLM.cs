using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.PDF.Logic;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    /// <summary>
    /// Annotation details carried as strings. Every field, numeric ones included, is text.
    /// </summary>
    public class VAnnoCustomInfo
    {
        /// <summary>
        /// All fields start as "" rather than null. [Required] rejects empty strings by default, so
        /// a fresh instance still fails validation until ID, GroupName, CreateBy and Username are
        /// given real values.
        /// </summary>
        public VAnnoCustomInfo()
        {
            ID = "";
            GroupName = "";
            CreateBy = "";
            Username = "";
            AppName = "";
            IsPrivAnno = "";
            PageNumber = "";
        }

        [Required]
        public string ID { get; set; }     // Annotation id ("" if blank)
        [Required]
        public string GroupName { get; set; }     // "" if blank                       
        [Required]
        public string CreateBy { get; set; }     // Creator of the annotation ("" if blank) 
        [Required]
        public string Username { get; set; }     // Compare with Username to check, whether current user is login.
        public string AppName { get; set; }	    // Application Name ("" if blank)               
        public string IsPrivAnno { get; set; }     // Used privilege annotation
        public string PageNumber { get; set; }     // Annotatio- 1 if blank
    }

    public class AdjustLinkLocation
    {
        public Boolean AdjustLink { get; set; }
        public Boolean RemoveNotMatchingLink { get; set; }
        public int AdjustType { get; set; }
    }

    public class AnnoUser
    {
        public string Author { get; set; }
        public String Owner { get; set; }
        public long AnnotKey { get; set; }
        public long IsMigrate { get; set; }
        public long DocumentKey { get; set; }
        public bool blCurrentUser { get; set; }
        public bool blUpdate { get; set; }
        public bool blImported { get; set; }
        public bool blLostOwnership { get; set; }
        public bool blDeleted { get; set; }
    }

    public class BookmarkInfoData
    {
        public string GroupName { get; set; }   // Bookmark Group Name of current document
        public string Author { get; set; }      // Bookmark creator
        public string Owner { get; set; }      // Bookmark owner
        public string CurUser { get; set; }     // Current user login id     
        public int Status { get; set; }         // user annotation plan status
        public bool SharedBookmark { get; set; }
        public bool Reconciled { get; set; }    // only return when it's true
        public bool Migrated { get; set; }      // only return when it's true
        public long BookmarkKey { get; set; }   // bookmark key
        public long DocumentKey { get; set; }   // Key of the document on which bookmark is being created       
        public string Title { get; set; }       // Bookmark Text                      
        public int Color { get; set; }          // Bookmark Color In Decimal
        public int Style { get; set; }          // Highlight style No
        public int Magnification { get; set; }  // destination page magnification type Read from LogiView.ini File
        public int NamedDestMagnification { get; set; }  // destination page magnification type  Read from LogiView.ini File

        public string NamedDest { get; set; }   // Named Destination in Destination Document. If this is present destination page is ignored

        public int ExternalOpenInType { get; set; } // Destination document's open in user settings, used for open in phase control        
        public int PageJustification { get; set; }
        public int ActionType { get; set; }                                // Type of Action
        public string DestFile { get; set; }                               // Dest File <-- If Same as Source THen ""        
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int DestPage { get; set; }                                  // Destination Page
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Zoom { get; set; }
        public FixedRect ZoomRect { get; set; }
        public int Expanded { get; set; }
        /// <summary>
        /// used when the documnet is linked to CTD outline
        /// </summary>
        public int LevelIndent { get; set; }
        public double SortOrder { get; set; }
        public long ParentBookmarkKey { get; set; }
        public int Deleted { get; set; }                                    // to indicate whether this bookmark has been deleted or not

        public int HistoryAction { get; set; }
        public int HistoryActionItem { get; set; }                          // Which Item is affected
        public string HistoryDescription { get; set; }                      // Description ("": don't add description)

        //Added for LM8.2 requirements
        public string Keyword { get; set; }
        public string AppType { get; set; }  //added for LM8.2 for app type as Composer/TOC/TocAndMap etc.

        public DmsInfo SourceDoc { get; set; }
        public DmsInfo DestDoc { get; set; }
    }

    public class BookmarkInfoDataEx: BookmarkInfoData
    {
        public int ParentIndex { get; set; }  // Index in returned bookmark array.
    }

    public class DestBookmarkInfo
    {
        public string Title { get; set; }
        public BookmarkProperties Property;
        public DmsInfo DmsInfo { get; set; }
    }

    public class BookmarkKeyMap
    {
        public Int64 OldKey { get; set; }
        public Int64 NewKey { get; set; }
    }

    public class ConfigModel
    {
        public Boolean Status { get; set; }
        public string Value { get; set; }
    }

    public class VersionRendition
    {
        public string Version { get; set; }
        public string Rendition { get; set; }
    }

    public class DmsVlmInfo: DmsInfoBase
    {
    }

    public class DmsVlmDoc
    {
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string InitialID { get; set; }
        public string Version { get; set; }
        public string ContentType { get; set; }
        public string ObjectID { get; set; }
        public string ReferencePath { get; set; }
        public string FileName { get; set; }
        public int IsPrimaryRendition { get; set; }
        public int PageCount { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }

        public DmsVlmDoc() {

        }

        /// <summary>
        /// Copies rendition details. ContentType, IsPrimaryRendition and PageCount are read before
        /// the guarded block, so any exception there reaches the caller. PageCount.Value throws if
        /// the page count has no value.
        /// </summary>
        public DmsVlmDoc(IDmsRendition dmsRendition)
        {
            // A null rendition leaves every field at its default: null strings and zero counts.
            if (dmsRendition == null)
                return;

            this.ContentType = dmsRendition.ContentType;
            this.IsPrimaryRendition = dmsRendition.DataModel.IsPrimaryRendition;
            this.PageCount = (int)dmsRendition.PageCount.Value;

            //try to handle the files that were checked as primary but the files are deleted!
            try
            {
                this.Dms = dmsRendition.Dms;
                this.Volume = dmsRendition.Volume;
                this.InitialID = dmsRendition.InitialID;
                this.Version = dmsRendition.VersionLabel;

                // ObjectID takes the rendition's InitialID, so it always equals InitialID here.
                this.ObjectID = dmsRendition.InitialID;
                this.ReferencePath = dmsRendition.ReferencePath;
                this.FileName = dmsRendition.FullName;
            }
            catch
            {

            }
        }

        /// <summary>
        /// A null or empty input returns the current local time, not null, so callers cannot tell a
        /// missing date from "now". Non-empty text goes through DateTime.Parse with the current
        /// culture and throws FormatException if it cannot be read.
        /// </summary>
        public DateTime? GetDateTime(string date)
        {
            return !string.IsNullOrEmpty(date) ? DateTime.Parse(date) : DateTime.Now;
        }
    }

    public class HistoryInfo
    {
        public int Index { get; set; }
        public long ContentsKey { get; set; }
        public string ContentType { get; set; }
        public long DocumentKey { get; set; }
        public string Action { get; set; }
        public int ChangedItem { get; set; }
        public string User { get; set; }
        public DateTime ActionDateTime { get; set; }
        public string Description { get; set; }
        public string AppCategory { get; set; }
    }


    #region "HyperLinkInfoData.cs"

    public class HyperLinkBase
    {
        public string GroupName { get; set; }        // Link GroupName of current document
        public string Author { get; set; }           // Link Author
        public string Owner { get; set; }            // Link Owner
        public string CurUser { get; set; }          // Login User Name        
        public string AppType { get; set; }			// App Category in DB

        public bool ReadOnly { get; set; }            // Read Only indicates whether current user can update the link
        public bool SharedLink { get; set; } // true: another user's link converted
        public int Status { get; set; }         // 8-bit field, contains 0 - 7 bit positional properties that represents whether link is unchanged, new, modified, deleted, visible, restored, attached to document, or locked by current user 
        public bool IsDeleted { get; set; }           // Indicates whether link is deleted
        public bool IsReconciled { get; set; }        // TRUE if Link is reconciled - only return when it's true    
        public bool IsMigrated { get; set; }         // TRUE if the link is migrated - only return when it's true 
        
        //Links 8.1 Search by Keyword  07Jan2014
        public string Keyword { get; set; }

        public long HyperlinkKey { get; set; }        // Key of link in wfDocHyperlink table
        public long DocumentKey { get; set; }         // Document Key of source document; Call "DMSGetDocumentInfoByLink" to get document information         
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int SourcePage { get; set; }        // Order (Index) of Source page
        public FixedRect LinkRect { get; set; }       // Link Position on page; rectangle area of the link with coordinates scaled at 75dpi
        
        public int Width { get; set; }               // Width of the link      
        public int Highlight { get; set; }           // TRUE if highlight is on
        public int Style { get; set; }               // Style of highlight 
        public int Color { get; set; }               // Color of highlight

        public int ActionType { get; set; }          // Destination Action Type; See ActionType comment of ActionInfo
        public string DestFile { get; set; }          // Empty if destination file is current document        
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int DestPage { get; set; }          // Destination Page Number
        public string NamedDest { get; set; }         // Named Destination Position - when magnification = TRS_FIXED_NAMED; Otherwise empty        
        public int Magnification { get; set; }       // TRS Magnification type; See LOG_MAGNIFICATION_TYPE

        //LM8.2 Added new parameters to determine application to launch for link, 
        //Parameters could not be properly received by the callee methods 
        public int ExternalOpenInType { get; set; } // Destination document's open In Window user settings          
       
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Zoom { get; set; }              // Zoom value; If Magnification = TRS_FITB, this value indicates width that should fit in window
        public FixedRect ZoomRect { get; set; }       // ZoomRect when magnification = LOG_FIXED_REC

        //LM9.0.2, EQ319632,
        public string LinkWord { get; set; }       // added to fetch actual string to identify link on doc, currently used for magnification mapping (CID:540012-Navigation/CTD) 
                                                   //for EQ518188
        public int DestPageType { get; set; }
		
		//Added for EQ : CID:557893
        public string BookmarkTitle { get; set; } 		
		public long DestDocKey { get; set; }
    }

    public class HyperLinkInfoData: HyperLinkBase
    {
        public int HandlingType { get; set; }        // Link Handling Type : 0 (View), 1 (Exchange), 2 (Restore) //hides this from the implementation as the implementation needs this in the LMHyperlinkInfo structure. 
        public int ChangedItem { get; set; }         // Which Item is affected : 1:position, 2:width, 3:color, 4:style, 5:word, 6:action  // should be set by C++ API in "TrsCreateHyperLinkEx" and "TrsModifyHyperLinkEx"
        public string HistoryDescription { get; set; }       // Description of link action

        public DmsInfo SourceDoc { get; set; }
        public DmsInfo DestDoc { get; set; }

        /// <summary>
        /// Checks whether this link points where actionInfo points. The action type must match
        /// first. For GOTO and GOTO_REMOTE the magnification must also match, and then the
        /// destination is compared: by named destination or by page. FILE_NAME compares file names,
        /// and URL or any other action matches on type alone.
        /// </summary>
        public bool IsSameAction(ActionInfo actionInfo)
        {
            // A type mismatch ends the check, so the switch below only sees actions whose type
            // matches.
            if (actionInfo.Action != ActionType)
                return false;
            
            // magnification will not be set for FileName or URL
            if (actionInfo.Action == TRS_ACTION_TYPE.TRS_GOTO || actionInfo.Action == TRS_ACTION_TYPE.TRS_GOTO_REMOTE)
            {
                // Exact match required. A link with a different magnification is a different
                // action even if the page is the same.
                if (actionInfo.ActionProperties.Magnification != Magnification)
                    return false;

                // zoom, zoomRect will not be set when magnification = LOG_NAMED
                if (actionInfo.ActionProperties.Magnification != LOG_MAGNIFICATION_TYPE.LOG_NAMED)
                {
                    // Zoom and each ZoomRect edge may differ by up to 2 units. For example, zoom
                    // 100 against 102 matches, but 100 against 103 does not. Both ZoomRect objects
                    // are dereferenced here, so neither may be null for a non-named GOTO.
                    if (!(Math.Abs(actionInfo.Zoom - Zoom) <= 2 &&
                        Math.Abs(actionInfo.ZoomRect.Left - ZoomRect.Left) <= 2 &&
                        Math.Abs(actionInfo.ZoomRect.Top - ZoomRect.Top) <= 2 &&
                        Math.Abs(actionInfo.ZoomRect.Right - ZoomRect.Right) <= 2 &&
                        Math.Abs(actionInfo.ZoomRect.Bottom - ZoomRect.Bottom) <= 2))
                        return false;
                }
            }

            switch (actionInfo.Action)
            {
                case TRS_ACTION_TYPE.TRS_GOTO:
                case TRS_ACTION_TYPE.TRS_GOTO_REMOTE:
                    // Magnification Type			
                    if (Magnification == LOG_MAGNIFICATION_TYPE.LOG_NAMED)
                    {
                        // Named destinations are compared ignoring case, so "Intro" matches
                        // "INTRO". The page number is not looked at in this branch.
                        if (String.Compare(actionInfo.NamedDestination, NamedDest, true) == 0)
                            return true;
                    }
                    else
                    {
                        // The page is compared only when the magnification is not LOG_NAMED.
                        if (actionInfo.DestPage == DestPage)		// Page Number
                            return true;
                    }

                    // A destination mismatch falls through to the final return false.
                    break;

                case TRS_ACTION_TYPE.TRS_FILE_NAME:
                    // Destination files are compared ignoring case. Null on both sides also
                    // compares equal.
                    if (String.Compare(actionInfo.DestFile, DestFile, true) == 0)
                        return true;
                    break;
                // Any URL link of matching type counts as the same action; the URL text itself is
                // not compared.
                case TRS_ACTION_TYPE.TRS_URL:
                    // added for Keyword Search Notes
                    return true;

                // Action types not listed above match on type alone.
                default:
                    return true;
            }
            return false;
        }
    }
    #endregion

    public class LinkAttributes
    {
        public string Author { get; set; }
        public string OWner { get; set; }
        public string CurUser { get; set; }
        public Boolean ReadOnly { get; set; }
        public Boolean SharedLink { get; set; }
        public Boolean Deleted { get; set; }
        public int Action { get; set; }
        public int ChangedItem { get; set; }
        public int Status { get; set; }
        public int AppType { get; set; }
        public Int64 DestDocKey { get; set; }
        public String Keyword { get; set; }
        public String Description { get; set; }
    }

    public class LinkKeyword
    {
        public string Keyword { get; set; }
        public Int32 LinkCount { get; set; }
        public string DestFile { get; set; }        
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int DestPage { get; set; }
        public string NamedDestination { get; set; }
        public string Bookmark { get; set; }
        public string Action { get; set; }  //TRS_ACTION_TYPE
        public string LineType { get; set; }
        public string HighlightStyle { get; set; }	//TRS_HIGH_LIGHT_STYLE
        public string LineStyle { get; set; }		//TRS_LINE_STYLE
        public decimal Color { get; set; }			//RGB
        public string Magnification { get; set; }	//TRS_MAGNIFICATION_TYPE
        public string OpenIn { get; set; }  //TRS_OPEN_IN_WINDOW
        public string CaseSensitive { get; set; }	//TRS_CASE_SENSITIVE
        public string UseWildcard { get; set; }	//TRS_USE_WILD_CARD
        public string WholeWordOnly { get; set; }	//TRS_WHOLE_WORD_ONLY
        public string SamePage { get; set; }		//TRS_SAME_PAGE_ONLY
        public string Check { get; set; }			//TRS_SEARCH_CHECK
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string InitialID { get; set; }
        public string FileID { get; set; }
        public string ContentType { get; set; }
        public string Version { get; set; }
        public string PageOption { get; set; }	//TRS_PAGE_OPTION
        public string Zoom { get; set; }
        public string DestRectLeft { get; set; }
        public string DestRectTop { get; set; }
        public string DestRectRight { get; set; }
        public string DestRectBottom { get; set; }
        public string DestLeafNodeKey { get; set; }
        public Boolean ValidFilePath { get; set; }
    }

    public class LMBookmarkInfo
    {
        public string GroupName { get; set; }   // Bookmark Group Name of current document
        public string Author { get; set; }      // Bookmark creator 
        public string Owner { get; set; }       // Bookmark owner
        public string CurUser { get; set; }     // Current user login id
        public Int32 SharedBookmark { get; set; }
        public Int32 Status { get; set; }        // user annotation plan status
        public Int32 Reconciled { get; set; }   // only return when it's true
        public Int32 Migrate { get; set; }      // only return when it's true
        public Int64 BookmarkKey { get; set; }    // bookmark key
        public Int64 DocumentKey { get; set; }   // Key of the document on which bookmark is being created      
        public string Title { get; set; }       // Bookmark Text
        public Int32 Color { get; set; }       // Bookmark Color In Decimal
        public Int32 Style { get; set; }        // Highlight style No
        public Int32 Magnification { get; set; }  // destination page magnification type Read from LogiView.ini File
        public Int32 NamedDestMagnification { get; set; }  // destination page magnification type  Read from LogiView.ini File
        public string NamedDest { get; set; }   // Named Destination in Destination Document. If this is present destination page is ignored
        public Int32 OpenInWindow { get; set; }    // Destination document's open in user settings, used for open in phase control
        public Int32 PageJustification { get; set; }
        public Int32 ActionType { get; set; }                                // Type of Action
        public Int64 DestDocKey { get; set; }
        public string DestFile { get; set; }                               // Dest File <-- If Same as Source THen ""
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int DestPage { get; set; }                                  // Destination Page
        [JsonConverter(typeof(JsonConverterFixed))]
        public int Zoom { get; set; }
        public FixedRect ZoomRect { get; set; }
        public Int32 IsOpen { get; set; }
        public Int32 LevelIndent { get; set; }
       
        public Double SortOrder { get; set; }
        public Int64 ParentKey { get; set; }
        public Int32 Deleted { get; set; }        // to indicate whether this bookmark has been deleted or not
        public Int32 HistoryAction { get; set; }
        public Int32 HistoryActionItem { get; set; }                          // Which Item is affected
        //Added for LM8.2 requirements
        public string Keyword { get; set; }
        public string AppType { get; set; }  //added for LM8.2 for app type as Composer/TOC/TocAndMap etc.

        public string HistoryDescrition { get; set; }

        public LMDmsDocument SrcDoc { get; set; }
        public string SourceDocApplicationName { get; set; }
        public string SourceDocApplicationKey { get; set; }
        public string SourceDocSubmissionNumber { get; set; }
        public string SourceDocSubmissionKey { get; set; }
        public string SourceDocBookmarkGroupName { get; set; }
        public LMDmsDocument DestDoc { get; set; }
        public string DestDocApplicationName { get; set; }
        public string DestDocApplicationKey { get; set; }
        public string DestDocSubmissionNumber { get; set; }
        public string DestDocSubmissionKey { get; set; }
        public string DestDocBookmarkGroupName { get; set; }
    }

    public class LMContentHistory
    {
        public Int64 ContentKey { get; set; }
        public Int64 DocumentKey { get; set; }
        public string UserId { get; set; }
        public Int32 Action { get; set; }
        public Int32 ActionItem { get; set; }
        public Int32 ContentType { get; set; }
        public string AppCategory { get; set; }
        public string Description { get; set; }
        public string ActionDataTime { get; set; }

        public LMContentHistory()
        {
        }

        /// <summary>
        /// Builds a history row from a hyperlink. The content type is always Hyperlink, and the
        /// timestamp is left empty for the storage layer to fill.
        /// </summary>
        public LMContentHistory(LMHyperlinkInfo info)
        {
            ContentKey = info.HyperlinkKey;
            DocumentKey = info.DocumentKey;
            UserId = info.CurUser;
            Action = info.Action;
            ActionItem = info.ActionItem;
            ContentType = Convert.ToInt32(LMContentType.Hyperlink);
            AppCategory = info.AppCategory;
            Description = info.HistoryDescription;
            ActionDataTime = string.Empty;
        }

        /// <summary>
        /// Builds one history row for a whole set of annotations. ContentType 3 marks annotations,
        /// and ActionItem -1 means no single item. A non-empty takeOwnerShipOwnerString takes
        /// priority over the sign of annotKey.
        /// </summary>
        public LMContentHistory(long annotKey, long documentKey, string takeOwnerShipOwnerString, string user, string owner, string appCategory)
        {
            ContentKey = annotKey;
            DocumentKey = documentKey;
            UserId = user;
            // Priority order: ownership transfer gives 1011, then a negative annotKey gives 1001
            // (add), otherwise 1002 (update). Action and Description must follow the same order so
            // the code and the text agree.
            if (!string.IsNullOrEmpty(takeOwnerShipOwnerString))
                Action = 1011;
            else if (annotKey < 0)
                Action = 1001;
            else
                Action = 1002;

            ActionItem = -1;
            ContentType = 3;
            AppCategory = appCategory;
            // The owner name is inserted as-is. A null owner concatenates as an empty name, giving
            // ''.
            if (!string.IsNullOrEmpty(takeOwnerShipOwnerString))
                Description = "Takes the ownership of the annotations created by '" + takeOwnerShipOwnerString + "'.";
            else if (annotKey < 0)
                Description = "Added a set of annotations created by '" + owner + "'.";
            else
                Description = "Updated a set of annotations whose owner is '" + owner + "'.";

            ActionDataTime = string.Empty;
        }

        /// <summary>
        /// Overwrites this instance's fields and returns the same object, so calling it on a shared
        /// instance changes that instance too.
        /// </summary>
        public LMContentHistory GetAnnotDeleteScript(long annotKey, long documentKey, string user, string appCategory, bool isFromSave)
        {
            Action = 1003;
            ActionItem = -1;
            ContentKey = annotKey;
            ContentType = 3;
            DocumentKey = documentKey;
            AppCategory = appCategory;
            UserId = user;
            // isFromSave only changes the wording. Action 1003 and the other fields are the same
            // either way.
            if (isFromSave)
                Description = "Deletes all annotations created by '" + user + "' as Save Annotation is performed with no annotation available.";
            else
                Description = "Deletes all annotations created by '" + user + "'.";
            ActionDataTime = string.Empty;
            return this;
        }

        /// <summary>
        /// Overwrites this instance and returns it. ContentKey and DocumentKey are -1 because the
        /// row describes the move between two FileIDs, not one content item.
        /// </summary>
        public LMContentHistory GetAnnotMigrateScript(string prevObjectID, string curObjectID, string user, string appCategory)
        {
            Action = 1004;
            ActionItem = -1;
            ContentKey = -1;
            ContentType = 3;
            DocumentKey = -1;
            AppCategory = appCategory;
            // The FileIDs are inserted as given. Null IDs concatenate as empty text.
            Description = "Migrates annotations of the user '" + user + "' from FileID " + prevObjectID + " to FileID " + curObjectID + ".";
            UserId = user;
            return this;
        }

        /// <summary>
        /// Same as the FileID overload, but the caller supplies the whole description text.
        /// </summary>
        public LMContentHistory GetAnnotMigrateScript(string migrateMsg, string user, string appCategory)
        {
            Action = 1004;
            ActionItem = -1;
            ContentKey = -1;
            ContentType = 3;
            DocumentKey = -1;
            AppCategory = appCategory;
            Description = migrateMsg;
            UserId = user;
            return this;
        }
    }
    
    public class LMDmsConfig
    {
        public Int64 DmsRenditionKey { get; set; }
        public string ApplicationName { get; set; }
        public string UserID { get; set; }
        public string ValueName { get; set; }
        public string StringValue { get; set; }
        public string ActionDate { get; set; }
    }

    public class LMDmsDocument : DmsVlmInfo
    {
        public string ObjectId { get; set; }
        public string RefPath { get; set; }
        public string FileName { get; set; }
        public int IsPrimaryRendition { get; set; }
        public int PageCount { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public Int64 LeafNodeKey { get; set; }
        public Int64 ApplicationKey { get; set; }
        public int SubmissionNumber { get; set; }
        public Int64 SubmissionKey { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// Maps a DmsInfo to an LMDmsDocument. A null input returns a new document whose strings
        /// are still null and numbers zero, not empty strings.
        /// </summary>
        public static LMDmsDocument FromDmsInfo(DmsInfo dmsInfo)
        {
            var doc = new LMDmsDocument();
            if (dmsInfo == null) return doc;

            // Turns null into "" so the copied identity and path fields are never null once
            // dmsInfo is present.
            Func<string, string> PreventNull = (input) =>
            {
                return string.IsNullOrEmpty(input) ? string.Empty : input;
            };

            doc.Dms = PreventNull(dmsInfo.Dms);
            doc.Volume = PreventNull(dmsInfo.Volume);
            doc.InitialId = PreventNull(dmsInfo.InitialId);
            // FileId is stored under ObjectId.
            doc.ObjectId = PreventNull(dmsInfo.FileId);
            doc.Version = PreventNull(dmsInfo.Version);
            doc.ContentType = PreventNull(dmsInfo.ContentType);
            doc.RefPath = PreventNull(dmsInfo.ReferencePath);
            doc.FileName = PreventNull(dmsInfo.FileName);

            // Numbers and dates are copied unchanged. The dates are not normalised and may stay
            // null.
            doc.IsPrimaryRendition = dmsInfo.IsPrimaryRendition;
            doc.PageCount = dmsInfo.PageCount;
            doc.CreatedDate = dmsInfo.CreatedDate;
            doc.ModifiedDate = dmsInfo.ModifiedDate;
            // Only LeafNodeKey is copied from the tree fields. ApplicationKey, SubmissionNumber,
            // SubmissionKey and GroupName keep their defaults.
            doc.LeafNodeKey = dmsInfo.LeafNodeKey;
            return doc;
        }
    }

    public class LMDocState
    {
        public long DocumentKey { get; set; }
        public long ContentKey { get; set; }
        public string User { get; set; }
        public string DocumentName { get; set; }
        public string ActionDateTime { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }		
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string FileName { get; set; }	
        public string ApplicationName { get; set; }
    }

    public class LMHyperlinkInfo
    {
        public string GroupName { get; set; }        // Link GroupName of current document
        public string Author { get; set; }           // Link Author
        public string Owner { get; set; }            // Link Owner
        public string CurUser { get; set; }          // Login User Name
        public string AppCategory { get; set; }             // App Category in DB		
        public int ReadOnly { get; set; }            // Read Only indicates whether current user can update the link
        public Int32 SharedLink { get; set; } // true: another user's link converted
        public int Status { get; set; }         // 8-bit field, contains 0 - 7 bit positional properties that represents whether link is unchanged, new, modified, deleted, visible, restored, attached to document, or locked by current user 
        public int Deleted { get; set; }            // Indicates whether link is deleted
        public int HandlingType { get; set; }        // Link Handling Type : 0 (View), 1 (Exchange), 2 (Restore) //hides this from the implementation as the implementation needs this in the LMHyperlinkInfo structure.
        public int ChangedItem { get; set; }         // Which Item is affected : 1:position, 2:width, 3:color, 4:style, 5:word, 6:action  // should be set by C++ API in "TrsCreateHyperLinkEx" and "TrsModifyHyperLinkEx"
        public Int32 IsReconciled { get; set; }        // TRUE if Link is reconciled - only return when it's true    
        public Int32 IsMigrate { get; set; }         // TRUE if the link is migrated - only return when it's true 
        public Int32 Action { get; set; }
        public Int32 ActionItem { get; set; }
        public string HistoryDescription { get; set; }       // Description of link action

        //Added for LM 8.2 requirements
        public string Keyword { get; set; }
        
        public Int64 HyperlinkKey { get; set; }       // Key of link in wfDocHyperlink table
        public Int64 DocumentKey { get; set; }        // Document Key of source document; Call "DMSGetDocumentInfoByLink" to get document information         
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public int SourcePage { get; set; }        // Order (Index) of Source page
        public FixedRect LinkRect { get; set; }      // Link Position on page; rectangle area of the link with coordinates scaled at 75dpi        
        public Int32 Width { get; set; }              // Width of the link      
        public Int32 Highlight { get; set; }          // TRUE if highlight is on
        public Int32 Style { get; set; }            // Style of highlight
        public Int32 Color { get; set; }              // Color of highlight
        public Int32 ActionType { get; set; }        // Destination Action Type; See ActionType comment of ActionInfo
        public string DestFile { get; set; }          // Empty if destination file is current document
        public Int64 DestDocKey { get; set; }
        [JsonConverter(typeof(JsonConverterPageNumber))]
        public Int32 DestPage { get; set; }        // Destination Page
        public string NamedDest { get; set; }         // Named Destination Position - when magnification = TRS_FIXED_NAMED; Otherwise empty
        public Int32 Magnification { get; set; }      // TRS Magnification type; See LOG_MAGNIFICATION_TYPE

        //LM8.2 Added new parameters to determine application to launch for link,
        //Parameters could not be properly received by the callee methods
        public Int32 OpenInWindow { get; set; } // destination document's open in window user settings       
        [JsonConverter(typeof(JsonConverterFixed))]
        public Int32 Zoom { get; set; }             // Zoom value; If Magnification = TRS_FITB, this value indicates width that should fit in window
        public FixedRect ZoomRect { get; set; }       // ZoomRect when magnification = LOG_FIXED_REC

        //LM9.0.2, EQ319632,
        public string LinkWord { get; set; }		// added to fetch actual string to identify link on doc, currently used for magnification mapping (CID:540012-Navigation/CTD)
        public Int32 DestPageType { get; set; }	//for EQ518188

        //for LM changes
        public string BookTitle { get; set; }

        public LMDmsDocument SourceDoc { get; set; }
        public string SourceDocSubmissionKey { get; set; }
        public string SourceDocLinkGroupName { get; set; }       

        public LMDmsDocument DestDoc { get; set; }
    }

    public class LMObjectTree
    {
        public Int64 ObjectKey { get; set; }
        public Int64 ParentKey { get; set; }
        public Int32 ParentType { get; set; }
        public string ParentName { get; set; }
        public Int64 ChildKey { get; set; }
        public Int32 ChildType { get; set; }
        public string ChildName { get; set; }
        public string Info { get; set; }
        public Int32 ObjectStatus { get; set; }
        public Int32 IsDeleted { get; set; }
    }

    public class LMPasswordSetting
    {
        public string ConfigName { get; set; }
        public string ValueForMinPW { get; set; }
        public string ValueForMaxPW { get; set; }
        public string ValueForPWExpire { get; set; }
        public string ValueForCombineAlphaNum { get; set; }
        public string ValueForPrevPassword { get; set; }
        public string ValueForConsecutiveFail { get; set; }
        public int SettingNum { get; set; }
    }

    /// <summary>
    /// Points to a row by its index in a DataRowCollection. The index is only meaningful for that
    /// collection.
    /// </summary>
    public class LMRecordMapItem
    {
        public int index;
        public DataRowCollection coll;
    }

    public class LMUserGroupInfo
    {
        public Int64 UserKey { get; set; }		    // wfUser.UserKey	
        public Int32 Type { get; set; }		        // wfUser.UserType	
        public string UserName { get; set; }	    // wfUser.UserName	
        public string Description { get; set; }     // wfUser.Description	
        public Int32 IsSystem { get; set; }	        // wfUser.IsSystem	
        public string Password { get; set; }       // wfUser.PW	
        public Int32 Status { get; set; }           // ignore	
        public string Firstname { get; set; }       // wfUser.Firstname	
        public string MiddleInitial { get; set; }   // wfUser.MI	
        public string Lastname { get; set; }        // wfUser.LastName	
        public string Email { get; set; }           // wfUser.Email	
        public DateTime LastLogonDate { get; set; }   // wfUser.LastLogonDate	
        public DateTime PasswdChangeDate { get; set; }// wfUser.PasswordChangeDate	
        public string Domain { get; set; }          // wfUser.Domain	
        public Int64 Privilege { get; set; }       // User.Privilege	
        public Int32 UserCategory { get; set; }	     // wfUser.UserCategory	
        public Int32 IsDeleted { get; set; }         // ignore	
        public Int32 ProductID { get; set; }         // wfUser.ProductID	
        public Int64 WorkUserKey { get; set; }     // NEW FIELD !!! wfUser.WorkingUserKey (or zero)	
    }

    public class LMUserHistoryInfo
    {
        public string UserID { get; set; }
        public string GroupName { get; set; }
        public string ActionDateTime { get; set; }
        public string Description { get; set; }
        public Int64 UserKey { get; set; }
        public Int32 ActionCode { get; set; }
    }

    public class LMUserMapping
    {
        public Int64 UserMappingKey { get; set; }   // primary key	
        public Int64 UserKey { get; set; }          // FK wfUser	
        public string CurrentUser { get; set; }	    // mapping from	
        public string TargetUser { get; set; }	    // mapping to	
        public string DMS { get; set; }		        // optional	
        public string Volume { get; set; }          // optional	
        public string MappedUserName { get; set; }  // user login name of mapped user	
        public string Password { get; set; }        // optional	
    }
    public class MigrateBookmarkModel
    {
        public DmsInfo DmsInfo { get; set; }
        public DmsInfo PreDmsInfo { get; set; }
        public Int64 PrevSrcDocVerKey { get; set; }
        public string BookmarkGroupName { get; set; }
        public string CurUserID { get; set; }
        public Int32 MigrateGroupType { get; set; }
        public Int32 AppType { get; set; }
        public bool UpdateDestDocKey { get; set; }
        public bool CreateBookmark { get; set; }
        public Int64 NewDocumentKey { get; set; }
    }
    public class MigrateLinkModel
    {
        public DmsInfo DmsInfo { get; set; }
        public DmsInfo PreDmsInfo { get; set; }
        public Int64 PrevSrcDocVerKey { get; set; }
        public string LinkGroupName { get; set; }
        public string CurUserID { get; set; }
        public Int32 MigrateGroupType { get; set; }
        public Int32 AppType { get; set; }
        public bool UpdateDestDocKey { get; set; }
        public Boolean CreateVirtualLink { get; set; }
        public Int64 NewDocumentKey { get; set; }
        public Int64 LinkCount { get; set; }
        public Int32 SrcNumPages { get; set; }
        public string StreamId { get; set; }
        /// <summary>
        /// Starts as a new instance with all flags false and AdjustType 0, so callers can read it
        /// without a null check unless it is set to null explicitly.
        /// </summary>
        public AdjustLinkLocation AdjustLinkOption { get; set; } = new AdjustLinkLocation();
        public Boolean DiscardGeneric { get; set; }
        public Boolean DiscardSpecific { get; set; }
    }


}
