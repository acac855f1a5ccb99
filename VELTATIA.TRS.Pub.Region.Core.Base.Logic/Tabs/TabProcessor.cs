/*
 * Builds tab pages from a template document held in a document management system. Initialize runs
 * after construction and picks a branch from _constructorFlag. It downloads the template the
 * current user is mapped to into a uniquely named temp file, opens it in the office application
 * and indexes its shapes in a SortedList keyed by left position. Callers then queue labels with
 * UpdateTabInfo, and GenerateWordTab writes one text box per label into a new document sized by
 * PaperHeight and PaperWidth, copying layout from the indexed shape. CleanUp disposes the document
 * and application, clears the shapes and deletes the temp file through Close.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using Rectangle = System.Drawing.Rectangle;
using System.IO;
using System.Reflection;
using log4net;
using Unity;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Office.Interface.Word;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Office.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
using VELTATIA.TRS.Common.Data.Interface;
using IDocument = VELTATIA.TRS.Common.Office.Interface.Word.IDocument;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tabs
{
    public class TabProcessor : ITabProcessor
    {
        /// <summary>
        /// Set only in Initialize from OfficeAppLoader. Until then it holds the default 0, which
        /// IsSupportOfficeVersion treats as unsupported, so the font, alignment and rectangle
        /// getters return their defaults.
        /// </summary>
        private OfficeType _officeVersion;
        /// <summary>
        /// Path of the temp copy of the template, used through ToString(). It stays null until
        /// Initialize downloads a file; Close then calls ToString on it inside its try block.
        /// </summary>
        private object _localPath = null;
        /// <summary>
        /// Holds one more than the public CurrentPosition: setting CurrentPosition to 2 stores 3,
        /// and reading it returns 2. The initial -1 reads back as -2, so Shape returns null until a
        /// position is set.
        /// </summary>
        private int _currentPosition = -1;
        /// <summary>
        /// Cache for PositionCount; -1 means the count has not been taken from a document yet.
        /// </summary>
        private int _positionCount = -1;
        /// <summary>
        /// Queue of two-element object arrays {label, shape index} filled by UpdateTabInfo. Only
        /// case 2 of Initialize creates it.
        /// </summary>
        private ArrayList _tabList = null;
        private IApp _application = null;
        /// <summary>
        /// Shapes keyed by LeftPosition, so index order is left-to-right order on the template.
        /// Both Shape and GenerateWordTab address shapes by that sorted rank, not by document
        /// order.
        /// </summary>
        private SortedList _shapeCollection;
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _constructorFlag = 0;                   // 0:NOT SET 1:tabRendition is provided 2:job, dmsRnd, tabHeight, tabWidth, logger
        private IJob _job = null;
        private IDmsRendition _dmsRnd = null;
        private double _tabHeight = 0.0;
        private double _tabWidth = 0.0;
        private ILogWriter _logger = null;

        public float PaperHeight { get; set; }
        public float PaperWidth { get; set; }
        /// <summary>
        /// Both OfficeType.UNKNOWN and the unset value 0 count as unsupported, matching the checks
        /// Initialize makes before opening a document.
        /// </summary>
        bool IsSupportOfficeVersion => _officeVersion != OfficeType.UNKNOWN && _officeVersion != 0;
        /// <summary>
        /// Dependencies are injected by the container as factories. They are called only when a
        /// method needs the service, not at construction.
        /// </summary>
        [Dependency]
        public Func<IApp> GetWordApplication { get; set; }
        [Dependency]
        public Func<TrsUser> GetTrsUserService { get; set; }
        [Dependency]
        public Func<IUserMapping> GetUserMappingService { get; set; }
        [Dependency]
        public Func<PubDmsHelper> GetPubDmsHelper { get; set; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Resolved once through GetServiceHelper and cached in _serviceHelper. If the factory was
        /// never injected it returns null, and every member that dereferences it then fails.
        /// </summary>
        public IServiceHelper ServiceHelper 
        {
            get
            {
                if (_serviceHelper == null)
                    if (GetServiceHelper != null)
                        _serviceHelper = GetServiceHelper();

                return _serviceHelper;
            }
        }

        /// <summary>
        /// Parses the configured DB algorithm name into the enum and falls back to
        /// CryptographyAlgorithm.None when parsing fails. GetUserMappingDmsFolder uses it to
        /// re-encrypt a mapped user's password.
        /// </summary>
        public CryptographyAlgorithm EncryptionConfiguration
        {
            get
            {
                return Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm result)
                           ? result
                           : CryptographyAlgorithm.None;
            }
        }

        #region Public Properties

        public IDocument Document { get; set; }

        /// <summary>
        /// Taken once from Document.ShapeCount and cached. If the office version is unsupported or
        /// no document is open, it returns -1 without caching, so a later call tries again.
        /// </summary>
        public int PositionCount
        {
            get
            {
                if (_positionCount != -1) return _positionCount;
                if (!IsSupportOfficeVersion) return _positionCount;

                if (Document != null) _positionCount = Document.ShapeCount;
                return _positionCount;
            }
        }

        /// <summary>
        /// Zero-based from the caller's side; the stored field is offset by one, as shown in the
        /// setter and getter.
        /// </summary>
        public int CurrentPosition
        {
            get
            {
                return (_currentPosition - 1);
            }
            set
            {
                _currentPosition = value + 1;
            }
        }

        /// <summary>
        /// Font size of the shape at CurrentPosition; 0.0 when the office version is unsupported.
        /// </summary>
        public double FontSize
        {
            get
            {
                double inRet = 0.0;
                if (IsSupportOfficeVersion)
                {
                    inRet = Shape.GetTextFont().Size;
                }
                return inRet;
            }
        }

        /// <summary>
        /// Returns the font name of the current shape, then replaces it through the
        /// fontSubstitutionTable configuration section. For example, an entry mapping FontA to
        /// FontB turns FontA into FontB. A missing section, a missing key or a blank value keeps
        /// the original name.
        /// </summary>
        public string FontName
        {
            get
            {
                string inRet = null;
                if (IsSupportOfficeVersion)
                {
                    IShape shape = this.Shape;
                    if (shape != null)
                        inRet = shape.GetTextFont().Name;
                }
                    
                //apply xml font substitution here
                NameValueCollection section = ConfigurationManager.GetSection("fontSubstitutionTable") as NameValueCollection;

                if (section != null)
                {
                    string nfName = section[inRet];
                    // The second argument makes a blank substitution count as empty, so a
                    // whitespace-only config value never replaces a real font name.
                    if(!StringHelper.IsNullOrEmpty(nfName, true))
                    {
                        inRet = nfName;
                    }

                }

                return inRet;
            }
        }

        /// <summary>
        /// Alignment code from the current shape's GetAlignment, or 0 when the office version is
        /// unsupported.
        /// </summary>
        public int Alignment
        {
            get
            {
                int inRet = 0;
                if (IsSupportOfficeVersion)
                {
                    inRet = Shape.GetAlignment();
                }
                else
                    inRet = 0; 

                
                return inRet;
            }
        }

        /// <summary>
        /// X and Y are truncated positions, but width and height are scaled by 10000 before
        /// truncation. For example, a width of 1.25 becomes 12500, so the four fields are not in
        /// one unit. An unsupported office version yields an all-zero rectangle.
        /// </summary>
        public Rectangle ShapeRect
        {
            get
            {
                Rectangle rect;
                rect = new Rectangle();
                if (IsSupportOfficeVersion)
                {
                    IShape shape = this.Shape;
                    rect.X = (int)shape.LeftPosition;
                    rect.Y = (int)shape.TopPosition;
                    rect.Width = (int)(shape.Width * 10000);
                    rect.Height = (int)(shape.Height * 10000);
                }
                return rect;
            }
        }

        /// <summary>
        /// Walks the sorted shape list and counts entries until the count equals CurrentPosition,
        /// so it returns the shape with that left-to-right rank. A negative position or one past
        /// the end returns null. It needs _shapeCollection from Initialize.
        /// </summary>
        public IShape Shape
        {
            get
            {
                int inx = 0;
                IDictionaryEnumerator shapeEnum = _shapeCollection.GetEnumerator();
                while (shapeEnum.MoveNext())
                {
                    if (inx == this.CurrentPosition)
                    {
                        return shapeEnum.Value as IShape;
                    }
                    inx++;
                }

                return null;
            }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Stores what the job branch of Initialize needs: the job for mapping lookup, the tab
        /// rendition, the tab size for SetPaperSize and a log writer for user-facing errors.
        /// Nothing is loaded until Initialize runs.
        /// </summary>
        public TabProcessor(IJob job, IDmsRendition dmsRnd, double tabHeight, double tabWidth, ILogWriter logger)
        {
            _constructorFlag = 2;
            _job = job;
            _dmsRnd = dmsRnd;
            _tabHeight = tabHeight;
            _tabWidth = tabWidth;
            _logger = logger;
        }

        /// <summary>
        /// Container constructor. It leaves _constructorFlag at 0, which matches no case in
        /// Initialize, so no template is loaded for instances built this way.
        /// </summary>
        [InjectionConstructor]
        public TabProcessor()
        {            
        }

        /// <summary>
        /// Template-only mode: sets flag 1 and keeps the rendition. It does not create _tabList or
        /// set a paper size.
        /// </summary>
        public TabProcessor(IDmsRendition tabRnd)
        {
            _constructorFlag = 1;
            _dmsRnd = tabRnd;
        }

        #endregion

        /// <summary>
        /// Runs after construction because of InjectionMethod. Case 1 downloads and opens the
        /// template and lets any exception propagate. Case 2 also sets the paper size, creates the
        /// tab list and turns every failure into a fatal TabProcessorException.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            string sError;
            switch (_constructorFlag)
            {
                case 1:
                    try
                    {
                        // In case 1, a null rendition skips the download entirely and goes
                        // straight to opening _localPath.
                        DmsFile dmsFile = null;

                        if (_dmsRnd != null)
                        {
                            // Get the DMS file on which to base work.
                            IDmsDocument doc = _dmsRnd.Version.Document;
                            // Uses the document's Dms name and the latest DMS version, not the
                            // rendition's own version. The lookup tries the TRS user first and
                            // then the login user.
                            dmsFile = GetUserMappingDmsFile(doc.Dms, doc.Volume, doc.InitialID, doc.LatestDmsVersion.VersionLabel, doc.LatestDmsVersion.PrimaryDmsRendition.ContentType);
                            if (dmsFile != null)
                            {
                                // Copy file to temporary file
                                using (LogTimerFactory.DMSTimer(Log, "methodname"))
                                {
                                    using (IDmsMetaRepository dms = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        string type = dmsFile.ContentType;
                                        // For TortenexVault only the part of the content type before
                                        // the first colon is used, both as the file extension and
                                        // as the requested type.
                                        if (string.Compare(doc.Dms, "TortenexVault", true) == 0 && type.Contains(":"))
                                        {
                                            type = type.Split(':')[0];
                                        }

                                        // The Guid keeps each processor's temp file distinct, and
                                        // the extension comes from the content type chosen above.
                                        _localPath = Path.Combine(Path.GetTempPath(), "tab_ipub_" + Guid.NewGuid() + "." + type);
                                        try
                                        {
                                            dms.FileGetFileWithContentType(dmsFile, type, _localPath.ToString(), null);
                                        }
                                        catch (Exception ex)
                                        {
                                            // On failure the file is requested again in the first
                                            // content type that the file's volume maps to the dotx
                                            // extension. It is written to the same temp path,
                                            // whose extension is left unchanged.
                                            if (Log.IsDebugEnabled) Log.Debug("Initialize::FileGetFileWithContentType", ex);

                                            //In case backup metadata is used, the driver service endpoint reference cannot be obtained, default to doc system
                                            DmsVolume uVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dmsFile.FullPath);
                                            dms.FileGetFileWithContentType(dmsFile, dms.VolumeDosExt2ContentType(uVolume, "dotx")[0], _localPath.ToString(), null);
                                        }
                                    }
                                }
                                // Open the Office for Manipulation
                            }
                            else
                                break;

                        }

                        if (OfficeAppLoader.OfficeVersion != OfficeType.UNKNOWN && OfficeAppLoader.OfficeVersion != 0)
                        {
                            _officeVersion = OfficeAppLoader.OfficeVersion;
                            _application = GetWordApplication();
                            Document = _application.Open(_localPath.ToString(), false);
                            // Keyed by left position. In this branch a second shape with the same
                            // left coordinate makes SortedList.Add throw ArgumentException, which
                            // ends Initialize.
                            _shapeCollection = new SortedList();
                            for (int i = 0; i < Document.ShapeCount; i++)
                            {
                                IShape shape = Document.GetShape(i);
                                _shapeCollection.Add(shape.LeftPosition, shape);
                            }
                        }
                        else
                        {
                            _officeVersion = OfficeType.UNKNOWN;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rethrows whatever failed in case 1 without wrapping it.
                        throw ex;
                    }

                    break;
                case 2:
                    // Runs before any download, so PaperHeight and PaperWidth are set even if
                    // loading the template later fails.
                    SetPaperSize(_tabHeight, _tabWidth);
                    try
                    {
                        using (LogTimer tTimer = LogTimerFactory.DMSTimer(Log, "TabProcessor"))
                        {
                            using (IDmsMetaRepository dms = ServiceHelper.GetDmsMetaRepository())
                            {
                                // Load the tabRendition
                                IDmsDocument doc = _dmsRnd.Version.Document;

                                _tabList = new ArrayList();

                                // Get the DMS file on which to base work.
                               DmsFile dmsFileFromMap = GetPubDmsHelper().GetUserMappingDmsFile(_job, _dmsRnd);

                                // Copy file to temporary file
                                if (dmsFileFromMap == null) 
                                {
                                    // The exception is raised inside the outer try, so the catch
                                    // at the end re-wraps it and keeps this message.
                                    sError = string.Format("Failed to retrieve tab template {0}. Please check your user mapping.", doc.ReferencePath);
                                    throw new TabProcessorException(sError, MessageSeverity.Fatal);
                                }

                                string type = dmsFileFromMap?.ContentType;

                                if (string.Compare(doc.Dms, "TortenexVault", true) == 0 && type != null && type.Contains(":"))
                                {
                                    type = type.Split(':')[0];
                                }

                                _localPath = Path.Combine(Path.GetTempPath(), "tab_ipub_" + Guid.NewGuid() + "." + type);
                                try
                                {
                                    dms.FileGetFileWithContentType(dmsFileFromMap, type, _localPath.ToString(), null);
                                }
                                catch (Exception ex)
                                {
                                    if (Log.IsDebugEnabled) Log.Debug("Initialize::FileGetFileWithContentType", ex);
                                    //In case backup metadata is used, the driver service endpoint reference cannot be obtained, default to doc system
                                    DmsVolume uVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dmsFileFromMap.FullPath);
                                    dms.FileGetFileWithContentType(dmsFileFromMap, dms.VolumeDosExt2ContentType(uVolume, "dotx")[0], _localPath.ToString(), null);
                                }

                                // Open the Office for Manipulation
                                if (OfficeAppLoader.OfficeVersion != OfficeType.UNKNOWN && OfficeAppLoader.OfficeVersion != 0)
                                {
                                    _officeVersion = OfficeAppLoader.OfficeVersion;
                                    _application = GetWordApplication();

                                    Document = _application.Open(_localPath.ToString(), false);

                                    _shapeCollection = new SortedList();

                                    if (Document != null)
                                    {
                                        for (int i = 0; i < Document.ShapeCount; i++)
                                        {
                                            IShape shape = Document.GetShape(i);
                                            try
                                            {
                                                // Duplicate left coordinates are logged to the job
                                                // log and skipped. The first shape at that position
                                                // stays, so tab positions count distinct left
                                                // coordinates.
                                                _shapeCollection.Add(shape.LeftPosition, shape);
                                            }
                                            catch (ArgumentException ex)
                                            {
                                                if (Log.IsDebugEnabled) Log.Debug("Initialize::_shapeCollection", ex);
                                                sError = @"There was an error processing shapes in the word tab.  Two objects had the same left coordinate, meaning there might be duplicate objects in a single tab position.  Please check your tab template to make sure this isn't the case.";
                                                _logger.Write(sError, MessageSeverity.Error, sError);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a usable office version no document is opened. The
                                    // failure is logged and then raised as fatal.
                                    sError = "Office Version is missing or invalid";
                                    _officeVersion = OfficeType.UNKNOWN;
                                    if (Log.IsErrorEnabled) Log.Error(sError);
                                    throw new TabProcessorException(sError, MessageSeverity.Fatal);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure in case 2 becomes a fatal TabProcessorException that
                        // carries only the original message.
                        throw new TabProcessorException(ex.Message, MessageSeverity.Fatal);
                    }
                    break;
            }
        }       
        
        /// <summary>
        /// Returns the primary ContentType if it contains "pdf" in any case. Otherwise it scans
        /// ContentTypes and returns "pdf" as soon as an exact case-insensitive match appears, else
        /// the first type containing pdf, else an empty string. For example, primary docx with
        /// types [x-pdf, pdf] gives "pdf", and [x-pdf, pdf-a] gives "x-pdf".
        /// </summary>
        public string GetPDFContentType(DmsFile file)
        {
            ArrayList typeList;
            if (file.ContentType.ToLower().IndexOf("pdf", StringComparison.Ordinal) != -1)
            {
                return file.ContentType;
            }
            typeList = new ArrayList();
            foreach (string type in file.ContentTypes)
            {
                if (type.ToLower().IndexOf("pdf", StringComparison.Ordinal) == -1) continue;
                if (type.ToLower() == "pdf")
                {
                    return "pdf";
                }
                typeList.Add(type);
            }
            if (typeList.Count > 0)
            {
                return typeList[0].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Passes the version label bound to the document and the document's Name as the first
        /// argument.
        /// </summary>
        public DmsFile GetUserMappingDmsFile(VELTATIA.TRS.Common.Core.Interface.IDocument document)
        {
            IDmsDocument doc = document.DmsDocument;
            return GetUserMappingDmsFile(doc.Name, doc.Volume, doc.InitialID, document.BindVersion, doc.LatestDmsVersion.PrimaryDmsRendition.ContentType);
        }

        /// <summary>
        /// Asks for the "CURRENT" label. If no object is found by that label, the lookup falls back
        /// to fetching by ID.
        /// </summary>
        public DmsFile GetUserMappingDmsFile(IDmsDocument dmsDoc)
        {
            return GetUserMappingDmsFile(dmsDoc.Name, dmsDoc.Volume, dmsDoc.InitialID, "CURRENT", dmsDoc.LatestDmsVersion.PrimaryDmsRendition.ContentType);
        }

        /// <summary>
        /// Uses the rendition's own version label and that version's primary rendition content
        /// type.
        /// </summary>
        public DmsFile GetUserMappingDmsFile(IDmsRendition dmsRnd)
        {
            IDmsDocument doc = dmsRnd.Version.Document;
            return GetUserMappingDmsFile(doc.Name, doc.Volume, doc.InitialID, dmsRnd.Version.VersionLabel, dmsRnd.Version.PrimaryDmsRendition.ContentType);
        }

        /// <summary>
        /// Tries the TRS user record found by the login name first, then falls back to the login
        /// service's user. Each attempt yields null on any error, so a null result means both
        /// failed.
        /// </summary>
        public DmsFile GetUserMappingDmsFile(string dms, string volume, string fileId, string versionLabel, string contentType)
        {
            DmsFile file = null;
            IUser thisUser = GetTrsUserService().GetUser(ServiceHelper.LoginService.User.Name, false);
            if (thisUser != null)
            {
                file = GetUserMappingDmsFile(thisUser, dms, volume, fileId, versionLabel, contentType);
            }

            if (file == null)
            {
                file = GetUserMappingDmsFileEx(dms, volume, fileId, versionLabel, contentType);
            }

            return file;
        }

        /// <summary>
        /// Swallows every exception from the lookup and returns null. The as cast also returns null
        /// when the object found is not a DmsFile.
        /// </summary>
        private DmsFile GetUserMappingDmsFile(IUser user, string dms, string volume, string fileId, string versionLabel, string contentType)
        {
            try
            {
                DmsObject obj = GetUserMappingDmsObject(user, dms, volume, fileId, versionLabel);
                return obj as DmsFile;
            }
            catch (Exception ex)
            {
                if (Log.IsDebugEnabled) Log.Debug("GetUserMappingDmsFile", ex);
                return null;
            }
        }

        /// <summary>
        /// Fallback attempt that uses the login service's user object directly instead of the TRS
        /// user record.
        /// </summary>
        private DmsFile GetUserMappingDmsFileEx(string dms, string volume, string fileId, string versionLabel, string contentType)
        {
            return GetUserMappingDmsFile(ServiceHelper.LoginService.User, dms, volume, fileId, versionLabel, contentType);
        }

        /// <summary>
        /// Finds the user mapping for the folder's volume, logs in as the mapped user if needed,
        /// and then creates the folder with its parents. Each path returns null, and exceptions are
        /// logged and rethrown.
        /// </summary>
        private DmsFolder GetUserMappingDmsFolder(string fullPath)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetUserMappingDmsFolder"))
                {
                    using (IDmsMetaRepository dms = ServiceHelper.GetDmsMetaRepository())
                    {
                        IUser thisUser = ServiceHelper.LoginService.User;
                        DmsVolume volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(fullPath);
                        if (volume != null)
                        {
                            UserMappingCollection usermappings = GetUserMappingService().GetUserMappingList(thisUser, ServiceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName)) as UserMappingCollection;

                            string loginLocation = null;
                            string driverName = ServiceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName);
                            // Some repositories need the full path as the login location; others
                            // use only the volume name.
                            if (dms.IsRequiredLoginLocation(volume.DmsRepositoryName))
                                loginLocation = fullPath;
                            else
                                loginLocation = volume.Name;

                            // Picks the mapping whose Volume text appears in the login location
                            // case-insensitively and is longest, with "*" matching anything. For
                            // example, with location \vol\archive, mappings vol and vol\archive
                            // select vol\archive. On equal length the earlier mapping stays.
                            int mappingIndex = -1;
                            for (int mappingLoop = 0; mappingLoop < usermappings.Count; mappingLoop++)
                            {
                                IUserMapping usermapping = usermappings[mappingLoop];
                                if (loginLocation.ToLower().IndexOf(usermapping.DataModel.Volume.ToLower(), StringComparison.Ordinal) != -1 || usermapping.DataModel.Volume == "*")
                                {
                                    if (mappingIndex == -1 || usermapping.DataModel.Volume.Length > usermappings[mappingIndex].DataModel.Volume.Length)
                                    {
                                        mappingIndex = mappingLoop;
                                    }
                                }
                            }
                            // No matching mapping returns null before any folder is created.
                            if (mappingIndex != -1)
                            {
                                string thisUserName = usermappings[mappingIndex].DataModel.MappedUserName;
                                // Logs in again only when the volume is not already logged on as
                                // the mapped user.
                                if (!IsLoggedInAs(volume, thisUserName))
                                {
                                    // The stored password is decrypted and re-encrypted with the
                                    // configured algorithm for the mapped user name, and that
                                    // value is sent in the credential.
                                    IEncodeString enString = CryptographyProvider.InitializeFactories()
                                        .ExecuteCreation(EncryptionConfiguration, usermappings[mappingIndex].UserPassword.DecryptValue, false, thisUserName);

                                    DmsCredential dCredential = new DmsCredential(); 
                                    dCredential.UserName = GetServiceHelper().LoginService.User.Name;
                                    dCredential.DmsMappings = new List<DmsMapping>();
                                    dCredential.DmsMappings.Add(new DmsMapping() { Dms = driverName, MappedUserName = thisUserName, EncryptedPassword = enString.EncryptValue});
                                    dms.VolumeTryLogin(dCredential, volume, null);
                                }
                            }
                            else
                                return null;

                            // attempt to create the folder
                            dms.VolumeCreateFolderCascade(volume, fullPath, true, null);

                        }
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("GetUserMappingDmsFolder threw exception: ", ex);
                throw;                
            }
        }

        /// <summary>
        /// Resolves the volume through the driver's service endpoint and logs in. For the "File
        /// System" driver the login location is the volume and file id joined into one string; for
        /// other drivers it stays null. A failed login returns null, and errors are logged and
        /// rethrown.
        /// </summary>
        private DmsObject GetUserMappingDmsObject(IUser user, string dms, string volume, string fileId, string versionLabel)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "methodname"))
                {
                    using (IDmsMetaRepository dmsRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        string serviceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(dms);
                        DmsVolume dmsVolume = dmsRepository.GetVolume(serviceEndpoint, volume);
                        
                        string loginLocation = null;
                        if (ServiceHelper.DmsManager.GetDriverName(dmsVolume.DmsRepositoryName).Equals("File System"))
                        {
                            loginLocation = volume + fileId;
                        }

                        // Attempt to log in
                        if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume, loginLocation))
                        {
                            // Attempt to get document
                            DmsObject obj = null;

                            //try to get version or rendition for document, if not fallback to getting PRI rendition             
                            if (!StringHelper.IsNullOrEmpty(versionLabel, true))
                                obj = dmsRepository.VolumeGetDmsObjectFromLabel(dmsVolume, fileId, versionLabel);

                            // If no label was given, or the label found nothing, the object is
                            // fetched by ID.
                            if (obj == null)
                                obj = dmsRepository.VolumeGetDmsObjectFromID(dmsVolume, fileId);

                            return obj;
                        }
                        else
                            return null;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("methodname threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes the temp template. Any failure, including a path that was never set, is logged
        /// at debug level and suppressed, so Close never throws.
        /// </summary>
        public void Close()
        {
            try
            {
                File.Delete(_localPath.ToString());
            }
            catch (Exception ex)
            {
                if (Log.IsDebugEnabled) Log.Debug("Close", ex);
            }
        }
        
        /// <summary>
        /// Disposes the document before the application and clears both references even when the
        /// office version is unsupported. The temp file is deleted last, after the document opened
        /// from it has been disposed.
        /// </summary>
        public void CleanUp()
        {
            if (IsSupportOfficeVersion)
            {
                if (Document != null)
                {
                    Document.Dispose();
                }

                if (_application != null)
                {
                    _application.Dispose();
                }
            }
            
            _application = null;
            this.Document = null;

            // Clearing leaves the list instance in place, so Shape and GenerateWordTab see an
            // empty collection rather than null after cleanup.
            if (_shapeCollection != null && _shapeCollection.Count > 0)
            {
                _shapeCollection.Clear();
            }

            Close();
        } 

        public bool IsLoggedInAs(DmsVolume volume, string userName)
        {
            // should check user information here too, so we can be sure the right user login
            if (!volume.IsLoggedOn)
            {
                return false;
            }
             
            string curUser = volume.LogOnName;
            if (curUser.StartsWith("\\"))
            {
                curUser = curUser.Substring(1);
            }
            if (userName.StartsWith("\\"))
            {
                userName = userName.Substring(1);
            }
            return curUser == userName;
        }
        
        /// <summary>
        /// Two exact size pairs use fixed values. Any other size is rounded to two decimals, then
        /// PaperHeight becomes width*72+36 and PaperWidth becomes height*72. For example, 14 by 8.5
        /// gives 648 and 1008. The 11.7 by 8.27 pair is fixed at 631 and 841, while the formula
        /// would give 631.44 and 842.4.
        /// </summary>
        internal void SetPaperSize(double tabHeight, double tabWidth)
        {
            if (tabHeight == 11 && tabWidth == 8.5)
            {
                PaperHeight = 648;
                PaperWidth = 792;
            }
            else if (tabHeight == 11.7 && tabWidth == 8.27)
            {
                PaperHeight = 631;
                PaperWidth = 841;
            }
            else
            {
                tabWidth = Math.Round(tabWidth, 2);
                tabHeight = Math.Round(tabHeight, 2);

                PaperHeight = (float)(tabWidth) * 72 + 36;
                PaperWidth = (float)(tabHeight) * 72;
            }
        }

        /// <summary>
        /// Needs case-2 initialization. It logs and returns false when there are no shapes or no
        /// queued tabs. Otherwise it writes each queued label, in queue order, into a text box
        /// added at index lp of a new document and copies margins and layout from the shape at the
        /// queued sorted index.
        /// </summary>
        public bool GenerateWordTab(string localOutput) 
        {
            if (_shapeCollection.Count == 0)
            {
                string sError = "No shapes were found in the tab template. Word tabs will not be generated.";
                _logger.Write(sError, MessageSeverity.Error, sError);
                return false;
            }

            if (_tabList.Count == 0)
            {
                string sError = "No tab nodes were found. Word tabs will not be generated.";
                _logger.Write(sError, MessageSeverity.Error, sError);
                return false;
            }

            IDocument outputDocument = _application.NewDoc(true, PaperHeight, PaperWidth);

            int lp = 0;
            for (lp = 0; lp < _tabList.Count; lp++)
            {
                object[] thisTabInfo = _tabList[lp] as object[];
                string tabLabel = thisTabInfo[0] as string;
                int shapeIndex = Convert.ToInt32(thisTabInfo[1]);
                // GetByIndex uses the left-to-right rank, and an index past the shape count throws
                // ArgumentOutOfRangeException.
                IShape shape = _shapeCollection.GetByIndex(shapeIndex) as IShape;

                // write out this tab
                IShape destShape = outputDocument.AddTextBox(lp);
                IPageSetup sourcePS = shape.PageSetup;
                IPageSetup destPS = destShape.PageSetup;
                destPS.LeftMargin = sourcePS.LeftMargin;
                destPS.RightMargin = sourcePS.RightMargin;
                // Margins are copied before CopyFrom, and the label is set last, so the queued
                // text is the final content whatever CopyFrom transferred.
                destShape.CopyFrom(shape);
                destShape.Text = tabLabel;
            }

            // After the loop lp equals the number of tabs. The page deleted is at the index one
            // past the last one passed to AddTextBox.
            outputDocument.DeletePageByIndex(lp);
            outputDocument.SaveAs(localOutput);
            outputDocument.Close();
            return true; 
        }

        /// <summary>
        /// Queues one tab. Position is a rank in the left-sorted shape list, duplicates are
        /// allowed, and call order is output order. It needs _tabList, which only case 2 of
        /// Initialize creates.
        /// </summary>
        public void UpdateTabInfo(string tabLabel, int position)
        {
            _tabList.Add(new object[] {tabLabel, position});
        }
    }
}
