/*
 * Converts bookmark, hyperlink and document records between the view-side models (DmsInfo,
 * BookmarkInfoData, SavingHyperLink) and the LM-prefixed types of the Logic layer. Bookmarks and
 * document info convert in both directions; hyperlinks convert one way. Each converter builds or
 * fills its target field by field. Bool flags become 1/0 integers going one way and come back
 * through ToBoolean the other way, and null or empty strings become string.Empty through
 * EnsureNotNull or an equivalent local lambda. The bookmark converters always rebuild nested
 * source and destination documents as new objects. Every method is static, no state is kept, and
 * one small check tests whether a type or path names PDF.
 */
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System;

namespace VELTATIA.TRS.Common.PDF.Vlm.Helpers
{
    public class Functions
    {
        /// <summary>
        /// Returns true when the text after the last dot, or the whole trimmed text if there is no
        /// dot, equals "pdf". Example: "report.PDF " is trimmed to "report.PDF", cut to "PDF", and
        /// matches only when ignoreCase is true; "pdf" alone also matches. typeOrPath must not be
        /// null, since TrimEnd is called on it directly.
        /// </summary>
        public static bool IsPdfContentType(string typeOrPath, bool ignoreCase = false)
        {
            string o = typeOrPath.TrimEnd();

            int fpIndex = o.LastIndexOf('.');
            if (fpIndex > -1)
            {
                o = o.Substring(fpIndex + 1);
            }

            // string.Compare with a bool flag uses the current culture's comparison rules; zero
            // means the two strings are equal.
            return (string.Compare(o, "pdf", ignoreCase) == 0);
        }

        /// <summary>
        /// Copies an LMDmsDocument into a new DmsInfo, mapping ObjectId to FileId and RefPath to
        /// ReferencePath. dmsDocu must not be null, and strings are copied without any null
        /// replacement.
        /// </summary>
        public static DmsInfo TransStructDmsInfoDocument(LMDmsDocument dmsDocu)
        {
            DmsInfo dms = new DmsInfo();
            dms.Dms = dmsDocu.Dms;
            dms.Volume = dmsDocu.Volume;
            dms.InitialId = dmsDocu.InitialId;
            dms.FileId = dmsDocu.ObjectId;
            dms.Version = dmsDocu.Version;
            dms.ContentType = dmsDocu.ContentType;
            dms.ReferencePath = dmsDocu.RefPath;
            dms.FileName = dmsDocu.FileName;
            dms.IsPrimaryRendition = dmsDocu.IsPrimaryRendition;
            dms.PageCount = dmsDocu.PageCount;
            dms.CreatedDate = dmsDocu.CreatedDate;
            dms.ModifiedDate = dmsDocu.ModifiedDate;
            dms.LeafNodeKey = dmsDocu.LeafNodeKey;
            // DmsInfo holds these two keys as strings, so they are converted with ToString; the
            // reverse converter below does not carry them back onto LMDmsDocument.
            dms.ApplicationKey = dmsDocu.ApplicationKey.ToString();
            dms.SubmissionKey = dmsDocu.SubmissionKey.ToString();
            return dms;
        }
        /// <summary>
        /// Builds an LMDmsDocument from a DmsInfo, the reverse direction of
        /// TransStructDmsInfoDocument. A null dmsInfo yields a default-constructed LMDmsDocument
        /// rather than null, which lets TransHyperLinkModelToLMHyperlinkInfo assign SourceDoc and
        /// DestDoc unconditionally. The ?? operator replaces only null, so an empty string passes
        /// through unchanged; GroupName is copied as is.
        /// </summary>
        public static LMDmsDocument TransStructDmsDocument2DmsInfo(DmsInfo dmsInfo)
        {
            LMDmsDocument dmsDocu;
            if (dmsInfo == null)
            {
                dmsDocu = new LMDmsDocument();
            }
            else
            {
                dmsDocu = new LMDmsDocument()
                {
                    Dms = dmsInfo.Dms ?? string.Empty,
                    Volume = dmsInfo.Volume ?? string.Empty,
                    InitialId = dmsInfo.InitialId ?? string.Empty,
                    ObjectId = dmsInfo.FileId ?? string.Empty,
                    Version = dmsInfo.Version ?? string.Empty,
                    ContentType = dmsInfo.ContentType ?? string.Empty,
                    RefPath = dmsInfo.ReferencePath ?? string.Empty,
                    FileName = dmsInfo.FileName ?? string.Empty,
                    IsPrimaryRendition = dmsInfo.IsPrimaryRendition,
                    PageCount = dmsInfo.PageCount,
                    CreatedDate = dmsInfo.CreatedDate,
                    ModifiedDate = dmsInfo.ModifiedDate,
                    LeafNodeKey = dmsInfo.LeafNodeKey,
                    GroupName = dmsInfo.GroupName
                };
            }
            return dmsDocu;
        }

