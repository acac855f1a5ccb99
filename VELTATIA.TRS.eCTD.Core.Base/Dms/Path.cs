/*
 * Normalized DMS or UNC path with helpers for its parts and comparisons. The constructor trims
 * trailing separators and folds '.' and '..' segments once. Name, Parent, IsRoot, IsValid and
 * relative names are then all derived from that string by splitting on the separator characters.
 * Driver, Volume and FullNameWithoutVolume come from one lazy SplitFullName call to the metadata
 * repository. Paths starting with two backslashes count as file-system paths and compare
 * case-insensitively, while others compare exactly.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Win.IO;
using Unity;

// ReSharper disable once CheckNamespace
namespace VELTATIA.TRS.eCTD.Core.Base.Dms
{
    public class Path : IPath
    {
        [Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency] public Func<string, IDirectoryPath> CreateDirectoryPath { get; set; }
        [Dependency] public Func<string, DocumentType, Label[], IFilePath> CreateFilePathWith3Params { get; set; }
        [Dependency] public Func<string, DocumentType, IFilePath> CreateFilePathWith2Params { get; set; }
        [Dependency] public Func<string, IFilePath> CreateFilePathWith1Params { get; set; }
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected readonly string _path = null;
        private string _fullNameWithoutVolume = null;
        private string _volume = null;
        private string _driver = null;
        protected IDirectoryPath _parent = null;

        #region CTOR
        /// <summary>
        /// Leaves _path null, so FullName is null. GetHashCode and IsValid cope with that, while
        /// Name, Equals and IsRoot throw NullReferenceException.
        /// </summary>
        public Path()
        {
        }

        protected Path(string path)
        {
            if (path == null)
                throw new NullReferenceException("path is null");

            // "test\test.doc" => "test\test.doc"
            // "test\test.doc\" => "test\test.doc"
            path = path.TrimEnd(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
            string[] paths = path.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);

            Collection<string> list = new Collection<string>();
            // Folds segments from left to right. A '.' is dropped unless it would be the first
            // kept segment. A '..' removes the previous kept segment, but is kept itself when the
            // list is empty or already ends in '..'. Example: segments a, b, .., c give a, c,
            // while segments .., x stay .., x.
            for (var idx = 0; idx < paths.Length; idx++)
            {
                var s = paths[idx];
                if (s == ".")
                {
                    // 處理 . 的情況
                    // 當分割過後是.，位。list >0移除掉,或跳過加入
                    if (list.Count > 0)
                    {
                        continue;
                    }
                }
                else if(s== "..")
                {
                    // 處理..的情況
                    // 如果最後一個元素是有效元素，則抽掉預後一個元素
                    var lastElement = list.Count > 0 ? list[list.Count - 1] : "..";
                    if (lastElement != "..")
                    {
                        list.RemoveAt(list.Count - 1);
                        continue;
                    }
                    // 如果只有列有一個.. 表示無任何元素，在跳過不加入
                }
                list.Add(s);
            }

            // All split characters are rejoined with the primary separator, so mixed separators in
            // the input come out uniform.
            _path = string.Join(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChar.ToString(), list);
        }
        #endregion

        #region Public Properties
        public virtual string FullName
        {
            get
            {
                return _path;
            }
        }

        private void Parse()
        {
            // Runs only while all three parts are still empty. Once any part is filled, a later
            // getter whose own field is empty does not query again and returns the empty value.
            if ((string.IsNullOrEmpty(_driver)) && (string.IsNullOrEmpty(_volume)) && (string.IsNullOrEmpty(_fullNameWithoutVolume)))
            {

                try
                {
                    using (LogTimerFactory.DMSTimer(Log, nameof(Parse)))
                    {
                        using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
                        {
                            // SplitFullName fills the three fields through its out parameters. A
                            // false result or a blank driver is only logged, and the getters then
                            // return whatever was written. Exceptions are logged and rethrown.
                            if (!metaRepository.SplitFullName(FullName, out _driver, out _volume, out _fullNameWithoutVolume) ||
                                StringHelper.IsNullOrEmpty(_driver, ignoreWhiteSpace: true))
                            {
                                Log.ErrorFormat("Driver Not Found: {0}", FullName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Parse threw exception: ", ex);
                    throw;
                }
            }
        }

        public virtual string FullNameWithoutVolume
        {
            get
            {
                if (string.IsNullOrEmpty(_fullNameWithoutVolume))
                {
                    Parse();
                }
                return _fullNameWithoutVolume;
            }
        }

        public virtual string Volume
        {
            get
            {
                if (string.IsNullOrEmpty(_volume))
                {
                    Parse();
                }
                return _volume;
            }
        }

        public virtual string Name
        {
            get
            {
                // Text after the last separator; with no separator the whole path is returned.
                string path = FullName;
                int separator = path.LastIndexOfAny(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
                return path.Substring(separator + 1);
            }
        }

        /// <summary>
        /// Counts leading segments that match case-insensitively, adds one '../' per unmatched base
        /// segment, then appends the rest of this path joined with '/'. Example: this x/a/b/c.doc
        /// with base x/a/d matches two segments and adds one '../', giving ../b/c.doc. No match at
        /// all returns the full name unchanged. A UNC path matching in exactly two segments is
        /// likewise treated as unrelated.
        /// </summary>
        public virtual string GetRelativeName(IPath baseDirectory)
        {
            string thisFullName = FullName;
            string baseFullName = baseDirectory.FullName;

            string[] pathParts = thisFullName.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
            string[] basePathParts = baseFullName.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);

            int minLength = Math.Min(pathParts.Length, basePathParts.Length);

            int matchCount = 0;
            for (; matchCount < minLength; matchCount++)
            {
                if (string.Compare(pathParts[matchCount], basePathParts[matchCount], true) != 0)
                {
                    break;
                }
            }

            if ((matchCount == 0) || 
                (matchCount == 2 && IsFileSystem)) // base is not related to this
                return thisFullName;

            string result = "";

            for (int i = 0; i < (basePathParts.Length - matchCount); i++)
                result += "../";

            result += string.Join("/", pathParts, matchCount, pathParts.Length - matchCount);

            return result;
        }

        /// <summary>
        /// The same instance is equal at once. Otherwise both names have the alternate separator
        /// replaced by the primary one, and then UNC paths compare case-insensitively while others
        /// compare exactly. Only this path's IsFileSystem picks the mode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
                return true;

            if (!(obj is Path))
                return false;

            Path path = (Path)obj;
            string thisFullName = FullName.Replace(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar, VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChar);

            string objFullName = path.FullName.Replace(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar, VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChar);

            if (IsFileSystem)
                return string.Compare(thisFullName, objFullName, true) == 0; // file system is case-insensitive
            else
                return thisFullName == objFullName;
        }

        public virtual bool IsSameName(string name)
        {
            if (IsFileSystem)
                return string.Compare(Name, name, true) == 0; // file system is case-insensitive
            else
                return Name == name;
        }

        /// <summary>
        /// Mirrors Equals: separators are normalized the same way and UNC paths get a
        /// case-insensitive hash, so equal paths hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (FullName != null)
            {
                string fullName = FullName.Replace(VELTATIA.TRS.Common.Win.IO.Path.AltDirectorySeparatorChar, VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChar);
                if (IsFileSystem)
                    return StringComparer.CurrentCultureIgnoreCase.GetHashCode(fullName); // file system is case-insensitive
                return fullName.GetHashCode();
            }
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// Leading backslashes are trimmed before splitting, so a bare \\host counts as one segment
        /// and fails, while two or more segments pass. A null FullName throws inside the try and
        /// yields false.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                try
                {
                    // check if path is valid. the path should be at least '/xxx/xxx'
                    return FullName.TrimStart('\\').Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars).Length > 1;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                return false;
            }
        }

        public virtual bool IsFileSystem
        {
            get
            {
                return FullName.StartsWith(@"\\");
            }
        }

        /// <summary>
        /// Separators at both ends are trimmed before the segments are counted. A UNC path is root
        /// with a single segment; any other path is root with up to two, so two segments count as
        /// root and three do not.
        /// </summary>
        public virtual bool IsRoot
        {
            get
            {
                // remover slashes at begin and/or end
                string relName = FullName;
                relName = relName.Trim(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars); // rel -> '>xxx'
                int levels = relName.Split(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars).Length;
                if (IsFileSystem)
                    return (levels < 2);
                else
                    return (levels < 3); // vol level
            }
        }
        /// <summary>
        /// For a DmsFile, the document type comes from the document found by InitialID, or a new
        /// DocumentType when the document or its type is missing. Its labels are copied into a new
        /// array, empty when it has none. Any other object becomes an IDirectoryPath. Both cases
        /// use the first FullNames entry, which must exist, and a null dmsObject throws
        /// NullReferenceException.
        /// </summary>
        public IPath Create(DmsObject dmsObject)
        {
            DmsFile file = dmsObject as DmsFile;
            if (file != null)
            {
                DocumentType documentType = new DocumentType();
                Label[] labels = null;

                using (IDmsMetaRepository metaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
                {
                    DmsDocument doc = metaRepository.VolumeGetDmsDocument(file.Volume, file.InitialID);
                    if (doc != null)
                    {
                        documentType = doc.DocumentType ?? new DocumentType();
                    }
                }

                if (file.Labels != null)
                {
                    labels = new Label[file.Labels.Count];
                    file.Labels.CopyTo(labels, 0);
                }
                else
                {
                    labels = new Label[0];
                }


                return CreateFilePathWith3Params.Invoke(file.FullNames[0], documentType, labels);
            }
            return CreateDirectoryPath.Invoke(dmsObject.FullNames[0]);
        }
        #endregion

        #region Disposable Implement
        /// <summary>
        /// Drops the injected factories and the cached parent. Afterwards Create, an uncached
        /// Parent, or a Parse that still has to run throws NullReferenceException.
        /// </summary>
        public virtual void Dispose()
        {
            GetServiceHelper = null;
            CreateDirectoryPath = null;
            CreateFilePathWith3Params = null;
            CreateFilePathWith2Params = null;
            CreateFilePathWith1Params = null;
            _parent = null;
        }
        #endregion

        #region IPath
        public string Driver
        {
            get
            {
                if (string.IsNullOrEmpty(_driver))
                {
                    Parse();
                }
                return _driver;
            }
        }

        /// <summary>
        /// Cached after the first call. The parent is the text before the last separator, turned
        /// into an IDirectoryPath by the injected factory. When the only separator is the first
        /// character, or there is none, that text is empty; for example, a gives an empty string.
        /// </summary>
        public virtual IDirectoryPath Parent
        {
            get
            {
                if (_parent == null)
                {
                    string path = this.FullName;
                    // case 1: "/aaa/bbb/ccc" or "//host/share/dir/ccc" => get "/aaa/bbb" or "//host/share/dir"
                    // case 2: "/aaa" or "//host"  => get  "/" or "//"
                    // case 3: "/" or "//" => get "/" or "//"
                    int separator = path.LastIndexOfAny(VELTATIA.TRS.Common.Win.IO.Path.DirectorySeparatorChars);
                    _parent = this.CreateDirectoryPath.Invoke(path.Substring(0, Math.Max(separator, 0)));
                }
                return _parent;
            }
        }
        #endregion
    }
}
