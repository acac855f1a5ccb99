/*
 * Persists and looks up a database record that points to an object held in a document management
 * system, and keeps a lazily loaded, cached list of that object's versions. Unity injects the
 * factory delegates that create repositories, version logic and new document instances. The two
 * parameterised constructors only store their arguments in the tmp fields. Initialize, marked as
 * the injection method, then either adopts an existing row with the same Dms, Volume and InitialID
 * or inserts a new one, and can create a first version. Save, UpdateWith and the version merge
 * keep the row, DataModel and the version cache in step. A typed document collection and a set of
 * driver name constants with case-insensitive checks complete the code.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Contains the path to objects stored in a general Document Management System (file server, sharepoint, etc.)
    /// </summary>
    public class DmsDocument : IdObject, IDmsDocument
    {
        /// <summary>
        /// Two loggers exist for the same type: Log is used by SelectSingleVersion and the lookup
        /// methods, and Logger by Name and RetrieveDmsFile.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DmsDocument));
        /// <summary>
        /// Version cache. Null means not loaded. The DmsVersions getter reloads when it is null or
        /// empty, and Save sets it back to null so the next access reads the database again.
        /// </summary>
        private DmsVersionCollection _dmsVersions = null;
        /// <summary>
        /// Cached display name. It is filled by the Name setter or copied from _dataRow; names
        /// derived from ReferencePath are never stored here.
        /// </summary>
        private string _name = null;
        /// <summary>
        /// Refers to the same object as DataModel after Data2Object or Domain2Object. UpdateWith
        /// swaps it with a sibling's row without touching DataModel.
        /// </summary>
        private VelvovoDmsdocument _dataRow;
        /// <summary>
        /// Created once, on first use, through GetDmsVersion.
        /// </summary>
        private IDmsVersion _dmsVersion;
        /// <summary>
        /// Created once, on first use, through GetDBDmsDocumentRepository.
        /// </summary>
        private VELTATIA.TRS.WCF.DB.Repository.Interface.IDBDmsDocumentRepository _dbDmsDocumentRepository;
        public VelvovoDmsdocument DataRow => _dataRow;
        // created when one calls the constructor with fileName and pathToBinaryFile
        DmsFile tmpDmsFile;
        /// <summary>
        /// Set by both parameterised constructors. When true, Initialize replaces the version cache
        /// with one newly created version instead of loading the stored ones.
        /// </summary>
        bool tmpCacheAllVersions;
        // created when one calls the constructor with dms,vol,documentId, theQuery
        string tmpDms;
        string tmpVol;
        /// <summary>
        /// A non-null value makes Initialize take the metadata branch, but only when tmpDmsFile is
        /// null.
        /// </summary>
        string tmpInitialID;
        string tmpReferencePath;
        DateTime tmpCreationDate;

        /// <summary>
        /// Backs every persisted property. It starts as an empty model so setters work before any
        /// row is loaded.
        /// </summary>
        public VelvovoDmsdocument DataModel { get; set; } = new VelvovoDmsdocument();
        public string Dms
        {
            get { return DataModel.Dms; }
            set { DataModel.Dms = value; }
        }

        public string Volume
        {
            get { return DataModel.Volume; }
            set { DataModel.Volume = value; }
        }

        public string InitialID
        {
            get { return DataModel.InitialId; }
            set { DataModel.InitialId = value; }
        }

        public string ReferencePath
        {
            get { return DataModel.ReferencePath; }
            set { DataModel.ReferencePath = value; }
        }

        public string Name
        {
            get
            {
                // A name already held in _name, or set through the setter, takes precedence over
                // the stored row's name.
                if (StringHelper.IsNullOrEmpty(_name, true) && _dataRow != null)
                {
                    _name = _dataRow.Name;
                }
                // The fallbacks below are recomputed on every read, because their result is
                // returned without being cached in _name.
                if (StringHelper.IsNullOrEmpty(_name, true))
                {
                    // file extension is not good to get name from. file name can contain '.'
                    try
                    {
                        VELTATIA.TRS.Common.Win.IO.FileInfo fi = new VELTATIA.TRS.Common.Win.IO.FileInfo(this.ReferencePath);
                        return fi.FileNameWithoutExtension;
                    }
                    catch (ArgumentException) // eg. invalid path characters
                    {
                        // Manual fallback for paths that FileInfo rejects. If the last separator
                        // is followed by report.v2.pdf, the first cut gives report.v2.pdf and the
                        // cut at the last dot gives report.v2.
                        char[] separators = Path.DirectorySeparatorChars;
                        string fileName = this.ReferencePath;
                        int lastLocationOfSep = fileName.LastIndexOfAny(separators);
                        // A trailing separator, or no separator at all, skips the first cut, so
                        // the whole string goes on to the dot search. A name with no dot is
                        // returned whole.
                        if (lastLocationOfSep > -1 && lastLocationOfSep < fileName.Length - 1) // seperator is not the last char
                        {
                            fileName = fileName.Substring(lastLocationOfSep + 1);
                        }
                        int locationOfDot = fileName.LastIndexOf('.');
                        if (locationOfDot > -1)
                        {
                            fileName = fileName.Substring(0, locationOfDot);
                        }
                        return fileName;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged, and the raw ReferencePath serves as the
                        // name.
                        Logger.Error("An exception occurred trying to get the DmsDocument Name.", ex);
                        return this.ReferencePath;
                    }
                }
                else return _name;

            }
            set
            {
                this._name = value;
                // Writing to DataModel as well means UpdateDb and InsertDb persist the new name.
                this.DataModel.Name = value; 
            }
        }

        /// <summary>
        /// Visible Date of the document - Retrieved from DMS repository not TRS DB
        /// </summary>
        public DateTime? CreationDate
        {
            get { return DataModel.CreationDate; }
            set { DataModel.CreationDate = value; }
        }

        /// <summary>
        /// Get all versions
        /// </summary>
        public CollectionBase DmsVersions
        {
            get
            {
                // An empty collection counts as not loaded, so a document without versions queries
                // the database on every access.
                if (_dmsVersions == null || _dmsVersions.Count == 0)
                {
                    LoadVersions();
                }
                return _dmsVersions;
            }
            // A collection of any other type becomes null through the as cast, and the next get
            // reloads.
            set { _dmsVersions = value as DmsVersionCollection; }
        }

        /// <summary>
        /// Get the latest version
        /// </summary>
        public IDmsVersion LatestDmsVersion
        {
            get
            {
                int count = DmsVersions.Count;
                // The last entry is treated as the latest. UpdateDmsVersions rebuilds the
                // collection in ascending ID order. Returns null when there are no versions.
                return (count == 0) ? null : (DmsVersions as DmsVersionCollection)[count - 1];
            }
        }

        public string ContentType
        {
            get
            {
                IDmsVersion latestVersion = LatestDmsVersion;
                // Null when there is no version at all. Otherwise this is the content type of the
                // latest version's primary rendition.
                return (latestVersion == null) ? null : latestVersion.PrimaryDmsRendition.ContentType;
            }
        }

        public string FullName { get { return this.ReferencePath; } }
        public override long ID
        {
            // Maps to DmsDocumentKey. Zero means not yet stored, which Save relies on to choose
            // between update and insert.
            get { return DataModel.DmsDocumentKey; }
            set { DataModel.DmsDocumentKey = value; }
        }

        [Dependency]
        public Func<IDmsVersion> GetDmsVersion { get; set; }
        /// <summary>
        /// Null if no factory was injected. Callers such as LoadVersions and Initialize need it to
        /// be present.
        /// </summary>
        protected IDmsVersion DmsVersionLogic
        {
            get
            {
                if (_dmsVersion == null && this.GetDmsVersion != null)
                {
                    this._dmsVersion = this.GetDmsVersion();
                }
                return this._dmsVersion;
            }
        }



        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Read from the property service on every access, with an empty string as default.
        /// </summary>
        protected string DbEndPointName => GetServiceHelper()
            .PropertyService.GetProperty(CommonUserSetting.DbWCFEndPoint.ToString(), string.Empty);

        [Dependency]
        public Func<VELTATIA.TRS.WCF.DB.Repository.Interface.IDBDmsDocumentRepository> GetDBDmsDocumentRepository { get; set; }
        /// <summary>
        /// Lazily resolved repository used by every database operation in this class.
        /// </summary>
        protected VELTATIA.TRS.WCF.DB.Repository.Interface.IDBDmsDocumentRepository DBDmsDocumentRepository
        {
            get
            {
                if (_dbDmsDocumentRepository == null && this.GetDBDmsDocumentRepository != null)
                {
                    this._dbDmsDocumentRepository = this.GetDBDmsDocumentRepository();
                }
                return this._dbDmsDocumentRepository;
            }

        }

        #region IDmsDocument impementaion
        /// <summary>
        /// The factory delegates behind the CreateDmsDocument overloads. They let new instances
        /// come from the container with their dependencies filled in.
        /// </summary>
        [Dependency]
        public Func<IDmsDocument> GetDmsDocumentService { get; set; }

        [Dependency]
        public Func<DmsFile, bool, IDmsDocument> GetDmsDocumentWith2Params { get; set; }

        [Dependency]
        public Func<string, string, string, string, DateTime, bool, IDmsDocument> GetDmsDocumentWith6Params { get; set; }

        #region constructors
        /// <summary>
        /// Used by the lookup methods to build result documents.
        /// </summary>
        public IDmsDocument CreateDmsDocument()
        {
            return GetDmsDocumentService();
        }

        public IDmsDocument CreateDmsDocument(DmsFile file, bool cacheAllVersion)
        {
            return GetDmsDocumentWith2Params(file, cacheAllVersion);
        }

        public IDmsDocument CreateDmsDocument(string dms, string vol, string initialID, string referencePath, DateTime creationDate, bool cacheAllVersions)
        {
            return GetDmsDocumentWith6Params(dms, vol, initialID, referencePath, creationDate, cacheAllVersions);
        }
        #endregion
        #endregion

        #region DmsDocument instantiation constructors
        /// <summary>
        /// Creates an instance used to insert a file without any version info.
        /// Call <see cref="AddVersion"/> after calling this constructor.
        /// </summary>
        [InjectionConstructor]
        public DmsDocument() { }

        #region Unity Initialization
        /// <summary>
        /// Runs after construction and injection. It uses the values stashed by whichever
        /// parameterised constructor was called. When neither tmpDmsFile nor tmpInitialID is set,
        /// as with the default constructor, it does nothing.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
            if (tmpDmsFile != null)
            {
                // The file branch always records the File System driver, whatever the volume's
                // repository is.
                string dms = DmsdriverNames.FileSystem;
                var volume = this.tmpDmsFile.Volume.Name;
                string initialID = tmpDmsFile.InitialID;

                // The three-argument lookup also loads the found document's versions, but those
                // stay on dmsDoc and are not copied to this instance.
                IDmsDocument dmsDoc = GetDmsDocumentByContent(dms, volume, initialID);
                if (dmsDoc == null)
                {
                    this.Dms = DmsdriverNames.FileSystem;
                    this.Volume = volume;
                    this.InitialID = initialID;
                    this.ReferencePath = tmpDmsFile.FullPath;
                    this.CreationDate = tmpDmsFile.CreationTime;
                    // InsertDb must run first because it assigns this.ID, and the new version
                    // created below is tied to that ID.
                    this.InsertDb();

                    if (tmpCacheAllVersions)
                    {
                        // Only the version for the given file is cached here, not any others
                        // stored for the document.
                        _dmsVersions = new DmsVersionCollection();
                        // create and insert at the same time: IMPORTANT: don't change the code order!
                        IDmsVersion dmsVer = DmsVersionLogic.CreateDmsVersionWithDmsFile(tmpDmsFile, this.ID, true);
                        _dmsVersions.Add(dmsVer);
                    }
                }
                else
                {
                    this.Dms = dmsDoc.Dms;
                    this.Volume = dmsDoc.Volume;
                    this.InitialID = dmsDoc.InitialID;
                    this.ReferencePath = dmsDoc.ReferencePath;
                    // .Value assumes the stored row has a creation date.
                    this.CreationDate = dmsDoc.CreationDate.Value;
                    this.ID = dmsDoc.ID;
                    // Caching creates a version from the file, as in the insert case. Otherwise
                    // LoadVersions reads all stored versions using the ID just adopted.
                    if (tmpCacheAllVersions)
                    {
                        _dmsVersions = new DmsVersionCollection();
                        // create and insert at the same time: IMPORTANT: don't change the code order!
                        IDmsVersion dmsVer = DmsVersionLogic.CreateDmsVersionWithDmsFile(tmpDmsFile, this.ID, true);
                        _dmsVersions.Add(dmsVer);
                    }
                    else
                    {
                        LoadVersions();
                    }
                }
            }
            else if (tmpInitialID != null)
            {
                // Same lookup as the file branch, but with the stashed Dms, Volume and InitialID
                // values.
                IDmsDocument dmsDoc = GetDmsDocumentByContent(tmpDms, tmpVol, tmpInitialID);
                if (dmsDoc == null)
                {
                    this.Dms = tmpDms;
                    this.Volume = tmpVol;
                    this.InitialID = tmpInitialID;
                    this.ReferencePath = tmpReferencePath;
                    this.CreationDate = tmpCreationDate;
                    this.InsertDb();
                    if (tmpCacheAllVersions)
                    {
                        _dmsVersions = new DmsVersionCollection();
                        // create and insert at the same time: IMPORTANT: don't change the code order!
                        IDmsVersion dmsVer = DmsVersionLogic.CreateDmsVersionWithDmsFile(this.RetrieveDmsFile(), this.ID, true);
                        _dmsVersions.Add(dmsVer);
                    }
                }
                else
                {
                    this.Dms = dmsDoc.Dms;
                    this.Volume = dmsDoc.Volume;
                    this.InitialID = dmsDoc.InitialID;
                    this.ReferencePath = dmsDoc.ReferencePath;
                    this.CreationDate = dmsDoc.CreationDate.Value;
                    this.ID = dmsDoc.ID;
                    if (tmpCacheAllVersions)
                    {
                        _dmsVersions = new DmsVersionCollection();
                        // create and insert at the same time: IMPORTANT: don't change the code order!
                        IDmsVersion dmsVer = DmsVersionLogic.CreateDmsVersionWithDmsFile(this.RetrieveDmsFile(), this.ID, true);
                        _dmsVersions.Add(dmsVer);
                    }
                    else
                    {
                        LoadVersions();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates an instance out of the data parameters.
        /// Call <see cref="AddVersion"/> after calling this constructor.
        /// </summary>
        /// <param name="file">File from which to retrieve information.</param> 
        public DmsDocument(DmsFile file, bool cacheAllVersions) : this()
        {
            // No database or DMS work happens here. Initialize does that after injection.
            this.tmpDmsFile = file;
            this.tmpCacheAllVersions = cacheAllVersions;
        }

        /// <summary>
        /// Create an instance that representing metadata only that is not stored in document management
        /// The version info also needs to be entered using <see cref="AddVersion"/>.
        /// </summary>
        /// <param name="dms">Qualified name of Dms type</param>
        /// <param name="vol">Volume name</param>
        /// <param name="initialID">Initial object id</param>
        /// <param name="referencePath">Actual file name or query</param>
        /// <param name="creationDate">Visible creation date that is visibly seen by a user</param>
        public DmsDocument(string dms, string vol, string initialID, string referencePath, DateTime creationDate, bool cacheAllVersions) : this()
        {
            // Values are only stashed here. Initialize decides whether to adopt an existing row or
            // insert one.
            this.tmpDms = dms;
            this.tmpVol = vol;
            this.tmpInitialID = initialID;
            this.tmpReferencePath = referencePath;
            this.tmpCreationDate = creationDate;
            this.tmpCacheAllVersions = cacheAllVersions;
        }
        #endregion

        #region IWCFObject implementation
        public virtual VelvovoDmsdocument Data2Object(DataRow row)
        {
            // Replaces DataModel with a model converted from the row, and _dataRow then refers to
            // the same object.
            DataModel = ObjectExtension.ConvertToModel<VelvovoDmsdocument>(row);
            this._dataRow = DataModel;
            return DataModel;
        }

        /// <summary>
        /// Takes over the given domain object as the data of this DMS document instance
        /// </summary>
        /// <param name="domainObj">Domain object</param>
        public virtual void Domain2Object(VelvovoDmsdocument domainObj)
        {
            // The given object is taken by reference, not copied, so later changes through the
            // properties alter it.
            this._dataRow = domainObj;
            DataModel = domainObj;
        }
        #endregion

        #region Database operations
        /// <summary>
        /// Stores the entry in the DB table. Assume all needed properties are already defined.
        /// After calling this method, this.Name should have a value, never null, not even empty..
        /// </summary>
        public void InsertDb2()
        {
            // Reuses an existing row with the same Dms, Volume and InitialID. Domain2Object then
            // replaces DataModel, discarding values set on this instance beforehand, although a
            // name cached in _name stays.
            var dmsDocDBObject = DBDmsDocumentRepository.FindDmsDocumenByContent(this.Dms, this.Volume, this.InitialID);
            if (dmsDocDBObject != null)
            {
                this.Domain2Object(dmsDocDBObject);
                this.ID = dmsDocDBObject.DmsDocumentKey;
            }
            else
            {
                this.InsertDb();
            }
        }
        public void InsertDb()
        {
            // AddNew returns a nullable key. A null becomes 0, which leaves the document looking
            // unsaved to Save.
            ID = DBDmsDocumentRepository.AddNew(DataModel).GetValueOrDefault();
        }

        public void DeleteDb()
        {
            // Deletes by the key held in DataModel.
            DBDmsDocumentRepository.Delete(DataModel.DmsDocumentKey);
        }

        public void UpdateDb()
        {
            // Writes the current DataModel to its row.
            DBDmsDocumentRepository.Update(DataModel);
        }


        #endregion

        #region IUpdatable implementation
        /// <summary>
        /// Hash of the last sibling applied. It starts at 0.
        /// </summary>
        private int _hashCodeOfLastUpdated = 0;
        public virtual void UpdateWith(IDmsDocument sibling)
        {
            // Siblings that are not DmsDocument instances are ignored.
            if (!(sibling is DmsDocument newDmsDocument))
                return;
            int hashCodeOfSibling = newDmsDocument.InternalGetHashCode();
            // A repeat call with a sibling whose hash matches the last one returns without
            // merging.
            if (hashCodeOfSibling == _hashCodeOfLastUpdated)
            {
                return; // same as the last update
            }
            _hashCodeOfLastUpdated = hashCodeOfSibling;
            this.UpdateDmsVersions(newDmsDocument);

            // Swaps rows: this takes the sibling's row and the sibling gets the old one. DataModel
            // is untouched, so only DataRow, and Name when _name is empty, reflect the change.
            VelvovoDmsdocument oldDataRow = _dataRow;
            _dataRow = newDmsDocument._dataRow;
            newDmsDocument._dataRow = oldDataRow;
        }

        public virtual int InternalGetHashCode() => base.GetHashCode();
        /// <summary>
        /// Merges the sibling's versions into this one's by ID. Matching versions are updated in
        /// place, missing ones are disposed and removed, and new ones are added, all in ascending
        /// ID order. For example, current IDs {1,3} and sibling IDs {3,5} give 1 disposed, 3
        /// updated and 5 added, so the result is [3,5].
        /// </summary>
        private void UpdateDmsVersions(DmsDocument newDmsDocument)
        {
            if (newDmsDocument == null)
                return;
            Hashtable hashTable = new Hashtable();
            if (newDmsDocument._dmsVersions != null)
            {
                foreach (IDmsVersion dmsVersion in newDmsDocument._dmsVersions)
                {
                    // Keys are IDs as strings. A duplicate ID keeps the first entry and ignores
                    // the rest.
                    string key = dmsVersion.ID.ToString();
                    if (hashTable.ContainsKey(key))
                    {
                        // Something wrong in DB: Primary key constraint
                    }
                    else
                        hashTable[key] = dmsVersion;
                }
            }

            // Start with items and remove all items found in hashTable.
            // Later add items in hashtable not found in items
            ArrayList itemsToRemove = new ArrayList();
            if (this._dmsVersions != null)
            {
                foreach (IDmsVersion dmsVersion in _dmsVersions)
                {
                    string key = dmsVersion.ID.ToString();
                    // Entries that are not DmsVersion instances read as missing, so the matching
                    // current version is removed.
                    IDmsVersion newDmsVersion = hashTable[key] as DmsVersion;
                    if (newDmsVersion != null)
                    {
                        // The existing object is kept and updated, so outside references to it
                        // stay valid. Its key is dropped so that only new versions remain in the
                        // table.
                        dmsVersion.UpdateWith(newDmsVersion);
                        hashTable.Remove(key);
                    }
                    else
                    {
                        itemsToRemove.Add(dmsVersion);
                    }
                }
            }
            // Nothing removed and nothing new, so the current collection and its order stay as
            // they are.
            if (itemsToRemove.Count == 0 && hashTable.Count == 0)
                return;
            // Remove unused
            foreach (IDmsVersion dmsVersion in itemsToRemove)
            {
                // Removed versions are disposed before they leave the collection.
                dmsVersion.Dispose();
                _dmsVersions.Remove(dmsVersion);
            }

            // Keyed by version ID, so enumerating its values gives ascending ID order. When
            // _dmsVersions is null, the result holds only the sibling's versions.
            SortedList sortedList = new SortedList();
            // Add from items as per acsending IDs
            if (_dmsVersions != null)
            {
                foreach (DmsVersion dmsVersion in _dmsVersions)
                {
                    var key = ((IDmsVersion)dmsVersion).ID;
                    sortedList.Add(key, dmsVersion);
                }
            }

            // Add unused from hashTable
            foreach (DictionaryEntry entry in hashTable)
            {
                sortedList.Add(((IDmsVersion)entry.Value).ID, entry.Value);
            }

            // Recreate the new set of items
            DmsVersionCollection dmsVersionCollection = new DmsVersionCollection();
            foreach (DmsVersion dmsVersion in sortedList.Values)
            {
                dmsVersionCollection.Add(dmsVersion);
            }

            // A new collection object replaces the old one rather than being changed in place.
            _dmsVersions = dmsVersionCollection;
        }

        bool _hasDisposed = false;
        public override void Dispose()
        {
            // Repeat calls do nothing. DataModel is kept; only _dataRow and the versions are
            // released.
            if (_hasDisposed)
                return;
            _dataRow = null;
            if (_dmsVersions != null)
            {
                foreach (IDmsVersion dmsVersion in _dmsVersions)
                {
                    dmsVersion.Dispose();
                }
                _dmsVersions.Clear(); _dmsVersions = null;
            }
            _hasDisposed = true;
        }
        #endregion

        #region IDmsDocument implementation
        /// <summary>
        /// Returns the existing version when its label matches case-insensitively, without
        /// inserting. Otherwise it attaches the new version to this document's ID, inserts it and
        /// caches it.
        /// </summary>
        public virtual IDmsVersion AddVersion(IDmsVersion dmsVer)
        {
            // Loads once if nothing is cached. The DmsVersions getter below may still reload when
            // the loaded collection is empty.
            if (_dmsVersions == null)
                this.LoadVersions();
            foreach (DmsVersion item in this.DmsVersions)
            {
                if (item.VersionLabel.ToLower() == dmsVer.VersionLabel.ToLower())
                    return item;
            }
            // The document must already be stored, because a 0 ID would attach the version to no
            // document.
            dmsVer.DataModel.DmsDocumentKey = ID;
            dmsVer.InsertDb();
            this._dmsVersions.Add(dmsVer);
            return dmsVer;
        }

        public virtual DmsFile RetrieveDmsFile()
        {
            // Without Dms, Volume and InitialID there is nothing to look up, so the method returns
            // null.
            if (string.IsNullOrEmpty(Dms) || Volume == string.Empty || Volume == null || InitialID == string.Empty || InitialID == null)
                return null;
            try
            {
                IDmsManager dmsManager = GetServiceHelper().DmsManager;
                DmsVolume dmsVolume = dmsManager.GetVolume(dmsManager.GetDriverServiceEndpoint(this.Dms), this.Volume);
                if (dmsVolume == null)
                    return null;
                // A failed login skips the lookup and falls through to the null return at the end.
                if (dmsManager.LoginProcedure(dmsVolume))
                {
                    using (LogTimerFactory.DMSTimer(Logger, "RetrieveDmsFile"))
                    {
                        using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                        {
                            // Objects that are not DmsFile come back as null because of the as
                            // cast.
                            return repository.VolumeGetDmsObjectFromID(dmsVolume, this.InitialID) as DmsFile;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and rethrown unchanged.
                if (Logger.IsErrorEnabled) Logger.Error("RetrieveDmsFile threw exception: ", e);
                throw;
            }
            return null;
        }

        public virtual IDmsVersion SelectSingleVersion(string versionLabel)
        {
            // Tries to read the label as an implicit label first. Only when that gives null is the
            // DMS asked to translate the label for this document.
            LabelHelper helper = new LabelHelper();
            ImplicitLabel label = helper.GetImplicitLabel(versionLabel);
            if (label == null)
            {
                try
                {
                    IServiceHelper serviceHelper = this.GetServiceHelper();
                    IDmsManager dmsManager = serviceHelper.DmsManager;
                    DmsVolume dmsVolume = dmsManager.GetVolume(dmsManager.GetDriverServiceEndpoint(this.Dms), this.Volume);
                    // A missing volume or a failed login skips translation and returns the latest
                    // version without any matching.
                    if (dmsVolume != null && dmsManager.LoginProcedure(dmsVolume))
                    {
                        using (LogTimerFactory.DMSTimer(Log, "SelectSingleVersion"))
                        {
                            using (IDmsMetaRepository metaRepo = serviceHelper.GetDmsMetaRepository())
                            {
                                VELTATIA.TRS.WCF.DMS.Domain.DmsDocument dmsDocument = metaRepo.VolumeGetDmsDocument(dmsVolume, this.InitialID);
                                // A document unknown to the DMS leaves label null, which also ends
                                // in the latest version.
                                label = (dmsDocument == null) ? null :
                                    metaRepo.DocumentToImplicitLabel(dmsDocument, versionLabel);
                            }
                        }
                    }
                    else    // DMS volume missing or login failed
                    {
                        return this.LatestDmsVersion;
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("SelectSingleVersion threw exception: ", e);
                    throw;
                }
            }
            if (label != null)
            {
                // Returns the first cached version whose label LabelHelper.Contains matches
                // against the implicit label.
                foreach (IDmsVersion dmsVersion in this.DmsVersions)
                {
                    if (helper.Contains(dmsVersion.VersionLabel, label))
                        return dmsVersion;
                }
            }
            // Fallback when no label was resolved or no version matched. It is null if there are
            // no versions.
            return this.LatestDmsVersion;
        }

        /// <summary>
        /// Stores the document in the DB: updates it if it is already known, otherwise inserts it.
        /// </summary>
        /// <returns>True if a new entry was inserted</returns>
        public virtual bool Save()
        {
            bool isNewAdded = false;
            // A nonzero ID means the row is known, so only an update is needed.
            if (ID != 0)
            {
                // The update runs synchronously, so Save returns after the row is written and
                // exceptions reach the caller.
                UpdateDb();
            }
            else
            {
                // Versions are not loaded here because the cache is cleared at the end anyway.
                IDmsDocument existingDoc = GetDmsDocumentByContent(this.Dms, this.Volume, this.InitialID, false);
                if (existingDoc == null)
                {
                    this.InsertDb();
                    isNewAdded = true;
                }
                else
                {
                    // Adopts the stored ID. Only empty fields are filled from the stored record,
                    // so values already set on this instance win.
                    this.ID = existingDoc.ID;
                    if (StringHelper.IsNullOrEmpty(this.ReferencePath, true))
                        this.ReferencePath = existingDoc.ReferencePath;
                    // The Name getter derives a name from ReferencePath when none is stored, so
                    // this copy applies only when that derived name is empty too.
                    if (StringHelper.IsNullOrEmpty(this.Name, true))
                        this.Name = existingDoc.Name;
                    if (!this.CreationDate.HasValue)
                        this.CreationDate = existingDoc.CreationDate;
                    UpdateDb();
                }
            }
            // Clears the cache so the next DmsVersions access reloads from the database.
            _dmsVersions = null;
            return isNewAdded;
        }

        public virtual IDmsDocument GetDmsDocument(long key)
        {
            // Returns null when no row has this key.
            VelvovoDmsdocument dt = this.DBDmsDocumentRepository.Find(key);
            if (dt == null)
                return null;
            IDmsDocument result = this.CreateDmsDocument();
            // Only DataModel is assigned, not through Domain2Object. The versions are then loaded
            // eagerly.
            result.DataModel = dt;
            result.LoadVersions();
            return result;
        }

        public virtual IDmsDocument GetDmsDocumentByContent(string dms, string vol, string initialID)
        {
            return GetDmsDocumentByContent(dms, vol, initialID, true);
        }

        public virtual IDmsDocument GetDmsDocumentByContent(string dms, string vol, string initialID, bool loadVersions)
        {
            // The nested timers log the total time and the time of the database lookup alone.
            using (LogTimerFactory.DMSTimer(Log, $"GetDmsDocumentByContent - (Dms: '{dms}', Volume: '{vol}', InitialId: '{initialID}')"))
            {
                VelvovoDmsdocument row = null;
                using (
                    LogTimerFactory.DMSTimer(Log,
                        $"GetDmsDocumentByContent - FindDmsDocumenByContent (Dms: '{dms}', Volume: '{vol}', InitialId: '{initialID}')"))
                {
                    row = DBDmsDocumentRepository.FindDmsDocumenByContent(dms, vol, initialID);
                }
                // Returns null when no row matches all three values.
                if (row != null)
                {
                    IDmsDocument dmsDoc = this.CreateDmsDocument();
                    dmsDoc.Domain2Object(row);
                    // Callers that do not need versions, such as Save, pass false to skip the
                    // extra query.
                    if (loadVersions)
                        using (LogTimerFactory.DMSTimer(Log, $"GetDmsDocumentByContent - LoadVersions - dmsDoc: '{dmsDoc.FullName}'"))
                        {
                            dmsDoc.LoadVersions();
                        }
                    return dmsDoc;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a document from the DMS file's metadata and stores it, or adopts an existing row
        /// with the same content.
        /// </summary>
        public virtual IDmsDocument GetByDmsContent(DmsContent dmsContent)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetByDmsContent"))
                {
                    using (IDmsMetaRepository repository = this.GetServiceHelper().GetDmsMetaRepository())
                    {
                        DmsFile dmsFile = dmsContent.DmsFile;
                        DmsDocument dmsDocument = this.CreateDmsDocument() as DmsDocument;
                        string fileName = dmsFile.Name;
                        string contentType = repository.VolumeContentType2DosExt(dmsFile.Volume, dmsFile.ContentType);
                        // Appends the extension the content type maps to, unless the name already
                        // ends with it, compared case-insensitively. A name report with pdf
                        // becomes report.pdf, while report.PDF stays unchanged.
                        if (!string.IsNullOrEmpty(contentType) && !fileName.ToLower().EndsWith(contentType.ToLower()))
                            fileName += "." + contentType.TrimStart('.');
                        dmsDocument.Name = fileName;
                        // The driver name comes from the volume's repository name through the DMS
                        // manager.
                        dmsDocument.Dms = this.GetServiceHelper().DmsManager.GetDriverName(dmsFile.Volume.DmsRepositoryName);
                        dmsDocument.Volume = dmsFile.Volume.Name;
                        dmsDocument.ReferencePath = dmsFile.FullPath;
                        dmsDocument.InitialID = dmsFile.InitialID;
                        dmsDocument.CreationDate = dmsFile.CreationTime;
                        // If a row with the same content already exists, InsertDb2 replaces
                        // DataModel with it, but the file name assigned above stays cached in
                        // _name.
                        dmsDocument.InsertDb2();
                        return dmsDocument;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown unchanged.
                if (Log.IsErrorEnabled) Log.Error("GetByDmsContent threw exception: ", ex);
                throw;
            }
        }


        #endregion

        #region IXml implementation.
        public virtual XmlElement GetXml(XmlDocument xmlDoc, string elemName)
        {
            XmlElement elemDmsDocument = xmlDoc.CreateElement(elemName);
            elemDmsDocument.SetAttribute("class", this.GetType().ToString());
            // Writes ID, Dms, Volume, InitialID, ReferencePath and Name as attributes. Name may be
            // a name derived from the path.
            elemDmsDocument.SetAttribute("id", ID.ToString());
            elemDmsDocument.SetAttribute("Dms", Dms);
            elemDmsDocument.SetAttribute("Volume", Volume);
            elemDmsDocument.SetAttribute("InitialId", InitialID);
            elemDmsDocument.SetAttribute("ReferencePath", this.ReferencePath);
            elemDmsDocument.SetAttribute("Name", Name);
            if (this.CreationDate != null)
                elemDmsDocument.SetAttribute("CreationDate", this.CreationDate.Value.ToString("G", CultureInfo.InvariantCulture.DateTimeFormat));
            // Reading DmsVersions may trigger a database load when nothing is cached.
            elemDmsDocument.AppendChild((this.DmsVersions as DmsVersionCollection).GetXml(xmlDoc, "DmsVersions"));
            return elemDmsDocument;
        }

        #endregion


        #region Other Functions
        //Gets the versions
        public virtual void LoadVersions()
        {
            // Replaces the cache with all stored versions for the current ID. A result of any
            // other collection type becomes null, and the next DmsVersions access tries again.
            _dmsVersions = this.DmsVersionLogic.GetAllByDocument(ID) as DmsVersionCollection;
        }

        #endregion

    }

    /// <summary>
    /// Typed wrapper over CollectionBase for document lists. Membership and position use the list's
    /// own equality.
    /// </summary>
    public class DmsDocumentCollection : CollectionBase
    {
        public IDmsDocument this[int index]
        {
            get { return (IDmsDocument)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IDmsDocument value)
        {
            return List.Add(value);
        }

        public int IndexOf(IDmsDocument value)
        {
            return List.IndexOf(value);
        }

        public IDmsDocument GetFirst()
        {
            // Returns null rather than throwing when the collection is empty.
            return (this.Count > 0 ? this[0] : null);
        }

        public IDmsDocument GetLast()
        {
            // Returns the last element, or null when the collection is empty.
            return (this.Count > 0 ? this[this.Count - 1] : null);
        }

        public void Insert(int index, IDmsDocument value)
        {
            List.Insert(index, value);
        }

        public void Remove(IDmsDocument value)
        {
            List.Remove(value);
        }

        public bool Contains(IDmsDocument value)
        {
            return (List.Contains(value));
        }
    }


    /// <summary>
    /// Distinguishes the different DMS depending on the DMS Type.
    /// </summary>
    public class DmsdriverNames
    {
        /// <summary>
        /// File System.
        /// </summary>
        public const string FileSystem = "File System";

        /// <summary>
        /// Documentum
        /// </summary>
        public const string Documentum = "Documentum";

        /// <summary>
        /// SharePoint2013
        /// </summary>
        public const string SharePoint2013 = "SharePoint2013";

        /// <summary>
        /// TortenexVault Implementation
        /// </summary>
        public const string TortenexVault = "TortenexVault";

        /// <summary>
        /// AmazonS3 Implementation
        /// </summary>
        public const string AmazonS3 = "AmazonS3";

        /// <summary>
        /// CARA Implementation
        /// </summary>
        public const string Cara = "Cara";

        public const string OpenText = "OpenText";

        /// <summary>
        /// Null or empty input never matches. Otherwise the comparison is ordinal and ignores case,
        /// so file system matches FileSystem.
        /// </summary>
        private static bool VerifyDms(string verifyDriver, string driverName)
        {
            if (string.IsNullOrEmpty(verifyDriver))
                return false;
            return string.Equals(verifyDriver, driverName, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Verifies if the current driver is a File System Driver
        /// </summary>
        public static bool IsFileSystem(string driver)
        {
            return VerifyDms(driver, FileSystem);
        }

        /// <summary>
        /// Verifies if the current driver is a documentum driver
        /// </summary>
        /// <param name="driver">DmsRepositoryName value</param>
        /// <returns>Is DmsRepositoryName corresponds to Documentum DM Type</returns>
        public static bool IsDocumentum(string driver)
        {
            return VerifyDms(driver, Documentum);
        }

        public static bool IsSharePoint2013(string driver)
        {
            return VerifyDms(driver, SharePoint2013);
        }

        public static bool IsTortenexVault(string driver)
        {
            return VerifyDms(driver, TortenexVault);
        }

        public static bool IsAmazonS3(string driver)
        {
            return VerifyDms(driver, AmazonS3);
        }

        public static bool IsCara(string driver)
        {
            return VerifyDms(driver, Cara);
        }

        public static bool IsOpenText(string driver)
        {
            // Same ordinal, case-insensitive check against the OpenText name.
            return VerifyDms(driver, OpenText);
        }

    }
}
