/*
 * Wraps a domain folder together with a driver name and credential, exposing its metadata and
 * lazily loaded contents. Child folders, files, raw child objects and the parent are each fetched
 * through DmsAccessUtil on first access and cached in fields. Children turns the raw objects into
 * new DmsFolder and DmsFile wrappers that inherit this folder's driver and resolved credential.
 * Name, FullPath and InitialID are copied in by the constructor and are the only data members. The
 * three modification-time getters share one cached timestamp, so whichever of them is called first
 * decides its value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    /// <summary>
    /// The Dms folder object.
    /// </summary>
    [DataContract]
    public class DmsFolder : IDmsObject
    {
        #region Const
        /// <summary>
        /// DateTime.MinValue marks the timestamp as not yet loaded, and LastModifiedTime,
        /// ModifiedDate and ModifiedDateTime all fill and reuse this one field. A folder whose
        /// LastWriteTime is itself MinValue is read again on every call.
        /// </summary>
        private DateTime _timeModified = DateTime.MinValue;
        #endregion

        #region Fields
        /// <summary>
        /// Full path of the folder
        /// </summary>
        private string _fullPath = null;

        /// <summary>
        /// The Dms initial id of the sub folder.
        /// </summary>
        private string _initialID = null;

        /// <summary>
        /// The folder name.
        /// </summary>
        private string _name = null;

        /// <summary>
        /// The type
        /// </summary>
        private DmsObjectType _type;

        /// <summary>
        /// Dms objects
        /// </summary>
        private IList<WCF.DMS.Domain.DmsObject> _dmsObjects = null;

        /// <summary>
        /// The sub folders.
        /// </summary>
        private List<DmsFolder> _dmsFolders = null;

        /// <summary>
        /// The reference <c>DmsFolder</c>.
        /// </summary>
        private WCF.DMS.Domain.DmsFolder _dmsFolder;

        /// <summary>
        /// The driver name.
        /// </summary>
        private string _driver = null;

        /// <summary>
        /// The folder's child objects.
        /// </summary>
        private List<IDmsObject> _child = null;

        /// <summary>
        /// The Dms object Credential
        /// </summary>
        private DmsCredential _dmsCredential = null;

        /// <summary>
        /// The Dms file
        /// </summary>
        private List<DmsFile> _childFiles = null;

        /// <summary>
        /// The Dms parent Folder
        /// </summary>
        private DmsFolder _parent = null;

        #endregion

        #region Property
        /// <summary>
        /// Returns the stored credential only when it has at least one mapping. A null or
        /// mapping-less credential is replaced by a new DmsCredential on every read, and that
        /// substitute is what the loaders and the child wrappers receive.
        /// </summary>
        public DmsCredential DmsCredential
        {
            get
            {
                DmsCredential credential = new DmsCredential();
                if (this._dmsCredential != null && this._dmsCredential.DmsMappings.Count > 0)
                {
                    credential = this._dmsCredential;
                }
                return credential;
            }
        }

        /// <summary>
        /// Get dms driver
        /// </summary>
        public string Driver
        {
            get
            {
                return this._driver;
            }
        }
        /// <summary>
        /// Get Dms object type.
        /// </summary>
        public DmsObjectType DmsType
        {
            get
            {
                return this._type;
            }
        }

        /// <summary>
        /// Get all sub folders in current folder object.
        /// </summary>
        public List<DmsFolder> ChildFolders
        {
            get
            {
                if (this._dmsFolders == null)
                {
                    using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                    {
                        this._dmsFolders = DmsAccessUtil.GetDmsFolders(this._dmsFolder, this.Driver, this.DmsCredential);

                    }
                    // ToList copies the result into a list owned by this folder. A null result
                    // stays null, so the next access queries again.
                    this._dmsFolders = this._dmsFolders?.ToList();
                }
                return this._dmsFolders;
            }
        }

        /// <summary>
        /// Get all files in current folder object.
        /// </summary>
        public List<DmsFile> ChildFiles
        {
            get
            {
                if (this._childFiles == null)
                {
                    // The empty list is stored before the query, so if the query throws, later
                    // reads return this empty list without retrying. A null result from GetFiles
                    // instead leaves the cache null and causes a new query.
                    this._childFiles = new List<DmsFile>();
                    using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                    {
                        this._childFiles = DmsAccessUtil.GetFiles(this.Driver, this._dmsFolder, this.DmsCredential);
                    }
                }
                return this._childFiles;
            }
        }

        private List<WCF.DMS.Domain.DmsObject> DmsObject
        {
            get
            {
                // An empty cached list counts as not loaded, so an empty folder is queried again
                // on every access.
                if (this._dmsObjects == null || this._dmsObjects.Count == 0)
                {
                    using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                    {
                        this._dmsObjects = DmsAccessUtil.GetDmsObjects(this.Driver,this._dmsFolder,this.DmsCredential);
                    }
                }

                // Each call returns a fresh copy, so callers cannot change the cached list.
                return this._dmsObjects?.ToList();
            }
        }

        /// <summary>
        /// Get all child objects in current folder object.
        /// </summary>
        public List<IDmsObject> Children
        {
            get
            {
                // The list is rebuilt when it is empty as well as when it is null. A folder with
                // no children, or with only objects that are neither folders nor files, goes back
                // to the repository each time Children is read.
                if (this._child == null || this._child.Count == 0)
                {
                    this._child = new List<IDmsObject>();
                    foreach (var dmsObject in this.DmsObject)
                    {
                        // Objects of any other type are skipped. Each wrapper is created anew with
                        // this folder's driver and with the credential resolved by DmsCredential.
                        if (dmsObject is WCF.DMS.Domain.DmsFolder)
                        {
                            WCF.DMS.Domain.DmsFolder folder = dmsObject as WCF.DMS.Domain.DmsFolder;
                            this._child.Add(new DmsFolder(folder,this.Driver,this.DmsCredential));
                        }
                        else if (dmsObject is WCF.DMS.Domain.DmsFile)
                        {
                            WCF.DMS.Domain.DmsFile file = dmsObject as WCF.DMS.Domain.DmsFile;
                            this._child.Add(new DmsFile(file,this.Driver,this.DmsCredential));
                        }
                    }
                }
                return this._child;
            }
        }

        /// <summary>
        /// Get the reference <c>DmsFolder</c>
        /// </summary>
        public WCF.DMS.Domain.DmsFolder ReferenceDmsFolder
        {
            get
            {
                return this._dmsFolder;
            }
        }

        /// <summary>
        /// The folder name.
        /// </summary>
        [DataMember()]
        public string Name
        {
            get
            {
                if (this._name == null)
                {
                    // This falls back to an empty string only when the constructor stored null. An
                    // empty name passed to the constructor is already cached and returned as it
                    // is.
                    this._name = !string.IsNullOrEmpty(this._dmsFolder.Name) ? this._dmsFolder.Name : string.Empty;
                }
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// The folder full path.
        /// </summary>
        [DataMember()]
        public string FullPath
        {
            get
            {
                if (this._fullPath == null)
                {
                    this._fullPath = !string.IsNullOrEmpty(this._dmsFolder.FullPath) ? this._dmsFolder.FullPath : string.Empty;
                }
                return this._fullPath;
            }
            set
            {
                this._fullPath = value;
            }
        }

        /// <summary>
        /// The folder last modified date.
        /// </summary>
        public string LastModifiedTime
        {
            get
            {
                // This uses the full LastWriteTime and formats it with the current culture's
                // default date and time pattern.
                if (this._timeModified == DateTime.MinValue)
                {
                    this._timeModified = this._dmsFolder.LastWriteTime;
                }
                return this._timeModified.ToString();
            }
        }

        /// <summary>
        /// Get the document object creation date.
        /// </summary>
        public string CreationDate
        {
            get
            {
                // The value is read from the wrapped folder on each call and is not cached. Only
                // the date part is formatted, using the current culture's short date pattern.
                return this._dmsFolder.CreationTime.Date.ToShortDateString();
            }
        }

        /// <summary>
        /// Get the document object modified date.
        /// </summary>
        public string ModifiedDate
        {
            get
            {
                if (this._timeModified == DateTime.MinValue)
                {
                    this._timeModified = this._dmsFolder.LastWriteTime;
                }
                return this._timeModified.Date.ToShortDateString();
            }
        }

        /// <summary>
        /// Get the folder initial id.
        /// </summary>
        [DataMember()]
        public string InitialID
        {
            get
            {
                if (this._initialID == null)
                {
                    this._initialID = !string.IsNullOrEmpty(this._dmsFolder.InitialID) ? this._dmsFolder.InitialID : string.Empty;
                }
                return this._initialID;
            }
            set
            {
                this._initialID = value;
            }
        }

        /// <summary>
        /// Get the document object modified date.
        /// </summary>
        public DateTime ModifiedDateTime
        {
            get
            {
                if (this._timeModified == DateTime.MinValue)
                {
                    // The round trip through "yyyy-MM-dd HH:mm:ss" drops fractional seconds, so a
                    // LastWriteTime of 10:15:30.750 becomes 10:15:30 and is cached for the other
                    // two getters. If LastModifiedTime or ModifiedDate ran first, the unrounded
                    // value is returned instead.
                    this._timeModified = DateTime.Parse(this._dmsFolder.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                return this._timeModified;
            }
        }

        /// <summary>
        /// Get the parent folder.
        /// </summary>
        public DmsFolder Parent
        {
            get
            {
                if (this._parent == null)
                {
                    // A null parent is not cached, so each read queries the repository again.
                    using (var repo = DmsAccessUtil.GetDmsMetaRepository(this.DmsCredential))
                    {
                        this._parent = DmsAccessUtil.GetParentDmsFolder(this.Driver,this._dmsFolder,this.DmsCredential);
                    }
                }
                return this._parent;
            }
        } 

        #endregion

        /// <summary>
        /// Initialize a <c>DmsFolder</c> instance
        /// </summary>
        /// <param name="dmsFolder">the reference <c>DmsFolder</c></param>
        public DmsFolder(WCF.DMS.Domain.DmsFolder dmsFolder,
            string dmsDrvier, DmsCredential dmsCredential)
        {
            // Name, FullPath and InitialID go through their setters and are stored as given, even
            // when null, and their getters later turn null into an empty string. Driver has no
            // setter and is set only here.
            this._type = DmsObjectType.DmsFolder;
            this._dmsFolder = dmsFolder;
            this._dmsCredential = dmsCredential;
            this.FullPath = dmsFolder.FullPath;
            this.Name = dmsFolder.Name;
            this.InitialID = dmsFolder.InitialID;
            this._driver = dmsDrvier;
        }
    }
}
