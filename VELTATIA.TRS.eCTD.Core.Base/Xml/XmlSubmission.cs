/*
 * Represents one submission folder inside an XML application and loads its index and regional
 * documents on demand through container-injected factories. Documents is filled lazily by
 * GetDocuments. GetDocuments reads the dtd-version of index.xml through ICHVersion, finds the
 * matching ICH and region packages, opens both documents and attaches the regional one to the
 * index. Many members read through Documents, which is null when loading fails. Leaf-object
 * lookups are forwarded to the paired auxiliary submission. Contains decides whether a DMS file
 * belongs to this submission by path pattern, schema file lists or the index document.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Text.RegularExpressions;

using log4net;

using VELTATIA.TRS.eCTD.Core.Base.Dms;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Agent.Interface;

using VELTATIA.TRS.Common.Data.Interface;
using IXmlSubmission = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlSubmission;
using Unity;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

#endregion

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    public class XmlSubmission : IXmlSubmission
    {
        /// <summary>
        /// Cached result of GetFileService, filled on the first read of FileService.
        /// </summary>
        private IFile _fileService = null;
        [Dependency]
        public Func<ISchemaService> CreateSchemaService { get; set; }

        [Dependency]
        public Func<IXmlSubmission, IFile, IXmlDocument> CreateXMLDocument { get; set; }

        [Dependency]
        public Func<IDirectory> CreateDmsDirectory { get; set; }

        

        [Dependency]
        public Func<IAgentApplication> CreateAgentApplication { get; set; }

        [Dependency]
        public Func<IDirectory, string, IDirectory> CreateDmsDirectoryWithDirectoryString { get; set; }

        [Dependency]
        public Func<IConfigurationSettings, IIndexXmlDocument, DocumentType, IDocuments> CreateDocuments { get; set; }

        [Dependency]
        public Func<IFile> GetFileService { get; set; }

        /// <summary>
        /// File service to use
        /// </summary>
        public IFile FileService
        {
            get
            {
                // Resolved once. While GetFileService is null the property returns null, and a
                // later read tries again.
                if(_fileService == null && GetFileService != null)
                {
                    _fileService = GetFileService();
                }
               return _fileService;
            }
        }

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Regex _regex = new Regex(@"^[/\\]?\d{4}[/\\]((m1[/\\](\w{2}[/\\])?)?util[/\\].+|index\.xml$|index-md5\.txt$)", RegexOptions.IgnoreCase);

        private IXmlApplication _xmlApplication = null;
        #region Constructors

        /// <summary>
        /// The container builds through this constructor and fills the [Dependency] properties;
        /// _xmlApplication and _name stay null here.
        /// </summary>
        [InjectionConstructor]
        public XmlSubmission() { }
        /// <summary>
        /// Requires an application. A given submission base is stored and gets this instance as its
        /// AuxiliarySubmission, so the two refer to each other.
        /// </summary>
        public XmlSubmission(IXmlApplication xmlApplication, string name, ISubmissionBase ectdSubmission)
        {
            if (xmlApplication == null)
                throw new ArgumentNullException("xmlApplication");

            _xmlApplication = xmlApplication;

            _name = name;

            if (ectdSubmission != null)
            {
                _ectdSubmission = ectdSubmission;
                // -- Assign Self
                ectdSubmission.AuxiliarySubmission = this;
            }
        }

        /// <summary>
        /// Like the three-argument form but without pairing. AuxiliarySubmission stays null until
        /// set, and the leaf-object lookups then return 0.
        /// </summary>
        public XmlSubmission(IXmlApplication xmlApplication, string name)
        {
            if (xmlApplication == null)
                throw new ArgumentNullException("xmlApplication");

            _xmlApplication = xmlApplication;

            _name = name;
        }
        #endregion

        #region Fields

        private readonly string _name = null;
        private ISubmissionBase _ectdSubmission = null;
        /// <summary>
        /// Parsed from Name on the first read of Sequence.
        /// </summary>
        private VELTATIA.TRS.Common.Data.Logic.SequenceNumber _sequenceNumber = null;
        /// <summary>
        /// Cached ELNEREN schema that Contains uses for util files.
        /// </summary>
        private ISchema _elnerenSchema = null;
        private string[] _relatedSequenceNumbers = null;
        private IDirectory _submissionFolder = null;
        protected ISubmission _submission = null;
        private string _ichVersion = null;
        /// <summary>
        /// Last file opened successfully by OpenDmsFile.
        /// </summary>
        IFile _dmsFile = null;

        private IDocuments _documents = null;
        private IDirectory _directory = null;
        #endregion

        #region Properties

        public long ID { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Clears the factories, the application and most caches. _name, _ichVersion,
        /// _relatedSequenceNumbers and ID are kept.
        /// </summary>
        public virtual void Dispose()
        {
            CreateSchemaService = null;
            CreateXMLDocument = null;
            CreateDmsDirectory = null;
            CreateAgentApplication = null;
            CreateDmsDirectoryWithDirectoryString = null;
            CreateDocuments = null;
            GetFileService = null;
            _sequenceNumber = null;
            _directory = null;
            _dmsFile = null;
            _documents = null;
            _ectdSubmission = null;
            _fileService = null;
            _submission = null;
            _submissionFolder = null;
            _xmlApplication = null;
            _elnerenSchema = null;
        }
        #endregion


        #region IXmlSubmission Members
        /// <summary>
        /// Read from the owning application, so it needs one of the constructors that take an
        /// application.
        /// </summary>
        public virtual IConfigurationSettings Settings
        {
            get { return _xmlApplication.Settings; }
        }

        /// <summary>
        /// Goes through the lazily loaded Documents and its regional document, so both must be
        /// present.
        /// </summary>
        public virtual IServerRegionDtd Region
        {
            get { return Documents.Regional.ServerRegion; }
        }

        public virtual ITemplate Template
        {
            get { return Documents.Regional.Template; }
        }

        public virtual ISchemas Schemas
        {
            get { throw new NotSupportedException("Not Support for XMLSubmission"); }
        }
        public virtual ISubmission Handle
        {
            get
            {
                throw new NotSupportedException("Not support for XMLSubmission");
            }
            set
            {
                throw new NotSupportedException("Not support for XMLSubmission");
            }
        }

        public virtual IApplicationBase Application
        {
            get { return _xmlApplication; }
        }

        /// <summary>
        /// Forwarded to the paired auxiliary submission; returns 0 when there is none.
        /// </summary>
        public virtual long GetLeafObjectIdFromLeafId(string leafId)
        {

            if (AuxiliarySubmission != null)
            {
                return AuxiliarySubmission.GetLeafObjectIdFromLeafId(leafId);
            }
            return 0;

        }

        /// <summary>
        /// Forwarded to the paired auxiliary submission; returns 0 when there is none.
        /// </summary>
        public virtual long GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId)
        {

            if (AuxiliarySubmission != null)
            {

                return AuxiliarySubmission.GetLeafObjectIdFromLeafIdPreserveLeafID(leafId);

            }
            return 0;

        }

        public virtual string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Read lazily from the dtd-version attribute on the root of index.xml, and cached only
        /// once a value is found.
        /// </summary>
        public virtual string ICHVersion
        {
            get
            {
                try
                {
                    if (_ichVersion == null)
                    {
                        string indexPath = Directory.Path.Combine("index.xml").FullName;
                        // When index.xml is missing the property returns null without caching, so
                        // the next read tries again.
                        IFile indexFile = OpenDmsFile(indexPath);
                        if (indexFile == null)
                        {
                            return null;
                        }
                        // A factory result of another type makes xd null. That null, or a missing
                        // dtd-version attribute, throws here and is handled by the general catch
                        // below.
                        XmlDocument xd = CreateXMLDocument(this, indexFile) as XmlDocument;
                        _ichVersion = xd.Handle.DocumentElement.ToXElement().Attribute("dtd-version").Value;
                    }

                    return _ichVersion;
                }
                catch (LoginFailedException ex)
                {
                    // A login failure is logged both to log4net and to the job logger with the
                    // volume name, then rethrown.
                    Log.Error(ex.Message, ex);
                    Settings.Logger.Log(_submission, "Error.Dms.Login.Failed.1", ex.Volume.Name);
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                    // Only the metadata-synchronising job gets null back on failure; every other
                    // job type sees the exception.
                    if (Settings.Job.JobType == (JobQueueType)JobType.WCFSynchronizeMetaData)
                        return null;
                    throw;
                }
            }
        }

        public virtual string RegionDTDVersion
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Created from Name on the first read and reused afterwards.
        /// </summary>
        public virtual ISequenceNumber Sequence
        {
            get
            {
                if (_sequenceNumber == null)
                    _sequenceNumber = new VELTATIA.TRS.Common.Data.Logic.SequenceNumber(Name);

                return _sequenceNumber;
            }
        }

        /// <summary>
        /// Holds zero or one element: the regional document when it implements the agent IRegional
        /// interface, otherwise nothing.
        /// </summary>
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional[] Regionals
        {
            get
            {
                var regionalDocument = this.RegionalXmlDocument as VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional;
                return regionalDocument == null ? new VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional[] { } : new VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional[] { regionalDocument };
            }
        }

        /// <summary>
        /// Only the single regional document is checked. It is returned when its RegionalName
        /// matches ignoring case; otherwise the result is null.
        /// </summary>
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional SelectRegional(string regionalName)
        {
            var regionalDocument = this.Documents.Regional;
            if (regionalDocument == null)
            {
                return null;
            }
            //We can still use the ordinal check as the API documentation specifies the value of regionalName to be "release" and not "release_r022" which was contrary to what was indicated 
            else if (string.Equals(regionalDocument.RegionalName, regionalName, StringComparison.OrdinalIgnoreCase))
            {
                return regionalDocument;
            }
            return null;
        }

        /// <summary>
        /// Searches the index first and the regional document only when the index has no match.
        /// Returns null when Documents could not be loaded.
        /// </summary>
        public virtual ILeaf SelectSingleLeaf(string leafId)
        { 
            ILeaf leaf = null;
            if (Documents != null)
            {
                leaf = Documents.Index.SelectSingleLeaf(leafId);
                if (leaf == null)
                {
                    leaf = Documents.Regional?.SelectSingleLeaf(leafId);
                }
            }
            return leaf;
        }

        /// <summary>
        /// Returns true without inspecting the submission.
        /// </summary>
        public virtual bool Validate(ILogger logger) { return true; }

        /// <summary>
        /// The auxiliary submission.
        /// </summary>
        /// <remarks>The specified auxiliary submission should be associated with this instance, so no new implementation is needed for this property</remarks>
        public virtual ISubmissionBase AuxiliarySubmission { get { return _ectdSubmission; } set { _ectdSubmission = value; } }

        /// <summary>
        /// Built once from RegionalXmlDocument.RelatedSequences, each value converted with
        /// ToString. Later changes to the regional document are not reflected.
        /// </summary>
        public virtual string[] RelatedSequenceNumbers
        {
            get
            {
                if (_relatedSequenceNumbers == null)
                {
                    System.Collections.ArrayList arrRel = new System.Collections.ArrayList();
                    foreach (var seq in RegionalXmlDocument.RelatedSequences)
                    {
                        arrRel.Add(seq.ToString());
                    }
                    _relatedSequenceNumbers = (string[])arrRel.ToArray(typeof(string));
                }

                return _relatedSequenceNumbers;
            }
        }

        /// <summary>
        /// Created only when Settings.CopyFile is set, at DmsCopyPath combined with the application
        /// name and then the submission name. Otherwise it stays null and is re-checked on each
        /// read.
        /// </summary>
        public virtual IDirectory SubmissionFolder
        {
            get
            {
                if (_submissionFolder == null)
                {
                    if (Settings.CopyFile)
                    {
                        IDirectoryPath dmsPath = Settings.DmsCopyPath;
                        dmsPath = dmsPath.Combine(Application.Name);
                        dmsPath = dmsPath.Combine(Name);
                        _submissionFolder = CreateDmsDirectory().Create(Settings, dmsPath);
                    }
                }
                return _submissionFolder;
            }
        }

        /// <summary>
        /// Forwarded to the paired auxiliary submission; returns 0 when there is none.
        /// </summary>
        public virtual long GetObjectIdFromLeafIdForImpELNEREN(string leafId)
        {
            if (AuxiliarySubmission != null)
            {
                return AuxiliarySubmission.GetObjectIdFromLeafIdForImpELNEREN(leafId);
            }
            return 0;

        }

        /// <summary>
        /// GetDocuments runs on the first read and again on later reads for as long as it returns
        /// null. The setter replaces the cached value.
        /// </summary>
        public virtual IDocuments Documents
        {
            get
            {
                if (_documents == null)
                {
                    _documents = GetDocuments();
                }
                return _documents;
            }

            set { _documents = value; }
        }

        /// <summary>
        /// Returns null when there are no settings or no index document could be opened. It also
        /// returns null, after logging, on any exception other than a DMS login failure. A login
        /// failure is logged and rethrown.
        /// </summary>
        public virtual IDocuments GetDocuments()
        {
            try
            {
                var settings = Settings;

                if (settings != null)
                {
                    //-Build IndexXmlDocument
                
                    var ichMef = CreateAgentApplication()?.FindIchMefPackage(ICHVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IServerMefPackage;
                    // ICHVersion selects the ICH package, which opens the index from this
                    // submission's directory. A null at any step leaves index null.
                    var index = ichMef?.XmlServices?.OpenIndexXmlDocument(this, Directory.Path);

                    // The region package is chosen by server region name and regional DTD version
                    // from the settings. The regional document may be null while the index still
                    // loads.
                    var regionalMef = CreateAgentApplication()?.FindRegionMefPackage(settings?.ServerRegion?.Name, settings.RegionalDtdVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IServerMefPackage;
                    IRegionalXmlDocument regional = regionalMef?.XmlServices?.OpenRegionalXmlDocument(this, Directory.Path);

                    // The regional document is attached to the index before wrapping, including
                    // when it is null.
                    if(index != null)
                    {
                        index.Regional = regional;
                    }

                    // CreateDocuments wraps the index together with the configured source document
                    // type.
                    return index == null ? null : CreateDocuments(Settings, index, Settings.SourceDocumentType);
                }

                return null;
            }
            catch (LoginFailedException ex)
            {
                Log.Error(ex.Message, ex);
                Settings.Logger.Log(_submission, "Error.Dms.Login.Failed.1", ex.Volume.Name);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                return null;
            }

        }

        /// <summary>
        /// Resolves filePath against this submission's directory using the application's document
        /// type, and returns null when the file service reports that no such file exists.
        /// Directory.Path must be the Dms Path class, because the as-cast otherwise yields null and
        /// the call throws.
        /// </summary>
        public virtual IFile OpenDmsFile(string filePath)
        {
            IFilePath filepath = (Directory.Path as VELTATIA.TRS.eCTD.Core.Base.Dms.Path).CreateFilePathWith2Params(filePath, _xmlApplication.DocumentType);
            if (FileService.Exist(Settings, filepath, true))
                return  _dmsFile = FileService.Open(Settings, filepath);

            return null;
        }

        private IIndexXmlDocument IndexXmlDocument
        {
            get { return Documents.Index; }
        }

        public virtual IRegionalXmlDocument RegionalXmlDocument
        {
            get { return Documents.Regional; }
        }
        #region IEctdSubmissionBase Members



        /// <summary>
        /// Matches paths by lowercased prefix against the application path, then checks the
        /// remainder against _regex. util files belong only if an index, regional or ELNEREN schema
        /// lists their name. index.xml and index-md5.txt always belong. Any other file is decided
        /// by the index document.
        /// </summary>
        public virtual bool Contains(IFile file)
        {
            // Both sides are lowercased, so the prefix test ignores case. For example,
            // "D:\Apps\A1\0003\index.xml" against "d:\apps\a1" leaves "\0003\index.xml" for the
            // pattern.
            string filepath = file.FullName.ToLower();
            string baseQueryPath = _xmlApplication.Path.FullName.ToLower();
            if (!filepath.StartsWith(baseQueryPath)) return false;

            filepath = filepath.Substring(baseQueryPath.Length);
            if (_regex.IsMatch(filepath))
            {
                if (filepath.Contains(@"\util\"))
                {
                    // Null when no ELNEREN DTD version is configured or no package is found. It is
                    // then looked up again on the next util file.
                    if (_elnerenSchema == null)
                    {
                        var metaData = string.IsNullOrEmpty(Settings?.ElnerenDtdVersion) ? null : CreateAgentApplication().FindElnerenMefPackage(Settings.ElnerenDtdVersion) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage;
                        _elnerenSchema = metaData == null ? null : metaData.SchemaServices.CreateInstance("elneren", Settings.ElnerenDtdVersion);
                    }
                    // Compared by file name against the index schema first, then the regional
                    // schema, then the ELNEREN schema; a null schema counts as no match.
                    return
                        UtilContains(Documents.Index.Schema, file) ||
                        UtilContains(Documents.Regional?.Schema, file) ||
                        UtilContains(_elnerenSchema, file);
                }
                    return true;
            }
            else
                return IndexXmlDocument.Contains(file);
        }

        /// <summary>
        /// Exact, case-sensitive name comparison, first against the schema's DTD files and then
        /// against its stylesheet files. For example, "A.dtd" does not match "a.dtd", even though
        /// Contains lowercased the path.
        /// </summary>
        private bool UtilContains(ISchema schema, IFile file)
        {
            if(schema != null)
            {
                foreach(VELTATIA.TRS.Common.Win.IO.FileInfo f in schema.DtdFiles)
                {
                    if (f.Name.Equals(file.Name))
                        return true;
                }
                foreach (VELTATIA.TRS.Common.Win.IO.FileInfo f in schema.StyleSheetFiles)
                {
                    if (f.Name.Equals(file.Name))
                        return true;
                }
            }
            return false;
        }

        #endregion

        #endregion


        public virtual ISubmissionBase Open(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asks the application for the submission delta positions away from this one, identified
        /// by Name.
        /// </summary>
        public virtual ISubmissionBase GetAdjacent(int delta)
        {
            return Application.GetAdjacentSubmission(Name, delta);
        }


        public virtual string GetLeafIdFromHRef(string href)
        {
            throw new NotSupportedException();
        }

        public virtual string GetLeafIdPathFromHRef(string href)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built once from the application's directory and Name. OpenDmsFile, ICHVersion and
        /// GetDocuments resolve their paths through it.
        /// </summary>
        public virtual IDirectory Directory
        {
            get
            {
                if(_directory == null)
                    _directory = CreateDmsDirectoryWithDirectoryString(_xmlApplication.Directory, Name);
                return _directory;
            }

        }

        IXmlSubmission ISubmissionBase.XmlSubmission
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reads go to Application. Assigning through the interface throws, because the application
        /// is fixed by the constructor.
        /// </summary>
        IApplicationBase ISubmissionBase.Application
        {
            get { return Application; }
            set { throw new NotSupportedException("Not support for XMLSubmission"); }
        }

        ISubmissionBase ISubmissionBase.Create(IApplicationBase application, VELTATIA.TRS.Common.Core.Interface.ISubmission submission, IXmlSubmission xmlSubmission)
        {
            throw new NotSupportedException("Not support for XMLSubmission");
        }

        /// <summary>
        /// Explicit interface member that forwards to SelectSingleLeaf, so the index is searched
        /// before the regional document.
        /// </summary>
        ILeaf ISubmissionBase.SelectLeaf(string id)
        {
            return SelectSingleLeaf(id);
        }

        public virtual ISubmissionBase Previous
        {
            get { throw new NotImplementedException(); }
        }
    }
}