        /// <summary>
        /// Fills an existing LMBookmarkInfo in place from a BookmarkInfoData and returns true; if
        /// either argument is null it changes nothing and returns false. Strings go through the
        /// local empty helper, bool flags become 1 or 0, and the remaining fields are copied
        /// directly, some under new names (ExternalOpenInType to OpenInWindow, Expanded to IsOpen,
        /// ParentBookmarkKey to ParentKey).
        /// </summary>
        public static bool TransStructBookmarkInfo(LMBookmarkInfo lmBookmarkInfo, BookmarkInfoData bookmarkInfoData)
        {
            if (lmBookmarkInfo == null || bookmarkInfoData == null)
            {
                return false;
            }

            // Same rule as EnsureNotNull: null and "" both become string.Empty, and any other
            // string is returned unchanged.
            Func<string, string> empty = (string input) =>
            {
                return string.IsNullOrEmpty(input) ? string.Empty : input;
            };

            lmBookmarkInfo.GroupName = empty(bookmarkInfoData.GroupName);
            lmBookmarkInfo.Author = empty(bookmarkInfoData.Author);
            lmBookmarkInfo.Owner = empty(bookmarkInfoData.Owner);
            lmBookmarkInfo.CurUser = empty(bookmarkInfoData.CurUser);
            lmBookmarkInfo.Status = bookmarkInfoData.Status;
            // The LM side stores these flags as integers, 1 for true and 0 for false;
            // TransStructLMBookmark reads them back with ToBoolean, where only 1 counts as true.
            lmBookmarkInfo.SharedBookmark = bookmarkInfoData.SharedBookmark ? 1 : 0;
            lmBookmarkInfo.Reconciled = bookmarkInfoData.Reconciled ? 1 : 0;
            lmBookmarkInfo.Migrate = bookmarkInfoData.Migrated ? 1 : 0;
            lmBookmarkInfo.BookmarkKey = bookmarkInfoData.BookmarkKey;
            lmBookmarkInfo.DocumentKey = bookmarkInfoData.DocumentKey;
            lmBookmarkInfo.Title = empty(bookmarkInfoData.Title);
            lmBookmarkInfo.Color = bookmarkInfoData.Color;
            lmBookmarkInfo.Style = bookmarkInfoData.Style;
            lmBookmarkInfo.Magnification = bookmarkInfoData.Magnification;
            lmBookmarkInfo.NamedDest = empty(bookmarkInfoData.NamedDest);
            lmBookmarkInfo.OpenInWindow = bookmarkInfoData.ExternalOpenInType;
            lmBookmarkInfo.PageJustification = bookmarkInfoData.PageJustification;
            lmBookmarkInfo.ActionType = bookmarkInfoData.ActionType;
            // The destination document key comes from the nested DestDoc; with no DestDoc it is 0.
            lmBookmarkInfo.DestDocKey = (bookmarkInfoData.DestDoc != null) ? bookmarkInfoData.DestDoc.DocumentKey : 0L;
            lmBookmarkInfo.DestFile = empty(bookmarkInfoData.DestFile);
            lmBookmarkInfo.DestPage = bookmarkInfoData.DestPage;
            lmBookmarkInfo.Zoom = bookmarkInfoData.Zoom;
            lmBookmarkInfo.ZoomRect = bookmarkInfoData.ZoomRect;
            lmBookmarkInfo.IsOpen = bookmarkInfoData.Expanded;
            lmBookmarkInfo.LevelIndent = bookmarkInfoData.LevelIndent;
            lmBookmarkInfo.SortOrder = bookmarkInfoData.SortOrder;
            lmBookmarkInfo.ParentKey = bookmarkInfoData.ParentBookmarkKey;
            lmBookmarkInfo.Deleted = bookmarkInfoData.Deleted;
            lmBookmarkInfo.HistoryAction = bookmarkInfoData.HistoryAction;
            lmBookmarkInfo.HistoryActionItem = bookmarkInfoData.HistoryActionItem;
            lmBookmarkInfo.HistoryDescrition = empty(bookmarkInfoData.HistoryDescription);
            lmBookmarkInfo.Keyword = empty(bookmarkInfoData.Keyword);
            lmBookmarkInfo.AppType = empty(bookmarkInfoData.AppType);
            // SrcDoc is always replaced with a new LMDmsDocument, even when SourceDoc is null. In
            // that case ?. yields null, empty turns it into string.Empty, and the numeric fields
            // fall back to 0. Any SrcDoc already on the target is discarded.
            lmBookmarkInfo.SrcDoc = new LMDmsDocument()
            {
                Dms = empty(bookmarkInfoData.SourceDoc?.Dms),
                Volume = empty(bookmarkInfoData.SourceDoc?.Volume),
                InitialId = empty(bookmarkInfoData.SourceDoc?.InitialId),
                ObjectId = empty(bookmarkInfoData.SourceDoc?.FileId),
                Version = empty(bookmarkInfoData.SourceDoc?.Version),
                ContentType = empty(bookmarkInfoData.SourceDoc?.ContentType),
                RefPath = empty(bookmarkInfoData.SourceDoc?.ReferencePath),
                FileName = empty(bookmarkInfoData.SourceDoc?.FileName),
                IsPrimaryRendition = (bookmarkInfoData.SourceDoc != null) ? bookmarkInfoData.SourceDoc.IsPrimaryRendition : 0,
                PageCount = (bookmarkInfoData.SourceDoc != null) ? bookmarkInfoData.SourceDoc.PageCount : 0,
                CreatedDate = empty(bookmarkInfoData.SourceDoc?.CreatedDate),
                ModifiedDate = empty(bookmarkInfoData.SourceDoc?.ModifiedDate),
                LeafNodeKey = (bookmarkInfoData.SourceDoc != null) ? bookmarkInfoData.SourceDoc.LeafNodeKey : 0L,
            };
            // These parts of the source document are kept as flat fields on the bookmark rather
            // than on SrcDoc; TransStructLMBookmark folds them back onto its SourceDoc.
            lmBookmarkInfo.SourceDocApplicationName = empty(bookmarkInfoData.SourceDoc?.ApplicationName);
            lmBookmarkInfo.SourceDocApplicationKey = empty(bookmarkInfoData.SourceDoc?.ApplicationKey);
            lmBookmarkInfo.SourceDocSubmissionNumber = empty(bookmarkInfoData.SourceDoc?.SubmissionNumber);
            lmBookmarkInfo.SourceDocSubmissionKey = empty(bookmarkInfoData.SourceDoc?.SubmissionKey);
            lmBookmarkInfo.SourceDocBookmarkGroupName = empty(bookmarkInfoData.SourceDoc?.GroupName);

            // Built the same way as SrcDoc, so DestDoc is never null once this method returns
            // true.
            lmBookmarkInfo.DestDoc = new LMDmsDocument()
            {
                Dms = empty(bookmarkInfoData.DestDoc?.Dms),
                Volume = empty(bookmarkInfoData.DestDoc?.Volume),
                InitialId = empty(bookmarkInfoData.DestDoc?.InitialId),
                ObjectId = empty(bookmarkInfoData.DestDoc?.FileId),
                Version = empty(bookmarkInfoData.DestDoc?.Version),
                ContentType = empty(bookmarkInfoData.DestDoc?.ContentType),
                RefPath = empty(bookmarkInfoData.DestDoc?.ReferencePath),
                FileName = empty(bookmarkInfoData.DestDoc?.FileName),
                IsPrimaryRendition = (bookmarkInfoData.DestDoc != null) ? bookmarkInfoData.DestDoc.IsPrimaryRendition : 0,
                PageCount = (bookmarkInfoData.DestDoc != null) ? bookmarkInfoData.DestDoc.PageCount : 0,
                CreatedDate = empty(bookmarkInfoData.DestDoc?.CreatedDate),
                ModifiedDate = empty(bookmarkInfoData.DestDoc?.ModifiedDate),
                LeafNodeKey = (bookmarkInfoData.DestDoc != null) ? bookmarkInfoData.DestDoc.LeafNodeKey : 0L,
            };
            // Flat destination-side counterparts of the SourceDoc* fields above.
            lmBookmarkInfo.DestDocApplicationName = empty(bookmarkInfoData.DestDoc?.ApplicationName);
            lmBookmarkInfo.DestDocApplicationKey = empty(bookmarkInfoData.DestDoc?.ApplicationKey);
            lmBookmarkInfo.DestDocSubmissionNumber = empty(bookmarkInfoData.DestDoc?.SubmissionNumber);
            lmBookmarkInfo.DestDocSubmissionKey = empty(bookmarkInfoData.DestDoc?.SubmissionKey);
            lmBookmarkInfo.DestDocBookmarkGroupName = empty(bookmarkInfoData.DestDoc?.GroupName);
            return true;
        }
        /// <summary>
        /// Runs the basic conversion first. When dms is given, it then overwrites most SrcDoc
        /// fields with values from dms, so the source document reflects dms rather than
        /// bookmarkInfoData.SourceDoc. These copies bypass the empty helper, so a null string in
        /// dms stays null on SrcDoc. PageCount is not overwritten and keeps the value taken from
        /// SourceDoc. Both other arguments need to be non-null when dms is given, because the
        /// writes below rely on the first call having created SrcDoc.
        /// </summary>
        public static void TransStructBookmarkInfo(LMBookmarkInfo lmBookmarkInfo, BookmarkInfoData bookmarkInfoData, DmsInfo dms)
        {
            TransStructBookmarkInfo(lmBookmarkInfo, bookmarkInfoData);
            if (dms == null) return;

            lmBookmarkInfo.SrcDoc.Dms = dms.Dms;
            lmBookmarkInfo.SrcDoc.Volume = dms.Volume;
            lmBookmarkInfo.SrcDoc.InitialId = dms.InitialId;
            lmBookmarkInfo.SrcDoc.ObjectId = dms.FileId;
            lmBookmarkInfo.SrcDoc.Version = dms.Version;
            lmBookmarkInfo.SrcDoc.ContentType = dms.ContentType;
            lmBookmarkInfo.SrcDoc.RefPath = dms.ReferencePath;
            lmBookmarkInfo.SrcDoc.FileName = dms.FileName;
            lmBookmarkInfo.SrcDoc.IsPrimaryRendition = dms.IsPrimaryRendition;
            lmBookmarkInfo.SrcDoc.CreatedDate = dms.CreatedDate;
            lmBookmarkInfo.SrcDoc.ModifiedDate = dms.ModifiedDate;
            lmBookmarkInfo.SrcDoc.LeafNodeKey = dms.LeafNodeKey;
            // Uses the bookmark's own GroupName, copied raw, in place of the group name the first
            // call took from SourceDoc.
            lmBookmarkInfo.SourceDocBookmarkGroupName = bookmarkInfoData.GroupName;
        }

