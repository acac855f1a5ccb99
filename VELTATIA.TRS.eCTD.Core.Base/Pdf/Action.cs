/*
 * Checks one PDF link action, taken from a bookmark or an annotation, and reports what it finds to
 * a logger and to optional validation statistics. Validate is the entry point. It first reports
 * unknown or unsupported action types. Internal GoTo actions are checked against the page range of
 * the current document. GoToR and Launch actions have their file specification, path form and
 * target file checked. Values read from the action are cached on first use: the type, the target
 * path, the opened destination document, its page count and the log arguments. Later checks
 * therefore reuse whatever the first check computed.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface.Pdf;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Unity;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Base.Pdf
{
    public sealed class Action
    {
        #region Members

        private readonly ILog _log = log4net.LogManager.GetLogger(typeof(Action));
        private readonly IConfigurationSettings _settings = null;
        private readonly IAction _action = null;
        private readonly Document _document = null;
        private readonly IFile _file = null;
        private readonly object _source = null;
        private readonly DocumentType _documentType = null;
        /// <summary>
        /// Optional; every use checks for null first, and a counter is only raised when its
        /// matching option flag is on.
        /// </summary>
        private readonly PdfValidationStatistic _pdfValidationStatistic = null;

        /// <summary>
        /// int.MaxValue marks "not read yet", so the destination page count is read only once.
        /// </summary>
        private int _destinationPageCount = int.MaxValue;
        /// <summary>
        /// Opened lazily by DestinationDocument and then reused by the page-number and page-count
        /// checks.
        /// </summary>
        private CachedDocument _destinationDocument;
        private IFilePath _targetPath = null;
        private ActionType _type = null;
        /// <summary>
        /// Built once by Arguments and then shared by every log entry this action writes.
        /// </summary>
        private INameValueItem[] _arguments = null;

        #endregion

        public Action(IConfigurationSettings settings, IAction action, Document document, IFile file, object source, DocumentType documentType, PdfValidationStatistic pdfValidationStatistic)
        {
            this._settings = settings;
            _action = action;
            _document = document;
            _file = file;
            _source = source;
            _documentType = documentType;
            _pdfValidationStatistic = pdfValidationStatistic;
        }
        #region Properties

        /// <summary>
        /// Unity fills these properties by property injection. They must be set before Validate
        /// runs, because every check builds its messages through LogMessages() and
        /// DestinationDocument calls CreateCachedDocument().
        /// </summary>
        [Dependency]
        public Func<CachedDocument> CreateCachedDocument { get; set; }

        [Dependency]
        public Func<ILogMessages> LogMessages { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// An action that is itself invalid produces only one warning and no further checks.
        /// Otherwise the unknown-type report and the type check run first, and the target checks
        /// run only for a recognised subtype.
        /// </summary>
        internal void Validate(ILogger logger, Action<ILogEntry> addArguments)
        {
            if (!_action.IsValid)
            {
                ILogEntry entry = new LogEntry(new LogMessage("Pdf.Action.Invalid"));

                entry.AddArgument("File Name", _file.FullName);

                logger.Warn(entry);
            }
            else
            {
                ValidateUnknownActionType(logger);

                ValidateType(logger);

                // Stops here for unknown subtypes, so the switch below only sees parsed values.
                if (!Type.IsValid)
                    return;

                // GoToE and any other recognised subtype get no target checks.
                switch (Type.Value)
                {
                    case Values.GoTo:
                        ValidateGoTo(logger, addArguments);
                        break;
                    case Values.GoToR:
                    case Values.Launch:
                        ValidateBackslash(logger);
                        ValidatePathRooted(logger);
                        ValidateTarget(logger);
                        break;
                }
            }
        }

        /// <summary>
        /// Warns for any parsed value outside the five listed here, naming the file and the raw
        /// action type text.
        /// </summary>
        private void ValidateType(ILogger logger)
        {
            switch (Type.Value)
            {
                case Values.Unknown:
                case Values.GoTo:
                case Values.GoToR:
                case Values.Launch:
                case Values.GoToE:
                    break;
                default:
                    ILogEntry entry = new LogEntry(new LogMessage("Pdf.Action.Invalid"));

                    entry.AddArgument("File Name", _file.FullName);
                    entry.AddArgument("Action Type", Type.ToString());

                    logger.Warn(entry);
                    break;
            }
        }

        /// <summary>
        /// Type is never null here because the Type property creates it on first access. The
        /// condition is therefore true for an unknown or undefined subtype.
        /// </summary>
        private void ValidateUnknownActionType(ILogger logger)
        {
            if (!(Type != null && Type.Value != Values.Unknown && Enum.IsDefined(typeof(Values), Type.Value)))
            {
                // The dictionary is used only to drop the "Document Type" item from the shared
                // arguments before logging.
                var uniqueArguments = Arguments.ToDictionary(t => t.Name, t => t);
                uniqueArguments.Remove("Document Type");
                var argumentsFilteredOutDocType = uniqueArguments.Select(t => t.Value).ToArray();

                if (_source is IBookmark)
                {
                    if (_source is IBookmark bookmark)
                    {
                        ILogEntry entry = new LogEntry(LogMessages().PdfUnknownAction);
                        entry.AddArguments(argumentsFilteredOutDocType);
                        logger.Error(entry);
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForUnknownActionBookmarks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.BmkUnknownAction);
                        }
                    }
                }
                else if (_source is Annotation)
                {
                    Annotation annotation = (Annotation)_source;
                    // Annotations that use a named destination are not reported as unknown
                    // actions.
                    if (annotation != null && !IsNamedDest)
                    {
                        ILogEntry entry = new LogEntry(LogMessages().PdfUnknownAction);
                        entry.AddArguments(argumentsFilteredOutDocType);
                        logger.Error(entry);
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForUnknownActionHyperlinks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.LnkUnknownAction);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Destination, Location and FileSpec swallow any exception from the action, log it at
        /// debug level, and return null.
        /// </summary>
        public string Destination
        {
            get { try { return _action.Destination; } catch (Exception exception) { _log.Debug("Can't get the Destination.", exception); } return null; }
        }

        private string Location
        {
            get { try { return _action.Location; } catch (Exception exception) { _log.Debug("Can't get the Location.", exception); } return null; }
        }

        private string FileSpec
        {
            get { try { return _action.FileSpec; } catch (Exception exception) { _log.Debug("Can't get the FileSpec.", exception); } return null; }
        }

        /// <summary>
        /// Returns a 1-based page number. On any failure it sets exception and returns
        /// int.MaxValue, which callers treat as out of range.
        /// </summary>
        public int GetDestinationPageNumber(Document document, out Exception exception)
        {
            try
            {
                exception = null;
                string destination = Destination;
                // A named destination is resolved through the destination document. An empty
                // destination means page 1. A numeric destination is taken as 0-based: "4" gives
                // page 5.
                return IsNamedDest ? DestinationDocument.GetPageNumber(destination, document) + 1 : StringHelper.IsNullOrEmpty(destination, true) ? 1 : int.Parse(destination) + 1;
            }
            catch (Exception e) { exception = e; }
            return int.MaxValue;
        }

        /// <summary>
        /// Opens the destination document on first call if it is not open yet.
        /// </summary>
        public int DestinationPageCount
        {
            get
            {
                if (_destinationPageCount == int.MaxValue)
                    _destinationPageCount = DestinationDocument.PageCount;
                return _destinationPageCount;
            }
        }

        /// <summary>
        /// Reports a GoTo whose page cannot be resolved or falls outside 1..page count. Any
        /// exception is only logged, so Validate continues.
        /// </summary>
        private void ValidateGoTo(ILogger logger, Action<ILogEntry> addArguments)
        {
            try
            {
                string destinationFileName;
                string destinationPage;
                Exception exception = null;
                int destinationPageNumber = GetDestinationPageNumber(_document, out exception);
                if (exception == null)
                {
                    int destinationPageCount = DestinationPageCount;
                    // Example: a 10-page document accepts 1 to 10. A destination of "10" gives 11
                    // and is reported.
                    if (0 < destinationPageNumber && destinationPageNumber <= destinationPageCount)
                        return;
                }
                destinationFileName = _file.FullName;
                destinationPage = Destination;
                // The log shows the computed 1-based page for numeric destinations, and the raw
                // destination text for named ones or when resolving failed.
                if (exception == null && !IsNamedDest)
                    destinationPage = destinationPageNumber.ToString();
                // Bookmarks and annotations with a named destination get BlankLinkInPdf.
                // Annotations with a numeric destination get BrokenLinkInPdf. Both annotation
                // cases count as a broken hyperlink.
                if (_source is IBookmark)
                {
                    if (_source is IBookmark bookmark)
                    {
                        ILogEntry entry = new LogEntry(LogMessages().BlankLinkInPdf);
                        addArguments(entry);
                        entry.AddArgument("Destination Page", destinationPage);
                        logger.Warn(entry);
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForBrokenBookmarks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.BmkDestNotAvailable);
                        }
                    }
                }
                else if (_source is Annotation)
                {
                    Annotation annotation = (Annotation)_source;
                    if (annotation != null && !IsNamedDest)
                    {
                        ILogEntry entry = new LogEntry(LogMessages().BrokenLinkInPdf);
                        addArguments(entry);
                        entry.AddArgument("Destination Page", destinationPage);
                        logger.Warn(entry);
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForBrokenHyperlinks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.LnkDestNotAvailable);
                        }
                    }
                    else if (annotation != null)
                    {
                        ILogEntry entry = new LogEntry(LogMessages().BlankLinkInPdf);
                        addArguments(entry);
                        entry.AddArgument("Destination Page", destinationPage);
                        logger.Warn(entry);
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForBrokenHyperlinks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.LnkDestNotAvailable);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("ValidateGoTo thrown error message " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false if the action throws while reading the flag.
        /// </summary>
        public bool IsNamedDest
        {
            get { try { return _action.HasNamedDest; } catch (Exception exception) { _log.Debug(String.Format("IsNamedDest", exception)); } return false; }
        }
        /// <summary>
        /// GoTo opens the current file, passing the already loaded document. Other types open
        /// TargetPath, which may be null when the action has no location.
        /// </summary>
        public CachedDocument DestinationDocument
        {
                get
                {
                    if (_destinationDocument == null)
                    {
                        CachedDocument cachedDocument = CreateCachedDocument();
                        if (Type.Value == Values.GoTo)
                            _destinationDocument = cachedDocument.Open(_settings, _file.FilePath, _document);
                        else
                            _destinationDocument = cachedDocument.Open(_settings, TargetPath);
                    }
                    return _destinationDocument;
                }
            }

        /// <summary>
        /// Null results are not cached, so an empty location is checked again on every access.
        /// </summary>
        private IFilePath TargetPath
        {
            get
            {
                if (_targetPath == null)
                {
                    string location = Location;
                    bool isLocationNullOrEmpty = StringHelper.IsNullOrEmpty(location,true);
                    if (Type.Value == Values.GoTo)
                    {
                        _targetPath = _file.FilePath;
                    }
                    else
                    {
                        if (isLocationNullOrEmpty) return null;
                        // A rooted location is used as given. A relative one is resolved against
                        // the directory of the file that contains the link.
                        if (Path.IsPathRooted(location))
                            _targetPath = new Dms.FilePath(location, _documentType);
                        else
                        {
                            IDirectoryPath parentPath = _file.Parent.Path;
                            _targetPath = parentPath.Combine(location, true, _documentType);
                        }
                    }
                }
                return _targetPath;
            }
        }

        /// <summary>
        /// Built once from the action's subtype and then reused.
        /// </summary>
        public ActionType Type
        {
            get { if (_type == null) _type = new ActionType(_action); return _type; }
        }

        /// <summary>
        /// Warns about an absolute target location. It counts that location under bookmarks, or
        /// under annotations without a named destination. Exceptions are logged and rethrown to the
        /// caller.
        /// </summary>
        private void ValidatePathRooted(ITrsLogger logger)
        {
            try
            {
                string location = Location;
                if (!Path.IsPathRooted(location))
                    return;

                ILogEntry entry = new LogEntry(LogMessages().AbsolutePathInPdf);
                entry.AddArguments(Arguments);
                logger.Warn(entry);
                if (_source is IBookmark)
                {
                    if (_source is IBookmark bookmark)
                    {

                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForNonRelativeBookmarks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.BmkAbsPath);
                        }
                    }
                }
                else if (_source is Annotation)
                {
                    Annotation annotation = (Annotation)_source;
                    if (annotation != null && !IsNamedDest)
                    {
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForNonRelativeHyperlinks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.LnkAbsPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("ValidatePathRooted thrown error message " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Warns when the file specification contains a backslash. A null or empty specification is
        /// skipped.
        /// </summary>
        public void ValidateBackslash(ITrsLogger logger)
        {
            string fileSpec = FileSpec;
            if (string.IsNullOrEmpty(fileSpec) || fileSpec.IndexOf('\\') < 0)
                return;
            ILogEntry entry = new LogEntry(LogMessages().PdfBackslash);
            entry.AddArguments(Arguments);
            logger.Warn(entry);
        }

        /// <summary>
        /// Does nothing when the logger, the reference name or either working directory is missing.
        /// The reference name is expected already trimmed, lower-cased and normalised by the
        /// caller.
        /// </summary>
        private void ValidateRefOutsideSequenceOrApplication(ITrsLogger logger, string referenceDocumentFullName)
        {
            if (logger == null || string.IsNullOrEmpty(referenceDocumentFullName) || _settings.DmsWorkingApplicationDirectory == null
                || string.IsNullOrEmpty(_settings.DmsWorkingApplicationDirectory.FullName) || _settings.DmsWorkingSubmissionDirectory == null
                || string.IsNullOrEmpty(_settings.DmsWorkingSubmissionDirectory.FullName))
                return;

            string refPath = _settings.DmsWorkingApplicationDirectory.FullName;
            refPath = refPath.Trim().ToLower();
            refPath = refPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            string refSeq = _settings.DmsWorkingSubmissionDirectory.FullName;
            refSeq = refSeq.Trim().ToLower();
            refSeq = refSeq.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            // Warns unless the reference starts with both the application path and the submission
            // path.
            if (!referenceDocumentFullName.StartsWith(refPath) || !referenceDocumentFullName.StartsWith(refSeq))
            {
                ILogEntry entry = new LogEntry(LogMessages().RefOutsideSeqOrApp);
                entry.AddArguments(Arguments);
                logger.Warn(entry);
            }
        }
        /// <summary>
        /// Checks an external target in three stages: a valid path, its location relative to the
        /// parent of the application directory, and then whether the file exists, opens and has the
        /// page. Any exception from these stages is logged as ValidationFailed at fatal level.
        /// </summary>
        private void ValidateTarget(ITrsLogger logger)
        {
            try
            {
                IFilePath targetPath = TargetPath;
                if (targetPath == null || !targetPath.IsValid)
                {
                    ILogEntry entry = new LogEntry(LogMessages().InvalidLinkInPdf);
                    entry.AddArguments(Arguments);
                    logger.Warn(entry);
                    return;
                }

                // Both sides are trimmed, lower-cased and use one separator, so
                // "C:/Work/App/x.pdf" and "c:\work\app\x.pdf" compare equal.
                string parentFullName = _settings.DmsWorkingApplicationDirectory.Parent.FullName;
                parentFullName = parentFullName.Trim().ToLower();
                parentFullName = parentFullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                string targetFullName = targetPath.FullName;
                targetFullName = targetFullName.Trim().ToLower();
                targetFullName = targetFullName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                if (!targetFullName.StartsWith(parentFullName))
                {
                    // When either external-destination option is on, no InvalidLinkInPdf warning
                    // is written. In that case only the option matching the source kind logs an
                    // error and counts.
                    if (_pdfValidationStatistic != null && (_pdfValidationStatistic.StatisticForExternalDestinationBookmarks || _pdfValidationStatistic.StatisticForExternalDestinationHyperlinks))
                    {
                        if (_source is IBookmark)
                        {
                            if (_source is IBookmark bookmark)
                            {
                                if (_pdfValidationStatistic.StatisticForExternalDestinationBookmarks)
                                {
                                    ILogEntry entry = new LogEntry(LogMessages().PdfExternalDestinationBookmark);
                                    entry.AddArguments(Arguments);
                                    logger.Error(entry);
                                    _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.BmkExtDestination);
                                }
                            }
                        }
                        else if (_source is Annotation)
                        {
                            Annotation annotation = (Annotation)_source;
                            if (annotation != null && !IsNamedDest)
                            {
                                if (_pdfValidationStatistic.StatisticForExternalDestinationHyperlinks)
                                {
                                    ILogEntry entry = new LogEntry(LogMessages().PdfExternalDestinationHyperLink);
                                    entry.AddArguments(Arguments);
                                    logger.Error(entry);
                                    _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.LnkExtDestination);
                                }
                            }
                        }
                    }
                    else
                    {
                        ILogEntry entry = new LogEntry(LogMessages().InvalidLinkInPdf);
                        entry.AddArguments(Arguments);
                        logger.Warn(entry);
                    }
                }

                // This runs whether or not the target was outside the parent directory.
                ValidateRefOutsideSequenceOrApplication(logger, targetFullName);
                
                try
                {
                    // Every path that does not return from this block falls through to the
                    // broken-link report below: a missing file, a page outside the range, or an
                    // exception.
                    if (DestinationDocument.Exists)
                    {
                        bool openable = false;
                        ValidateTargetIsOpenable(logger, ref openable);

                        // An unopenable file has already been reported as corrupted, so it is not
                        // reported again as broken.
                        if (!openable)
                        {
                            return;
                        }

                        // Only GoToR has a page to check. A Launch target that opens is accepted.
                        if (Type.Value != Values.GoToR)
                            return;
                        Exception exception = null;
                        int destinationPageNumber = GetDestinationPageNumber(null, out exception);
                        if (exception == null)
                        {
                            int destinationPageCount = DestinationPageCount;
                            if (0 < destinationPageNumber && destinationPageNumber <= destinationPageCount)
                                return;
                        }
                    }
                }
                catch (Exception ex) { _log.Debug("invalid destination", ex); }

                // Reached when the destination file is missing, its page is out of range, or an
                // exception was thrown above.
                ILogEntry badEntry = new LogEntry(LogMessages().BrokenLinkInPdf);
                badEntry.AddArguments(Arguments);
                logger.Warn(badEntry);

                if (_source is IBookmark)
                {
                    if (_source is IBookmark bookmark)
                    {
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForBrokenBookmarks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.BmkDestNotAvailable);
                        }
                    }
                }
                else if (_source is Annotation)
                {
                    Annotation annotation = (Annotation)_source;
                    if (annotation != null && !IsNamedDest)
                    {
                        if (_pdfValidationStatistic != null && _pdfValidationStatistic.StatisticForBrokenHyperlinks)
                        {
                            _pdfValidationStatistic.IncreaseStatisticNumberByOption(StatisticOptions.LnkDestNotAvailable);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var logerr = new LogEntry(LogMessages().ValidationFailed);
                logerr.AddArgument("Validator Name", GetType().FullName);
                logger.Fatal(logerr, ex);
            }
        }

        /// <summary>
        /// Sets openable from the destination document only for GoTo, GoToR and Launch. For other
        /// types it leaves the caller's false unchanged.
        /// </summary>
        private void ValidateTargetIsOpenable(ITrsLogger logger, ref bool openable)
        {
            try
            {
                if (DestinationDocument.Exists)
                {
                    if (Type.Value != Values.GoToR && Type.Value != Values.GoTo && Type.Value != Values.Launch)
                    {
                        return;
                    }

                    openable = DestinationDocument.Openable;
                    if (!openable)
                    {
                        ILogEntry corruptedEntry = null;
                        if (_source is IBookmark)
                        {
                            if (_source is IBookmark bookmark)
                            {
                                corruptedEntry = new LogEntry(LogMessages().PdfReferencedDocumentCorrupted);
                            }
                        }
                        else if (_source is Annotation)
                        {
                            Annotation annotation = (Annotation)_source;
                            if (annotation != null && !IsNamedDest)
                            {
                                corruptedEntry = new LogEntry(LogMessages().PdfReferencedDocumentCorrupted);
                            }
                        }
                        corruptedEntry.AddArguments(Arguments);
                        logger.Warn(corruptedEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("ValidatePathRooted thrown error message " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Built once and cached. If the destination page resolves and lies in range, only the file
        /// name and the bookmark or link text are included. Otherwise target, page, labels,
        /// document type and subtype are added.
        /// </summary>
        public INameValueItem[] Arguments
        {
            get
            {
                if (_arguments == null)
                {
                    System.Collections.ArrayList arguments = new System.Collections.ArrayList();

                    try
                    {
                        arguments.Add(new NameValueItem("File Name", _file.FullName));
                        try
                        {
                            IBookmark bookmark = _source as IBookmark;
                            if (bookmark != null)
                                arguments.Add(new NameValueItem("Bookmark Text", bookmark.Text));
                            else
                            {
                                Annotation annotation = _source as Annotation;
                                // A source that is neither a bookmark nor an annotation adds no
                                // text item.
                                if (annotation == null)
                                { }
                                else
                                    arguments.Add(new NameValueItem("Page Number / Link Text", (annotation.Page.Index + 1).ToString() + " / " + annotation.Text));
                            }
                        }
                        catch (Exception e)
                        {
                            _log.Error("Failed to text argument.", e);
                            arguments.Add(new NameValueItem("Text", "<cannot retrieve>"));
                        }
                        Exception exception = null;
                        // Resolving the page here may open the destination document and read its
                        // page count.
                        int destinationPageNumber = GetDestinationPageNumber(null, out exception);
                        if (exception == null)
                        {
                            int destinationPageCount = DestinationPageCount;
                            if (0 < destinationPageNumber && destinationPageNumber <= destinationPageCount)
                                return _arguments = (INameValueItem[])arguments.ToArray(typeof(NameValueItem));
                        }
                        // Uses the file specification, or the location when the specification is
                        // null.
                        arguments.Add(new NameValueItem("Target File Name", FileSpec ?? Location));
                        // An unresolved page shows as int.MaxValue here.
                        arguments.Add(new NameValueItem("Destination Page", destinationPageNumber.ToString()));
                        arguments.Add(new NameValueItem("Dms Version Labels", (new LabelHelper()).ToString(_file.Labels)));
                        arguments.Add(new NameValueItem("Document Type", _documentType.Value));
                        arguments.Add(new NameValueItem("Sub Type", _action.SubType));
                    }
                    catch (Exception exception)
                    {
                        // Items added before the failure are still kept and cached.
                        _log.Error("Failed to get Arguments", exception);
                    }
                    _arguments = (INameValueItem[])arguments.ToArray(typeof(NameValueItem));
                }
                return _arguments;
            }
        }

        #endregion
    }
}
