/*
 * Holds the descriptive fields of one DMS node, a document or a folder, and resolves its backing
 * DmsObject only when it is first asked for. Callers fill the fields with one of three
 * InitilizeData overloads: a DataRow with fixed column names, a folder form that forces folder
 * defaults, or a document form. They can then read or change the fields through the properties.
 * RetrieveDmsObject uses DMS, Volume and NativeObjectID to ask the injected manager and repository
 * for the object and keeps the result, so those three values must be set before the first call;
 * InitDmsObject can supply the object directly instead.
 */
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.API.Core.Business
{
    public class DmsObjectDescriptor
    {
        private string _cacheKey;
        private bool _hasChildren;
        private string _dms;
        private string _volume;
        private string _nativeObjectID;
        private string _initialID;
        private string _contentType;
        private string _version;
        private string _name;
        private string _fullPath;
        private DateTime _lastWriteTime;
        private double _size;
        private string _dosContentType;
        private bool _isFolder;
        private bool _isVirtualDocument;
        private string _title;
        private string _status;
        private string _globalId;
        private string _globalVersionId;

        /// <summary>
        /// Null until a caller assigns it, since none of the initializers fill it.
        /// </summary>
        private Hashtable _attributes;

        /// <summary>
        /// Holds the result of RetrieveDmsObject or the value given to InitDmsObject; while it is
        /// null, the next RetrieveDmsObject call queries the repository.
        /// </summary>
        private DmsObject _dmsObject;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected IDmsManager GetDmsManager { get; }

        /// <summary>
        /// This is a factory rather than an instance: RetrieveDmsObject calls it once per lookup
        /// and disposes the repository it returns when the lookup ends.
        /// </summary>
        protected Func<IDmsMetaRepository> GetDmsMetaRepository { get; }

        public DmsObjectDescriptor(IDmsManager dmsManager, Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
        {
            this.GetDmsManager = dmsManager;
            this.GetDmsMetaRepository = dmsMetaRepositoryFunc;
        }

        /// <summary>
        /// To Make an DMS node
        /// </summary>
        public void InitilizeData(DataRow row)
        {
            // Every column read here must exist in the row's table, or the indexer throws; text
            // columns that hold DBNull become empty strings through ToString.
            _name = row["Name"].ToString();
            _version = row["Version"].ToString();
            _nativeObjectID = row["Object ID"].ToString();
            _contentType = row["Rendition"].ToString();
            _size = new ConvertHelper().ToDouble(row["Size"].ToString());
            // Unlike the ToString reads, Convert.ToDateTime here and the Convert.ToBoolean calls
            // below throw on DBNull, so these four columns need real values.
            _lastWriteTime = Convert.ToDateTime(row["Date Modified"]);
            _fullPath = row["Full Path"].ToString();
            _initialID = row["Initial ID"].ToString();
            _hasChildren = Convert.ToBoolean(row["HasChildren"]);
            _volume = row["Volume"].ToString();
            _isFolder = Convert.ToBoolean(row["IsFolder"]);
            _isVirtualDocument = Convert.ToBoolean(row["IsVirtual"]);
            _dms = row["Dms"].ToString();
            _dosContentType = row["DosContentType"].ToString();
            _title = row["Title"].ToString();
            DocumentType = row["Document Type"].ToString();
            _status = row["Status"].ToString();

        }

        /// <summary>
        /// To Make an DMS node data for folder
        /// </summary>
        public void InitilizeData(string DMS, string volName, string name, string nativeID, string initialID, string fullPath, DateTime timeModified)
        {
            // Only the fields a folder needs are set; title, DocumentType, global IDs and the
            // attribute table keep whatever values the instance already had.
            _name = name;
            _version = string.Empty;
            _nativeObjectID = nativeID;
            // Folders get a fixed content type and a size of zero, and are always marked as having
            // no children.
            _contentType = "File Folder";
            _size = 0;
            _lastWriteTime = timeModified;
            _fullPath = fullPath;
            _initialID = initialID;
            _hasChildren = false;
            _volume = volName;
            _isFolder = true;
            _isVirtualDocument = false;
            _dms = DMS;
            _dosContentType = string.Empty;
            _status = string.Empty;
        }

        /// <summary>
        /// To Make an DMS node data
        /// </summary>
        public void InitilizeData(string DMS, string volName, string name, string version, string nativeID, string initialID, string fullPath, string contentType, DateTime timeModified, object size, bool isVirtual, string extension, string title, string status, string globalId = "", string globalVersionId = "")
        {
            _name = name;
            _version = version;
            _nativeObjectID = nativeID;
            _contentType = contentType;
            // The size is converted through its string form, so a null size throws here; a number
            // such as 1024 is passed on as the text "1024".
            _size = new ConvertHelper().ToDouble(size.ToString());
            _lastWriteTime = timeModified;
            _fullPath = fullPath;
            _initialID = initialID;
            // Nodes built by this overload are always marked as non-folders with no children,
            // whatever the other arguments are.
            _hasChildren = false;
            _volume = volName;
            _isFolder = false;
            _isVirtualDocument = isVirtual;
            _dms = DMS;
            _dosContentType = extension;
            _title = title;
            _status = status;
            // Both global IDs default to empty strings when the caller omits them.
            _globalId = globalId;
            _globalVersionId = globalVersionId;
        }

        /// <summary>
        /// If node has any child
        /// </summary>
        public bool HasChildren
        {
            get { return _hasChildren; }
            set { _hasChildren = value; }
        }

        public string DMS
        {
            get { return _dms; }
            set { _dms = value; }
        }

        /// <summary>
        /// Volume Name
        /// </summary>
        public string Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        /// <summary>
        /// Native Object ID
        /// </summary>
        public string NativeObjectID
        {
            get { return _nativeObjectID; }
            set { _nativeObjectID = value; }
        }

        /// <summary>
        /// Initial ID
        /// </summary>
        public string InitialID
        {
            get { return _initialID; }
            set { _initialID = value; }
        }

        /// <summary>
        /// Content Type
        /// </summary>
        public string ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        /// <summary>
        /// Version of the node
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Name of the node
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Full path of the node
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
            set { _fullPath = value; }
        }

        /// <summary>
        /// Node last modified
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            set { _lastWriteTime = value; }
        }

        /// <summary>
        /// Size of the node
        /// </summary>
        public double Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Dos Content Type
        /// </summary>
        public string DosContentType
        {
            get { return _dosContentType; }
            set { _dosContentType = value; }
        }

        /// <summary>
        /// IsFolder
        /// </summary>
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }

        /// <summary>
        /// IsVirtualDocument
        /// </summary>
        public bool IsVirtualDocument
        {
            get { return _isVirtualDocument; }
            set { _isVirtualDocument = value; }
        }

        /// <summary>
        /// (Attribute Key, Attribute Value) Pair
        /// </summary>
        public Hashtable Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// Title of the node.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string CacheKey
        {
            get { return _cacheKey; }
            set { _cacheKey = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string DocumentType { get; set; }

        /// <summary>
        /// Global_ID of the node
        /// </summary>
        public string GlobalID
        {
            get { return _globalId; }
            set { _globalId = value; }
        }

        /// <summary>
        /// Global_Version ID of the node
        /// </summary>
        public string GlobalVersionID
        {
            get { return _globalVersionId; }
            set { _globalVersionId = value; }
        }

        /// <summary>
        /// Get DMS Object
        /// </summary>
        public DmsObject RetrieveDmsObject()
        {
            try
            {
                // The lookup runs only while nothing is cached, so repeated calls after a success
                // return the same object without touching the repository.
                if (_dmsObject == null)
                {
                    // The timer wraps both creating the repository and the lookup, so the logged
                    // time covers the whole remote round trip.
                    using (LogTimerFactory.DMSTimer(Log, "RetrieveDmsObject"))
                    {
                        // The repository is created fresh for this lookup and disposed when the
                        // block ends, so no repository outlives the call.
                        using var dmsMetaRepository = GetDmsMetaRepository();
                        // The lookup is chained: the DMS name selects a driver endpoint, the
                        // endpoint and Volume select a volume, and the volume and NativeObjectID
                        // select the object.
                        _dmsObject = dmsMetaRepository.VolumeGetDmsObjectFromID(dmsMetaRepository.GetVolume(GetDmsManager.GetDriverServiceEndpoint(this.DMS), Volume), NativeObjectID);
                    }
                }

                return _dmsObject;
            }
            catch (Exception ex)
            {
                // An exception thrown before the assignment leaves the cache null, so a later call
                // tries the lookup again; throw without an argument keeps the original stack
                // trace.
                if (Log.IsErrorEnabled)
                {
                    Log.Error("RetrieveDmsObject threw exception: ", ex);
                }
                throw;
            }
        }

        /// <summary>
        /// InitDmsObject
        /// </summary>
        public void InitDmsObject(DmsObject dmsObject)
        {
            // Setting the cache here makes RetrieveDmsObject return this object without a
            // repository call; passing null clears it, so the next retrieval queries again.
            _dmsObject = dmsObject;
        }
    }
}