        /// <summary>
        /// Creates the target and fills it. Because the bool result is ignored, a null bmInfo
        /// yields a default LMBookmarkInfo rather than null.
        /// </summary>
        public static LMBookmarkInfo TransStructBookmarkInfo(BookmarkInfoData bmInfo)
        {
            LMBookmarkInfo lmInfo = new LMBookmarkInfo();
            TransStructBookmarkInfo(lmInfo, bmInfo);
            return lmInfo;
        }

        /// <summary>
        /// Replaces null string fields of an existing hyperlink with string.Empty in place,
        /// including the nested SourceDoc and DestDoc; a null argument is ignored. Only the listed
        /// fields are touched, and non-string fields keep their values.
        /// </summary>
        public static void EnsureHyperlinkNotNull(LMHyperlinkInfo lmHyperlinkInfo)
        {
            if (lmHyperlinkInfo == null)
            {
                return;
            }

            lmHyperlinkInfo.GroupName = EnsureNotNull(lmHyperlinkInfo.GroupName);
            lmHyperlinkInfo.Author = EnsureNotNull(lmHyperlinkInfo.Author);
            lmHyperlinkInfo.Owner = EnsureNotNull(lmHyperlinkInfo.Owner);
            lmHyperlinkInfo.CurUser = EnsureNotNull(lmHyperlinkInfo.CurUser);
            lmHyperlinkInfo.AppCategory = EnsureNotNull(lmHyperlinkInfo.AppCategory);
            lmHyperlinkInfo.HistoryDescription = EnsureNotNull(lmHyperlinkInfo.HistoryDescription);
            lmHyperlinkInfo.Keyword = EnsureNotNull(lmHyperlinkInfo.Keyword);
            lmHyperlinkInfo.DestFile = EnsureNotNull(lmHyperlinkInfo.DestFile);
            lmHyperlinkInfo.NamedDest = EnsureNotNull(lmHyperlinkInfo.NamedDest);
            lmHyperlinkInfo.LinkWord = EnsureNotNull(lmHyperlinkInfo.LinkWord);
            lmHyperlinkInfo.BookTitle = EnsureNotNull(lmHyperlinkInfo.BookTitle);

            // EnsureLMDmsDocumentNotNull checks for null itself, so a missing SourceDoc or DestDoc
            // is skipped, not created.
            EnsureLMDmsDocumentNotNull(lmHyperlinkInfo.SourceDoc);

            lmHyperlinkInfo.SourceDocSubmissionKey = EnsureNotNull(lmHyperlinkInfo.SourceDocSubmissionKey);
            lmHyperlinkInfo.SourceDocLinkGroupName = EnsureNotNull(lmHyperlinkInfo.SourceDocLinkGroupName);

            EnsureLMDmsDocumentNotNull(lmHyperlinkInfo.DestDoc);
        }

        /// <summary>
        /// Normalizes only ObjectId, RefPath, FileName and the two dates; other strings such as
        /// Dms, Volume or Version are left as they are.
        /// </summary>
        public static void EnsureLMDmsDocumentNotNull(LMDmsDocument lmDmsDocument)
        {
            if (lmDmsDocument == null)
            {
                return;
            }

            lmDmsDocument.ObjectId = EnsureNotNull(lmDmsDocument.ObjectId);
            lmDmsDocument.RefPath = EnsureNotNull(lmDmsDocument.RefPath);
            lmDmsDocument.FileName = EnsureNotNull(lmDmsDocument.FileName);
            lmDmsDocument.CreatedDate = EnsureNotNull(lmDmsDocument.CreatedDate);
            lmDmsDocument.ModifiedDate = EnsureNotNull(lmDmsDocument.ModifiedDate);
        }

        /// <summary>
        /// Builds a new LMHyperlinkInfo from a SavingHyperLink; hyperlink must not be null. Strings
        /// pass through EnsureNotNull, bool flags become 1 or 0, and the rest is copied directly,
        /// with renames such as AppType to AppCategory, BookmarkTitle to BookTitle, ChangedItem to
        /// ActionItem and ExternalOpenInType to OpenInWindow.
        /// </summary>
        public static LMHyperlinkInfo TransHyperLinkModelToLMHyperlinkInfo(SavingHyperLink hyperlink)
        {
            LMHyperlinkInfo lMHyperlinkInfo = new LMHyperlinkInfo();
            lMHyperlinkInfo.GroupName = EnsureNotNull(hyperlink.GroupName);
            lMHyperlinkInfo.Author = EnsureNotNull(hyperlink.Author);
            lMHyperlinkInfo.Owner = EnsureNotNull(hyperlink.Owner);
            lMHyperlinkInfo.CurUser = EnsureNotNull(hyperlink.CurUser);
            lMHyperlinkInfo.AppCategory = EnsureNotNull(hyperlink.AppType);
            lMHyperlinkInfo.ReadOnly = (hyperlink.ReadOnly ? 1 : 0);
            lMHyperlinkInfo.SharedLink = (hyperlink.SharedLink ? 1 : 0);
            lMHyperlinkInfo.Status = hyperlink.Status;
            lMHyperlinkInfo.Deleted = (hyperlink.IsDeleted ? 1 : 0);
            lMHyperlinkInfo.IsReconciled = (hyperlink.IsReconciled ? 1 : 0);
            lMHyperlinkInfo.IsMigrate = (hyperlink.IsMigrated ? 1 : 0);
            lMHyperlinkInfo.Keyword = EnsureNotNull(hyperlink.Keyword);
            lMHyperlinkInfo.HyperlinkKey = hyperlink.HyperlinkKey;
            lMHyperlinkInfo.DocumentKey = hyperlink.DocumentKey;
            lMHyperlinkInfo.SourcePage = hyperlink.SourcePage;
            lMHyperlinkInfo.LinkRect = hyperlink.LinkRect;
            lMHyperlinkInfo.Width = hyperlink.Width;
            lMHyperlinkInfo.Highlight = hyperlink.Highlight;
            lMHyperlinkInfo.Style = hyperlink.Style;
            lMHyperlinkInfo.Color = hyperlink.Color;
            lMHyperlinkInfo.ActionType = hyperlink.ActionType;
            lMHyperlinkInfo.DestFile = EnsureNotNull(hyperlink.DestFile);
            lMHyperlinkInfo.DestDocKey = hyperlink.DestDocKey;
            lMHyperlinkInfo.DestPage = hyperlink.DestPage;
            lMHyperlinkInfo.NamedDest = EnsureNotNull(hyperlink.NamedDest);
            lMHyperlinkInfo.Magnification = hyperlink.Magnification;
            lMHyperlinkInfo.OpenInWindow = hyperlink.ExternalOpenInType;
            lMHyperlinkInfo.Zoom = hyperlink.Zoom;
            lMHyperlinkInfo.ZoomRect = hyperlink.ZoomRect;
            lMHyperlinkInfo.LinkWord = EnsureNotNull(hyperlink.LinkWord);
            lMHyperlinkInfo.DestPageType = hyperlink.DestPageType;
            lMHyperlinkInfo.BookTitle = EnsureNotNull(hyperlink.BookmarkTitle);
            lMHyperlinkInfo.ActionItem = hyperlink.ChangedItem;
            // HistoryDescription is copied without EnsureNotNull and may stay null;
            // EnsureHyperlinkNotNull replaces it with string.Empty when run on the result.
            lMHyperlinkInfo.HistoryDescription = hyperlink.HistoryDescription;
            lMHyperlinkInfo.HandlingType = hyperlink.HandlingType;
            lMHyperlinkInfo.SourceDocSubmissionKey = EnsureNotNull(hyperlink.SourceDocSubmissionKey);
            // Reuses the already normalized GroupName, so this line has to stay after the
            // GroupName assignment above.
            lMHyperlinkInfo.SourceDocLinkGroupName = lMHyperlinkInfo.GroupName;
            // A null SourceDoc or DestDoc still becomes a default LMDmsDocument, so both nested
            // documents are always set on the result.
            lMHyperlinkInfo.SourceDoc = Functions.TransStructDmsDocument2DmsInfo(hyperlink.SourceDoc);
            lMHyperlinkInfo.DestDoc = Functions.TransStructDmsDocument2DmsInfo(hyperlink.DestDoc);
            return lMHyperlinkInfo;
        }

        /// <summary>
        /// Converts an LMBookmarkInfo back into a new BookmarkInfoDataEx, the reverse of
        /// TransStructBookmarkInfo; a null input returns null. Flags pass through ToBoolean,
        /// strings through the local empty helper, and NamedDestMagnification is carried across
        /// too. SourceDoc and DestDoc are always created and get empty strings and zeros when the
        /// nested LM document is null.
        /// </summary>
        public static BookmarkInfoDataEx TransStructLMBookmark(LMBookmarkInfo lmBookmarkInfo)
        {
            if (lmBookmarkInfo == null)
            {
                return null;
            }

            BookmarkInfoDataEx bookmarkInfoData = new BookmarkInfoDataEx();
            Func<string, string> empty = (string input) =>
            {
                return string.IsNullOrEmpty(input) ? string.Empty : input;
            };
            bookmarkInfoData.GroupName = empty(lmBookmarkInfo.GroupName);
            bookmarkInfoData.Author = empty(lmBookmarkInfo.Author);
            bookmarkInfoData.Owner = empty(lmBookmarkInfo.Owner);
            bookmarkInfoData.CurUser = empty(lmBookmarkInfo.CurUser);
            bookmarkInfoData.Status = lmBookmarkInfo.Status;
            bookmarkInfoData.SharedBookmark = ToBoolean(lmBookmarkInfo.SharedBookmark);
            bookmarkInfoData.Reconciled = ToBoolean(lmBookmarkInfo.Reconciled);
            bookmarkInfoData.Migrated = ToBoolean(lmBookmarkInfo.Migrate);
            bookmarkInfoData.BookmarkKey = lmBookmarkInfo.BookmarkKey;
            bookmarkInfoData.DocumentKey = lmBookmarkInfo.DocumentKey;
            bookmarkInfoData.Title = empty(lmBookmarkInfo.Title);
            bookmarkInfoData.Color = lmBookmarkInfo.Color;
            bookmarkInfoData.Style = lmBookmarkInfo.Style;
            bookmarkInfoData.Magnification = lmBookmarkInfo.Magnification;
            bookmarkInfoData.NamedDestMagnification = lmBookmarkInfo.NamedDestMagnification;
            bookmarkInfoData.NamedDest = empty(lmBookmarkInfo.NamedDest);
            bookmarkInfoData.ExternalOpenInType = lmBookmarkInfo.OpenInWindow;
            bookmarkInfoData.PageJustification = lmBookmarkInfo.PageJustification;
            bookmarkInfoData.ActionType = lmBookmarkInfo.ActionType;
            bookmarkInfoData.DestFile = empty(lmBookmarkInfo.DestFile);
            bookmarkInfoData.DestPage = lmBookmarkInfo.DestPage;
            bookmarkInfoData.Zoom = lmBookmarkInfo.Zoom;
            bookmarkInfoData.ZoomRect = lmBookmarkInfo.ZoomRect;
            bookmarkInfoData.Expanded = lmBookmarkInfo.IsOpen;
            bookmarkInfoData.LevelIndent = lmBookmarkInfo.LevelIndent;
            bookmarkInfoData.SortOrder = lmBookmarkInfo.SortOrder;
            bookmarkInfoData.ParentBookmarkKey = lmBookmarkInfo.ParentKey;
            bookmarkInfoData.Deleted = lmBookmarkInfo.Deleted;
            bookmarkInfoData.HistoryAction = lmBookmarkInfo.HistoryAction;
            bookmarkInfoData.HistoryActionItem = lmBookmarkInfo.HistoryActionItem;
            bookmarkInfoData.HistoryDescription = empty(lmBookmarkInfo.HistoryDescrition);
            bookmarkInfoData.Keyword = empty(lmBookmarkInfo.Keyword);
            bookmarkInfoData.AppType = empty(lmBookmarkInfo.AppType);
            bookmarkInfoData.DestDoc = new DmsInfo()
            {
                Dms = empty(lmBookmarkInfo.DestDoc?.Dms),
                Volume = empty(lmBookmarkInfo.DestDoc?.Volume),
                InitialId = empty(lmBookmarkInfo.DestDoc?.InitialId),
                FileId = empty(lmBookmarkInfo.DestDoc?.ObjectId),
                Version = empty(lmBookmarkInfo.DestDoc?.Version),
                ContentType = empty(lmBookmarkInfo.DestDoc?.ContentType),
                ReferencePath = empty(lmBookmarkInfo.DestDoc?.RefPath),
                FileName = empty(lmBookmarkInfo.DestDoc?.FileName),
                IsPrimaryRendition = (lmBookmarkInfo.DestDoc != null) ? lmBookmarkInfo.DestDoc.IsPrimaryRendition : 0,
                PageCount = (lmBookmarkInfo.DestDoc != null) ? lmBookmarkInfo.DestDoc.PageCount : 0,
                CreatedDate = empty(lmBookmarkInfo.DestDoc?.CreatedDate),
                ModifiedDate = empty(lmBookmarkInfo.DestDoc?.ModifiedDate),
                LeafNodeKey = (lmBookmarkInfo.DestDoc != null) ? lmBookmarkInfo.DestDoc.LeafNodeKey : 0L,
            };
            bookmarkInfoData.DestDoc.ApplicationName = empty(lmBookmarkInfo.DestDocApplicationName);
            bookmarkInfoData.DestDoc.ApplicationKey = empty(lmBookmarkInfo.DestDocApplicationKey);
            bookmarkInfoData.DestDoc.SubmissionNumber = empty(lmBookmarkInfo.DestDocSubmissionNumber);
            bookmarkInfoData.DestDoc.SubmissionKey = empty(lmBookmarkInfo.DestDocSubmissionKey);
            bookmarkInfoData.DestDoc.GroupName = empty(lmBookmarkInfo.DestDocBookmarkGroupName);
            // The forward conversion took DestDocKey from DestDoc.DocumentKey, so it is restored
            // onto DestDoc here; SourceDoc gets no DocumentKey.
            bookmarkInfoData.DestDoc.DocumentKey = lmBookmarkInfo.DestDocKey;

            bookmarkInfoData.SourceDoc = new DmsInfo()
            {
                Dms = empty(lmBookmarkInfo.SrcDoc?.Dms),
                Volume = empty(lmBookmarkInfo.SrcDoc?.Volume),
                InitialId = empty(lmBookmarkInfo.SrcDoc?.InitialId),
                FileId = empty(lmBookmarkInfo.SrcDoc?.ObjectId),
                Version = empty(lmBookmarkInfo.SrcDoc?.Version),
                ContentType = empty(lmBookmarkInfo.SrcDoc?.ContentType),
                ReferencePath = empty(lmBookmarkInfo.SrcDoc?.RefPath),
                FileName = empty(lmBookmarkInfo.SrcDoc?.FileName),
                IsPrimaryRendition = (lmBookmarkInfo.SrcDoc != null) ? lmBookmarkInfo.SrcDoc.IsPrimaryRendition : 0,
                PageCount = (lmBookmarkInfo.SrcDoc != null) ? lmBookmarkInfo.SrcDoc.PageCount : 0,
                CreatedDate = empty(lmBookmarkInfo.SrcDoc?.CreatedDate),
                ModifiedDate = empty(lmBookmarkInfo.SrcDoc?.ModifiedDate),
                LeafNodeKey = (lmBookmarkInfo.SrcDoc != null) ? lmBookmarkInfo.SrcDoc.LeafNodeKey : 0L,
            };
            // Folds the flat SourceDoc* fields back onto the nested DmsInfo, in the same way as
            // for DestDoc above.
            bookmarkInfoData.SourceDoc.ApplicationName = empty(lmBookmarkInfo.SourceDocApplicationName);
            bookmarkInfoData.SourceDoc.ApplicationKey = empty(lmBookmarkInfo.SourceDocApplicationKey);
            bookmarkInfoData.SourceDoc.SubmissionNumber = empty(lmBookmarkInfo.SourceDocSubmissionNumber);
            bookmarkInfoData.SourceDoc.SubmissionKey = empty(lmBookmarkInfo.SourceDocSubmissionKey);
            bookmarkInfoData.SourceDoc.GroupName = empty(lmBookmarkInfo.SourceDocBookmarkGroupName);
            return bookmarkInfoData;
        }

        /// <summary>
        /// Only exactly 1 counts as true; 0, 2 and -1 all give false.
        /// </summary>
        private static bool ToBoolean(int value)
        {
            return value == 1 ? true : false;
        }

        /// <summary>
        /// Null and "" both return string.Empty; any other string, including whitespace, is
        /// returned unchanged.
        /// </summary>
        internal static string EnsureNotNull(string input)
        {
            return string.IsNullOrEmpty(input) ? string.Empty : input;
        }
    }
}
