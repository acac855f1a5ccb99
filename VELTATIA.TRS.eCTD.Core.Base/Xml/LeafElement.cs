/*
 * Wraps one leaf element of an eCTD XML backbone and exposes its attributes, derived paths and
 * validation. Most properties read or write attributes on the wrapped IXmlElement, while the path
 * members combine HRef with the owning document's DMS path, its submission and the regional
 * settings. DMS access goes through lazily resolved factories injected by Unity. The opened DMS
 * file, parent folder, xlink type and elneren flag are cached on the instance after first use. The
 * main Validate method runs a fixed chain of checks that log through the supplied ILogger or
 * Settings.Logger, and it fails only on a missing file or an exception.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Text.RegularExpressions;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Model;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.WCF.DMS.Domain;
using IAttribute = VELTATIA.TRS.eCTD.Core.Interface.Xml.IAttribute;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>
    /// Serves both ILeafElement and the agents' ILeaf interface; ILeaf members with no XML
    /// counterpart throw NotSupportedException further down.
    /// </summary>
    public class LeafElement : ILeafElement, VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf
    {
        #region Private Variables
        /// <summary>
        /// Cache for FileService, filled from GetFileService on first access and then reused.
        /// </summary>
        private VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile _fileService;
        /// <summary>
        /// Cache for IsElneren, where null means not yet computed; it is protected, so derived
        /// classes can preset or reset it.
        /// </summary>
        protected bool? _isElneren;
        /// <summary>
        /// Backing field for FileModel; nothing else in this class reads it.
        /// </summary>
        private VELTATIA.TRS.eCTD.Core.Interface.Model.IFile file;

        /// <summary>
        /// The overridden behavior of this must be injected from base Class with the attribute [Dependency]
        /// </summary>
        [Dependency]
        public Func<IDirectory> CreateDmsDirectory { get; set; }

        /// <summary>
        /// Factory for the DMS file service, read only through FileService, which keeps calling it
        /// until it returns a non-null value.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile> GetFileService { get; set; }

        /// <summary>
        /// The concrete Implementation of this function is how we need to go forward,
        /// this is to avoid possible circular dependency initialization and keeps the code simple too.
        /// </summary>
        protected VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile FileService
        {
            get { 
                // Without an injected factory the property stays null, and OpenDmsFile and
                // ValidateMissing then have no service to call.
                if (_fileService == null && GetFileService != null) {
                    _fileService = GetFileService();
                }
                return _fileService;
            }
        }

        /// <summary>
        /// Factory that wraps another element as a leaf; NextSibling uses it.
        /// </summary>
        [Dependency]
        public Func<IXmlElement, ILeafElement> CreateLeafElement { get; set; }

        /// <summary>
        /// Lazy, so the folder service is resolved only when XmlFolder first needs it.
        /// </summary>
        [Dependency]
        public Lazy<VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder> FolderService { get; set; }
        #endregion

        /// <summary>
        /// The wrapped element, which stays null for instances built by the parameterless injection
        /// constructor; most members dereference it, so only the element constructor yields a fully
        /// usable instance.
        /// </summary>
        protected readonly IXmlElement _xmlElement = null;
        /// <summary>
        /// Cached xlink type, where an empty string means not yet read.
        /// </summary>
        private string _xlinkType = string.Empty;
        /// <summary>
        /// Cached parent folder, opened on the first XmlFolder access.
        /// </summary>
        private VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder _folder = null;
        /// <summary>
        /// Cached nearest ancestor folder that is not a node extension.
        /// </summary>
        private IFolderNode _nonNeFolder = null;

        #region Constructors
        public LeafElement(IXmlElement element)
        {
            _xmlElement = element;
        }

        /// <summary>
        /// Constructor Unity picks for property injection; _xmlElement stays null because it is
        /// readonly and is only set by the other constructor.
        /// </summary>
        [InjectionConstructor]
        public LeafElement()
        {
        }
        #endregion

        #region Protected Variables
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<ILogMessages> GetLogMessages { get; set; }

        /// <summary>
        /// Overridable so that subclasses can build a different ILogEntry from the same LogMessage.
        /// </summary>
        protected virtual Func<LogMessage, ILogEntry> CreateLogEntry
        {
            get { return logMessage => new LogEntry(logMessage); }
        }

        /// <summary>
        /// Matches any run of characters other than lowercase ASCII letters, digits, '-', '.', '/'
        /// and '#', so IsMatch returns true when a name holds at least one disallowed character;
        /// "m1/eu/Cover.pdf" matches because of the capital C. A new Regex is built on every
        /// access.
        /// </summary>
        protected virtual Regex ValidNamePattern
        {
            get { return new Regex("[^a-z0-9\\-\\.//#]+"); }
        }

        /// <summary>
        /// Any uppercase ASCII letter makes IsMatch return true; ValidateName turns that into a
        /// case warning.
        /// </summary>
        protected virtual Regex UpperPattern
        {
            get
            {
                var pattern = "[A-Z]+";
                return new Regex(pattern);
            }
        }

        /// <summary>
        /// Element name that marks a node extension in Validate(IRegional, ILogger).
        /// </summary>
        protected virtual string NodeExtension
        {
            get { return "node-extension"; }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Like most string properties below, the getter returns null when the attribute is absent
        /// instead of whatever GetAttribute yields, and the setter writes the value unchanged.
        /// </summary>
        public virtual string Checksum
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.Checksum))
                    return _xmlElement.GetAttribute(AttributeName.Checksum);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.Checksum, value); }
        }

        public virtual string RegistrationFileIndicator
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.RegistrationFileIndicator))
                    return _xmlElement.GetAttribute(AttributeName.RegistrationFileIndicator);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.RegistrationFileIndicator, value); }
        }

        public virtual string DocId
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DocumentID))
                    return _xmlElement.GetAttribute(AttributeName.DocumentID);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DocumentID, value); }
        }

        public virtual string DocName
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DocumentName))
                    return _xmlElement.GetAttribute(AttributeName.DocumentName);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DocumentName, value); }
        }

        public virtual string DrugRegistrationDocCode
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DrugRegistrationDocCode))
                    return _xmlElement.GetAttribute(AttributeName.DrugRegistrationDocCode);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DrugRegistrationDocCode, value); }
        }

        public virtual string DrugRegistrationDocName
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DrugRegistrationDocName))
                    return _xmlElement.GetAttribute(AttributeName.DrugRegistrationDocName);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DrugRegistrationDocName, value); }
        }

        public virtual string DrugRegistrationFileCode
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DrugRegistrationFileCode))
                    return _xmlElement.GetAttribute(AttributeName.DrugRegistrationFileCode);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DrugRegistrationFileCode, value); }
        }

        public virtual string DrugRegistrationFileName
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DrugRegistrationFileName))
                    return _xmlElement.GetAttribute(AttributeName.DrugRegistrationFileName);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DrugRegistrationFileName, value); }
        }

        public virtual string DocCreationDate
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DocCreationDate))
                    return _xmlElement.GetAttribute(AttributeName.DocCreationDate);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DocCreationDate, value); }
        }

        public virtual string DocValidityDate
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DocValidityDate))
                    return _xmlElement.GetAttribute(AttributeName.DocValidityDate);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DocValidityDate, value); }
        }

        public virtual string BusinessEntityName
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.BusinessEntityName))
                    return _xmlElement.GetAttribute(AttributeName.BusinessEntityName);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.BusinessEntityName, value); }
        }

        public virtual string DrugAttributeEnumText
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.DrugAttributeEnumText))
                    return _xmlElement.GetAttribute(AttributeName.DrugAttributeEnumText);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.DrugAttributeEnumText, value); }
        }
        public virtual string AnyDetails
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.AnyDetails))
                    return _xmlElement.GetAttribute(AttributeName.AnyDetails);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.AnyDetails, value); }
        }

		/// <summary>
		/// Unlike the attribute properties above, tolerates a null element and trims surrounding
		/// whitespace, so " a.pdf " reads as "a.pdf"; the setter stores the value untrimmed.
		/// </summary>
		public virtual string HRef
        {
            get { return _xmlElement?.GetAttribute(AttributeName.HRef)?.Trim(); }
			set { _xmlElement?.SetAttribute(AttributeName.HRef, value); }
        }

        /// <summary>
        /// Builds a lowercase path rooted at the application. Example: application "App",
        /// submission "0001", a regional element, server region "eu" and HRef "cover.pdf" give
        /// "App/0001/m1/eu/cover.pdf" before Path.Canonicalize, and "app/0001/m1/eu/cover.pdf"
        /// after lowercasing. A null or empty HRef is returned as it is.
        /// </summary>
        public virtual string FullHRef {
			get {
				var href = HRef;

                if (StringHelper.IsNullOrEmpty(href, false))
                    return href;

				var submission = Submission;

                // Regional HRefs are relative to the m1/<region> folder, so that prefix is
                // inserted; string.Format renders the null used for non-regional leaves as
                // nothing.
                return Path.Canonicalize(string.Format("{0}/{1}/{2}{3}",
						submission.Application.Name,
						submission.Name,
						IsRegional ? string.Format("m1/{0}/", Settings.ServerRegion.Name) : null,
						HRef), true).ToLower();
			}
		}

        /// <summary>
        /// Has no presence check, unlike the optional attributes, so a missing ID comes straight
        /// from GetAttribute.
        /// </summary>
        public virtual string Id
        {
            get { return _xmlElement.GetAttribute(AttributeName.ID); }
        }

        /// <summary>
        /// Takes the text after the last '#' of ModifiedFile. Example: "../0002/index.xml#leaf12"
        /// gives "leaf12", and a value without '#' gives null. The application argument is not
        /// used.
        /// </summary>
        public virtual string GetModifiedFileId(IApplicationBase application)
        {
            var modifiedFile = ModifiedFile;
            if (modifiedFile == null)
                return null;

            var arHref = modifiedFile.Split('#');
            if (arHref.Length < 2)
                return null;

            return arHref[arHref.Length - 1];
        }

        public virtual string Type
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.Type))
                    return _xmlElement.GetAttribute(AttributeName.Type);
                return null;
            }
        }

        /// <summary>
        /// Reads the text of the child element named "title".
        /// </summary>
        public virtual string Title
        {
            get { return _xmlElement.GetTextValue("title"); }
        }


        public virtual string ModifiedFile
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.ModifiedFile))
                    return _xmlElement.GetAttribute(AttributeName.ModifiedFile);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.ModifiedFile, value); }
        }

        /// <summary>
        /// Read fresh from the attribute on every access; a missing attribute gives NotSpecified.
        /// </summary>
        public virtual Operation Operation
        {
            get
            {
                var operation = Operation.NotSpecified;
                if (_xmlElement.HasAttribute(AttributeName.Operation))
                {
                    var value = _xmlElement.GetAttribute(AttributeName.Operation);
                    // The backbone writes the operation in lower case ("append"); a value that matches
                    // no Operation name in any case falls back to NotSpecified.
                    if (!Enum.TryParse(value, true, out operation))
                    {
                        operation = Operation.NotSpecified;
                    }
                }
                return operation;
            }
            set { _xmlElement.SetAttribute(AttributeName.Operation, value.ToString().ToLowerInvariant()); }
        }

        public virtual string ApplicationVersion
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.ApplicationVersion))
                    return _xmlElement.GetAttribute(AttributeName.ApplicationVersion);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.ApplicationVersion, value); }
        }

        /// <summary>
        /// Reads the Type attribute once and caches it. A missing or empty attribute reads as
        /// "simple" and leaves the cache empty, so the attribute is read again on the next access.
        /// </summary>
        public virtual string XlinkType
        {
            get
            {
                if (String.IsNullOrEmpty(_xlinkType))
                {
                    if (_xmlElement != null && _xmlElement.HasAttribute(AttributeName.Type))
                    {
                        _xlinkType = _xmlElement?.GetAttribute(AttributeName.Type);
                    }
                }
                return String.IsNullOrEmpty(_xlinkType) ? "simple" : _xlinkType;

            }
            set {if (_xmlElement != null) {_xmlElement.SetAttribute(AttributeName.Type,value);} }
        }

		/// <summary>
		/// Goes through OpenDmsFile, so the first access may open the file in the DMS; the result
		/// is null when the file cannot be opened.
		/// </summary>
		public virtual string DmsFileObjectId
        {
            get
            {
                var file = OpenDmsFile();
                return file?.ObjectId;
            }
        }

		/// <summary>
		/// Checks that the leaf's position in the backbone fits the regional node tree. Parents
		/// runs top-down, and each element descends one level from regional.Node via SelectNode. A
		/// node-extension element ends the walk, and the check then succeeds only if the node
		/// reached so far allows extensions. Otherwise the final node must accept leaves. Each
		/// failure logs a warning keyed by the leaf Id.
		/// </summary>
		public virtual bool Validate(IRegional regional, ILogger logger)
		{
			var node = regional.Node;
			foreach (var element in Parents) {
				if (StringHelper.Equals(element.Name, NodeExtension, true, true, true)) {
					if (node.CanHaveNodeExtension)
						return true;

					logger?.Warn("NodeExtension.NotAllowed", Id);
					return false;
				}

				// A path element with no matching child node means the leaf sits where the
				// regional tree defines no node.
				node = node.SelectNode(element);
				if (node == null)
				{
					logger?.Warn("Node.NotExist", Id);
					return false;
				}
			}

			if (!node.CanHaveLeaf) {
				logger?.Warn("Node.Invalid", Id, Parent.Name);
				return false;
			}

			return true;
		}

        public virtual string RegionalName
        {
            get { return _xmlElement.RegionName; }
        }

        public virtual bool IsElneren
        {
            get
            {
                #region Check whether leaf is elneren
                if (!_isElneren.HasValue)
                {
                    var versionAttribute = VersionAttribute;
                    // Checks the version attribute first, then falls back to the file name. A name
                    // such as "elneren-xyz.xml" in any case marks a study tagging file. The result is
                    // cached for the life of the object.
                    var strVersion = (versionAttribute?.Value.ToUpper()) ?? string.Empty;
                    if (!string.IsNullOrEmpty(strVersion) && strVersion.StartsWith("ELNEREN VERSION"))
                    {
                        _isElneren = true;
                    }
                    else
                    {
                        var href = HRef;
                        if (!StringHelper.IsNullOrEmpty(href))
                        {
                            // When there is no '/', LastIndexOf gives -1, so the whole HRef is
                            // taken as the file name.
                            var lastIndex = href.LastIndexOf('/');
                            var fileName = href.Substring(lastIndex + 1);
                            if (fileName.ToLower().StartsWith("elneren-") && fileName.ToLower().EndsWith(".xml"))
                                _isElneren = true;
                            else
                                _isElneren = false;
                        }
                        else
                            _isElneren = false;
                    }
                }

                #endregion

                return _isElneren.Value;
            }
        }

        public virtual string Version
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.Version))
                    return _xmlElement.GetAttribute(AttributeName.Version);
                return null;
            }
        }

        /// <summary>
        /// Resolved through the owning document; ModifiedLeafElement checks the result for null.
        /// </summary>
        public virtual ISubmissionBase Submission
        {
            get { return _xmlElement.Document.Submission; }
        }

        public virtual string ChecksumType
        {
            get
            {
                if (_xmlElement.HasAttribute(AttributeName.ChecksumType))
                    return _xmlElement.GetAttribute(AttributeName.ChecksumType);
                return null;
            }
            set { _xmlElement.SetAttribute(AttributeName.ChecksumType, value); }
        }

        /// <summary>
        /// Same object as XmlFolder, typed as IFolderNode.
        /// </summary>
        public virtual IFolderNode FolderNode
        {
            get { return XmlFolder; }
        }

        public virtual VELTATIA.TRS.eCTD.Core.Interface.Model.IFile FileModel
        {
            get { return file; }
            set { file = value; }
        }

        /// <summary>
        /// Opens the parent element as a folder once and caches it; an element without a parent
        /// keeps returning null and retries on each access.
        /// </summary>
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder XmlFolder
        {
            get
            {
                if (_folder == null)
                {
                    var element = _xmlElement.ParentElement;
                    if (element != null)
                        _folder = FolderService.Value.Open(element);
                }

                return _folder;
            }
        }         

        /// <summary>
        /// Resolves the leaf that this one modifies in an earlier sequence. Only append, replace
        /// and delete leaves qualify. The sequence comes from GetModifiedSequence, and the leaf is
        /// looked up in that submission by the ID after '#'. Any missing piece yields null.
        /// </summary>
        public virtual ILeafElement ModifiedLeafElement
        {
            get
            {
                if (Operation != Operation.Append && Operation != Operation.Replace &&
                    Operation != Operation.Delete)
                {
                    return null;
                }

                var sequence = GetModifiedSequence();
                if (StringHelper.IsNullOrEmpty(sequence))
                {
                    return null;
                }

                var submission = Submission;
                if (submission == null)
                {
                    return null;
                }

                // Builds a submission for the referenced sequence number, for example "0002", from
                // the current leaf's application.
                var modifiedSubmission = submission.Application.CreateSubmission(sequence, null);
                if (modifiedSubmission == null)
                {
                    return null;
                }

                var hRef = GetModifiedFileId(null);
                if (StringHelper.IsNullOrEmpty(hRef))
                {
                    return null;
                }

                // A leaf that is found but is not an ILeafElement also gives null through the as
                // cast.
                return modifiedSubmission.SelectSingleLeaf(hRef) as ILeafElement;
            }
        }

        public virtual bool IsRegional
        {
            get { return _xmlElement.IsRegional; }
        }

        public virtual string RelativeHRef
        {
            get
            {
                return HRef;
            }
        }

        public virtual IAttribute HRefAttribute
        {
            get { return _xmlElement.GetAttributeNode(AttributeName.HRef); }
        }

        public virtual IAttribute VersionAttribute
        {
            get { return _xmlElement.GetAttributeNode(AttributeName.Version); }
        }

        /// <summary>
        /// Converts HRef into a path relative to the submission root; delete leaves give null.
        /// </summary>
        public virtual string HRefToSubmission
        {
            get
            {
                // If reading Operation throws, the error is logged at debug level and the path is
                // still computed.
                try
                {
                    if (Operation == Operation.Delete)
                        return null;
                }
                catch (Exception ex)
                {
                    Log.Debug("HRefToSubmission", ex);
                }

                var strHref = HRef;
                if (IsRegional)
                {

                    // Example: for a regional leaf, "../../m2/summary.pdf" becomes
                    // "m2/summary.pdf", while "cover.pdf" under region "EU" becomes
                    // "m1/eu/cover.pdf". Only the first six characters are stripped, so a
                    // "../../../" prefix keeps one "../".
                    if (strHref != null && strHref.StartsWith("../../"))
                        return strHref.Substring(6);
                    else
                        return string.Format("m1/{0}/{1}", RegionalName?.ToLower(), strHref);
                }

                return strHref;
            }
        }

        public virtual IXmlElement Parent
        {
            get { return _xmlElement.ParentElement; }
        }

        public virtual VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings Settings
        {
            get { return _xmlElement.Settings; }
        }

        /// <summary>
        /// Leaves under a node-extension use the element index unchanged; elsewhere it is shifted
        /// by one, so index 0 sorts as 1.
        /// </summary>
        public virtual double SortOrder
        {
            get { return _xmlElement.ParentElement.Name == "node-extension" ? _xmlElement.Index : _xmlElement.Index + 1; }
        }

        /// <summary>
        /// Checks whether the file sits directly in a folder named "spl", ignoring case. When the
        /// Dms.Skip app setting is true, only the path is inspected; otherwise the DMS file is
        /// opened. A missing setting converts to false, and a non-boolean value makes
        /// Convert.ToBoolean throw FormatException.
        /// </summary>
        public virtual bool IsSpl
        {
            get
            {
                var skipDms = Convert.ToBoolean(ConfigurationManager.AppSettings["Dms.Skip"]);
                if (skipDms)
                {
                    var filePath = DmsFilePath;
                    if (filePath == null)
                        return false;
                    var directoryPath = filePath.Parent;
                    if(directoryPath==null)
                        return false;
                    if (string.Compare(directoryPath.Name, "spl", StringComparison.OrdinalIgnoreCase) != 0)
                        return false;
                    return true;
                }
                else
                {
                    var file = OpenDmsFile();
                    if (file == null)
                        return false;

                    var directory = file.Parent;
                    if (directory == null)
                        return false;

                    if (string.Compare(directory.Name, "spl", true) != 0)
                        return false;

                    return true;
                }
            }
        }

        /// <summary>
        /// Always false here, so the PIM branch of LeafType runs only in subclasses that override
        /// this.
        /// </summary>
        public virtual bool IsPIM
        {
            get { return false; }
        }


        /// <summary>
        /// Classifies the leaf: delete leaves are ICH, leaves in an spl folder are not supported,
        /// and PIM leaves need a regional DTD version of at least 1.2. Any exception, such as one
        /// from reading the Dms.Skip setting, gives Unknown.
        /// </summary>
        public virtual LeafType LeafType
        {
            get
            {

                try
                {
                    if (Operation == Operation.Delete)
                        return LeafType.ICH;

                    if (IsSpl)
                        return LeafType.NotSupported;

                    else if (IsPIM)
                    {
                        var configurationSettings = Settings as VELTATIA.TRS.eCTD.Core.Interface.Import.IConfigurationSettings;
                        if (configurationSettings == null)
                            return LeafType.NotSupported;

                        var regionalDtdVersion = configurationSettings.RegionalDtdVersion;
                        if (regionalDtdVersion.IsNullOrEmpty())
                            return LeafType.NotSupported;

                        var versions = regionalDtdVersion.Split('.');
                        if (versions.Length > 0)
                        {
                            try
                            {
                                var major = UInt32.Parse(versions[0]);
                                // Packs major and minor into one number so that a single
                                // comparison orders versions. Example: "1.1" gives 65536 + 1 =
                                // 65537, which is below 65538 and so unsupported; "1.2" gives
                                // 65538 and passes; "2" gives 131072 and passes.
                                var versionNumber = major * 65536;
                                if (versions.Length > 1)
                                {
                                    var minor = UInt32.Parse(versions[1]);
                                    versionNumber += minor;
                                }

                                if (versionNumber < 65538)
                                    return LeafType.NotSupported;
                            }
                            catch (Exception ex)
                            {
                                // Non-numeric or negative parts make UInt32.Parse throw, and such
                                // versions count as unsupported.
                                Log.Debug("LeafType::major version", ex);
                                return LeafType.NotSupported;
                            }
                        }
                        else
                            return LeafType.NotSupported;
                    }

                    return LeafType.ICH;
                }
                catch (Exception ex)
                {
                    Log.Debug(ex.Message, ex);
                    return LeafType.Unknown;
                }
            }
        }

        /// <summary>
        /// Null when the document has no DMS path.
        /// </summary>
        public virtual string FileNameWithoutExtension
        {
            get
            {
                return DmsFilePath?.FileNameWithoutExtension;
            }
        }

        /// <summary>
        /// Strips the leading dot, so "m1/eu/cover.pdf" gives "pdf"; an HRef without an extension
        /// gives null.
        /// </summary>
        public virtual string Extension
        {
            get
            {
                if (Path.HasExtension(HRef))
                    return Path.GetExtension(HRef).Substring(1);
                return null;
            }
        }

        /// <summary>
        /// Resolves HRef against the folder that holds the backbone document in the DMS; the result
        /// is null when the document has no DMS path or that path has no parent. The element's DMS
        /// document type is passed on to Combine.
        /// </summary>
        public virtual IFilePath DmsFilePath
        {
            get
            {
                var parentPath = _xmlElement.Document.DmsPath?.Parent;
                if (parentPath == null)
                    return null;
                return parentPath.Combine(HRef, true, this.XmlElement.DmsDocumentType);
            }
        }

        public virtual IXmlElement XmlElement
        {
            get { return _xmlElement; }
        }

        /// <summary>
        /// Finds a four-digit folder name in the lowercased HRef, and only the first match counts.
        /// Example: "../../0003/m1/eu/cover.pdf" gives sequence 0003. An HRef with no such segment
        /// falls back to the job's source sequence, and a null HRef gives null.
        /// </summary>
        public virtual ISequenceNumber Sequence
        {
            get
            {
                var href = HRef;
                if (href == null) return null;
                href = href.ToLower();
                const string pattern = "/(?<Sequence>[0-9]{4})/";
                var match = Regex.Match(href, pattern);
                if (!match.Success)
                    return Settings.SourceSequence;
                var sequenceGroup = match.Groups["Sequence"];

                if (sequenceGroup == null || !sequenceGroup.Success)
                    return Settings.SourceSequence;


                return new SequenceNumber(sequenceGroup.Value);
            }
        }

        /// <summary>
        /// Delete leaves count as current. Otherwise the leaf is current when its Sequence equals
        /// the source sequence; an HRef with no sequence folder gets the source sequence itself
        /// from Sequence.
        /// </summary>
        public virtual bool IsCurrent {
            get {
                if (Operation == Operation.Delete)
                    return true;

                if (new SequenceNumber().Equals(Sequence, Settings.SourceSequence))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Uses the trimmed HRef as the key, so it must match the dictionary's key as written in
        /// the backbone.
        /// </summary>
        public virtual bool IsElnerenDocContent
        {
            get
            {
                var dictionary = XmlElement.Document.ElnerenDocContentDictionary;
                return dictionary.ContainsKey(HRef);
            }
        }
        /// <summary>
        /// Wraps the next sibling element through CreateLeafElement without checking the element's
        /// kind; null at the end of the parent's children.
        /// </summary>
        public virtual ILeafElement NextSibling
        {
            get
            {
                var element = XmlElement.NextSibling;
                return element == null ? null : CreateLeafElement(element);
            }
        }

        /// <summary>
        /// Get the list of parents without the root, with the top-most parent at 0 and the direct parent at the back
        /// </summary>
        public virtual IXmlElement[] Parents
        {
            // Walks up from the direct parent and inserts each element at the front, then drops
            // index 0, which is the document root. Example: root/m1/eu/leaf gives [m1, eu].
            get
            {
                var nodes = new List<IXmlElement>();
                for (var parent = Parent; parent != null; parent = parent.ParentElement)
                    nodes.Insert(0, parent);
                nodes.RemoveAt(0);

                return nodes.ToArray();
            }
        }

        /// <summary>
        /// Climbs from FolderNode past folders of type NodeExtension and caches the first other
        /// ancestor, or null if there is none.
        /// </summary>
        public virtual IFolderNode NonNodeExtensionFolderNode
        {
            get
            {
                if (_nonNeFolder == null)
                {
                    _nonNeFolder = FolderNode;
                    while (_nonNeFolder != null && _nonNeFolder.Type == FolderType.NodeExtension)
                    {
                        _nonNeFolder = _nonNeFolder.Parent;
                    }
                }

                return _nonNeFolder;
            }
        }

        #endregion

        #region Exception Properties
        /// <summary>
        /// The members in this region belong to stored leaves and throw NotSupportedException,
        /// except File, which is a plain settable property.
        /// </summary>
        public virtual ILeafObject Handle
        {
            get { throw new NotSupportedException("This property is not supported for LeafElement"); }
        }

        public VELTATIA.TRS.eCTD.Core.Interface.IFolder Folder
        {
            get { throw new NotSupportedException("This property is not supported for LeafElement. Should using XmlFolder"); }
        }

        public virtual LeafStatus Status
        {
            get { throw new NotSupportedException("This property is not supported for LeafElement"); }
            set { throw new NotSupportedException("This property is not supported for LeafElement"); }
        }

        public virtual bool NeedToBeCompiled {
            get { throw new NotSupportedException("This property is not supported for LeafElement"); }
            set { throw new NotSupportedException("This property is not supported for LeafElement"); }
        }

        public virtual bool IsFinalized {
            get { throw new NotSupportedException("This property is not supported for LeafElement"); }
        }

        public virtual bool Enabled {
            get { throw new NotSupportedException("This property is not supported for LeafElement"); }
        }

        public virtual VELTATIA.TRS.eCTD.Core.Interface.IFile File {
            get;
			set;
        }

        public virtual string InfoType {
            get { throw new NotSupportedException("This is not implemented for LeafElement"); }
        }

        public virtual bool ReferenceValid {
            get { throw new NotSupportedException("This is not implemented for LeafElement"); }
            set { throw new NotSupportedException("This is not implemented for LeafElement"); }
        }

        public virtual Label[] Labels {
            get { throw new NotSupportedException("This is not implemented for LeafElement"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Both overloads return the raw ModifiedFile and ignore their application and template
        /// arguments.
        /// </summary>
        public virtual string GetModifiedFileIdPath (IApplicationBase application)
        {
            return ModifiedFile;
        }

        public virtual string GetModifiedFileIdPath(IApplicationBase application, string folderNodeTemplateId = "")
        {           
            return ModifiedFile;
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no sequence; Sequence is
        /// evaluated twice, which runs the regex twice.
        /// </summary>
        public virtual string GetSequenceNumber ()
        {
            if (Sequence == null)
            {
                return string.Empty;
            }
            string getSeq = Sequence.ToString();
            return getSeq;
        }

        /// <summary>
        /// Extracts the four-digit sequence folder from ModifiedFile. Example:
        /// "../../0002/index.xml#leaf12" gives "0002"; a value without a four-digit folder or
        /// without a '#' part gives null.
        /// </summary>
        public virtual string GetModifiedSequence()
        {
            var hRef = ModifiedFile;
            if (hRef == null) return null;
            Match match = null;

            //Match ModifiedFile attribute with regex to retrieve the sequence

            match = Regex.Match(hRef, @"/(?<Sequence>[0-9]{4})/[\S]+.xml#(?<LeafID>[^#][\S]+)");

            if (match.Success)
            {
                return match.Groups["Sequence"].ToString();
            }                
            return null;
        }

        /// <summary>
        /// Loads the modified sequence through the application's handle, converting "0002" to 2.
        /// Conversion or lookup errors are logged at debug level and give null.
        /// </summary>
        public virtual ISubmission GetModifiedSubmission (IApplicationBase application)
        {
            var sequence = GetModifiedSequence();
            if (StringHelper.IsNullOrEmpty(sequence))
                return null;

            try
            {
                return application.Handle.GetSubmission(Convert.ToInt32(sequence));
            }
            catch (Exception ex)
            {
                Log.Debug("GetModifiedSubmission", ex);
                return null;
            }
        }

        #endregion

        #region Local Fields
        /// <summary>
        /// DMS file cache filled by OpenDmsFile; it can also be set from outside, and a file with
        /// Length 0 is replaced on the next OpenDmsFile call.
        /// </summary>
        public VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile DmsFile { get; set; }

        #endregion

        #region methods
        /// <summary>
        /// Static, so one lock serializes DMS opens across all LeafElement instances.
        /// </summary>
        private static readonly object _lockedObj = new object();

        /// <summary>
        /// Opens the DMS file for DmsFilePath once and reuses it afterwards. A zero-length file is
        /// treated as not loaded and is opened again. Open errors are logged, and the previous
        /// value, possibly null, is returned.
        /// </summary>
        public virtual VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile OpenDmsFile()
        {
            if (DmsFile == null || DmsFile.Length == 0)
            {
                lock (_lockedObj)
                {
                    // Checks again inside the lock, so a caller that waited does not reopen a file
                    // that another thread has just loaded.
                    if (DmsFile != null && DmsFile.Length > 0) return DmsFile;
                    try
                    {
                        DmsFile = FileService.Open(Settings, DmsFilePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Cannot get file", ex);
                    }
                }
            }
            return DmsFile;
        }

        /// <summary>
        /// Create a folder in Dms equal to the folder of the Leaf Element ie. $Href
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public virtual IDirectory CreateDmsFolder(IDirectory directory)
        {
            // Mirrors the leaf's folder under the working folder, taken as the parent of the given
            // directory. The part to mirror is the leaf's DMS folder relative to the parent of the
            // working submission directory. An empty HRef returns the directory unchanged, and a
            // path that is too long gives null.
            if (!String.IsNullOrEmpty(HRef))
            {
                try
                {
                    //Find the workingFolder 
                    directory = directory.Parent;
                    var href = DmsFilePath.Parent.GetRelativeName(Settings.DmsWorkingSubmissionDirectory.Parent.Path);
                    var skipDms = Convert.ToBoolean(ConfigurationManager.AppSettings["Dms.Skip"]);
                    if (skipDms)
                    {
                        var path = directory.Path;
                        path = path.Combine(href);
                        // With Dms.Skip true, the full target path is created in one call through
                        // the CreateDmsDirectory factory.
                        return CreateDmsDirectory().Create(Settings, path);
                    }
                    // Creates one level per segment; a relative path "0001/m1/eu" creates 0001,
                    // then m1 inside it, then eu inside that.
                    foreach (string partialFolderName in href.Split(Path.DirectorySeparatorChars))
                    {
                        directory = directory.CreateSubDirectory(partialFolderName);
                    }
                    return directory;
                }
                catch (System.IO.PathTooLongException ex)
                {
                    Log.Warn("PathTooLongException", ex);
                    return null;
                }
            }
            return directory;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Delegates to the parent folder; a leaf without one is never contained.
        /// </summary>
        public virtual bool Contained(string[] names)
        {
            if (XmlFolder != null)
                return XmlFolder.Contained(names);

            return false;
        }

		/// <summary>
		/// Runs the leaf checks in a fixed order. Warnings and errors logged by the checks do not
		/// change the result; only a missing file or an exception returns false.
		/// </summary>
		public virtual bool Validate(ILogger logger, ISubmissionBase submission)
        {
            try
            {
				Log.DebugFormat("Validating leaf '{0}'", Id);

                ValidateAttributeValueNotEmpty(submission, logger);
                Log.Debug("Validating emtpy attribute value");

                ValidateId(submission, logger);
                Log.Debug("Validating leaf id");

                // Delete leaves stop here because HRefToSubmission is null for them, and
                // ValidateLongPath calls IndexOf on that value.
                if (Operation == Operation.Delete)
                    return true;

                ValidateName(submission, logger);
                Log.Debug("Validating leaf name");

                ValidateLongPath(logger);
                Log.Debug("Validating long path");

                // A missing file ends validation, so ValidateChecksum never runs for it.
                if (!ValidateMissing(submission))
                    return false;

                Log.Debug("Validating leaf missing");

                
                ValidateChecksum(submission, logger);
                Log.Debug("Validating leaf checksum");
              
            }
            catch (Exception ex)
            {
                // Exceptions are reported as a validation error on Settings.Logger with the leaf
                // Id and message, not through the passed logger.
                var message = Settings.Logger.HandleMessageException("Validate", ex);
                Settings.Logger.ValidationError(submission, ex, "Error.Validate.Leaf.Failed.2", Id, message);
                return false;
            }
			finally
            {
				Log.DebugFormat("Validated leaf '{0}'", Id);
            }

            return true;
        }

        public virtual bool CanConvertToLeaf()
        {
            //This leaf is belong to backbone HTML file in m1
            if (IsRegional)
                return true;

            //The extension file belong to content folder in m1, this element is reference path from content folder
            return Parent.Name != "m1-administrative-information-and-prescribing-information";
        }

        /// <summary>
        /// A null element gives null; unlike HRef, the value is not trimmed.
        /// </summary>
        public virtual string GetHRef(IXmlElement element)
        {
            return element == null ? null : element.GetAttribute(AttributeName.HRef);
        }

        /// <summary>
        /// Reads the text of a child property element whose name attribute is "leaf-id"; returns an
        /// empty string when there is none.
        /// </summary>
        public virtual string GetLeafId(IXmlElement element)
        {
            var leafIdElement = element.SelectSingleElement("./property[@name='leaf-id']");
            if (leafIdElement != null)
            {
                return leafIdElement.Handle.InnerText;
            }                           
            return string.Empty;
        }

        #endregion

        #region Validators

        /// <summary>
        /// Warns when the submission-relative path of the leaf is too long.
        /// </summary>
        protected virtual void ValidateLongPath (ILogger logger)
        {
            var componentID = HRef;
            var file =HRefToSubmission;
            var beginIndex = -1;

            // Paths containing "../" are cut back to the first of m1/ through m5/, checked in
            // module order, so "../../m3/32-body/x.pdf" is measured as "m3/32-body/x.pdf".
            if(file.IndexOf("../", StringComparison.Ordinal) != -1)
            {
                if((beginIndex = file.IndexOf("m1/", StringComparison.Ordinal)) != -1)
                {
                        file = file.Substring(beginIndex);
                }
                else if ((beginIndex = file.IndexOf("m2/", StringComparison.Ordinal)) != -1)
                {
                    file = file.Substring(beginIndex);
                }
                else if ((beginIndex = file.IndexOf("m3/", StringComparison.Ordinal)) != -1)
                {
                    file = file.Substring(beginIndex);
                }
                else if ((beginIndex = file.IndexOf("m4/", StringComparison.Ordinal)) != -1)
                {
                    file = file.Substring(beginIndex);
                }
                else if ((beginIndex = file.IndexOf("m5/", StringComparison.Ordinal)) != -1)
                {
                    file = file.Substring(beginIndex);
                }
            }

            // The trimming above always runs, but the length is compared only when
            // CheckFilePathLength is set.
            if (Settings.Job.Options.CheckFilePathLength)
            {
                int nLimit = (int)Settings.Job.Options.FilePathLengthLimit;

                // Keeps five characters spare: with a limit of 180, a length of 176 already warns.
                if (file != null && file.Length > (nLimit - 5))
                {
                    var logEntry = CreateLogEntry(GetLogMessages.Value.LongPath);
                    logEntry.AddArgument("Href", componentID);
                    logEntry.AddArgument("Maximum Length", nLimit.ToString());
                    logger.Warn(logEntry);
                }
            }
        }

        /// <summary>
        /// An HRef with a disallowed character can log two errors, one for each enabled option.
        /// Segments over 64 characters are logged at info level and any uppercase letter adds a
        /// case warning; these last two checks run only with CheckNameConvention.
        /// </summary>
        protected virtual void ValidateName(ISubmissionBase submission, ILogger logger)
        {

            if (ValidNamePattern.IsMatch(HRef))
            {
                if (Settings.Job.Options.CheckNameConvention)
                {
                    var logEntry = CreateLogEntry(GetLogMessages.Value.PathInvalid);
                    logEntry.AddArgument("Href", HRef);
                    logger.Error(logEntry);
                }

                if (Settings.Job.Options.AdditionalValidation)
                {
                    var logEntry = CreateLogEntry(GetLogMessages.Value.AttributeCharacterInvalid);
                    logEntry.AddArgument("Href", HRef);
                    logger.Error(logEntry);
                }                
            }

            if (Settings.Job.Options.AdditionalValidation)
            {
                // ModifiedFile is checked against the same pattern, but only when
                // AdditionalValidation is set.
                if (ModifiedFile != null && ValidNamePattern.IsMatch(ModifiedFile))
                {
                    var logEntry = CreateLogEntry(GetLogMessages.Value.AttributeCharacterInvalid);
                    logEntry.AddArgument("Modified File", ModifiedFile);
                    logger.Error(logEntry);
                }
            }

            if (!Settings.Job.Options.CheckNameConvention)
                return;

            var href = HRef;
            var names = HRef.Split(Path.DirectorySeparatorChars);
            foreach (var name in names)
            {
                if (name.Length > 64)
                {
                    var logEntry = CreateLogEntry(GetLogMessages.Value.LongFileName);
                    logEntry.AddArgument("File/Folder Name", name);
                    logEntry.AddArgument("Href", href);
                    logger.Info(logEntry);

                }
            }

            // The case warning goes to Settings.Logger as a submission warning, not to the passed
            // logger.
            if (UpperPattern.IsMatch(href))
                Settings.Logger.ValidationWarning(submission, "Warning.Validate.Path.Case.1", href);        
        }

        /// <summary>
        /// Reports every attribute with an empty value at info level, reading the raw System.Xml
        /// attributes; runs only with VerifyLeaf.
        /// </summary>
        protected virtual void ValidateAttributeValueNotEmpty(ISubmissionBase submission, ILogger logger)
        {
            if (!Settings.Job.Options.VerifyLeaf)
                return;

            foreach (System.Xml.XmlAttribute xmlAttribute in _xmlElement.Handle.Attributes)
            {
                if (xmlAttribute.Value.Length == 0)
                {
                    var logEntry = CreateLogEntry(GetLogMessages.Value.LeafAttributeEmptyValue);
                    logEntry.AddArgument("Attribute Name", xmlAttribute.Name);
                    logger.Info(logEntry);
                }
            }
        }

        /// <summary>
        /// An ID must start with an ASCII letter or underscore, so "leaf12" passes and "12leaf" is
        /// logged at info level. A missing or empty ID becomes a validation warning instead. Runs
        /// only with VerifyLeaf.
        /// </summary>
        public virtual void ValidateId(ISubmissionBase submission, ILogger logger)
        {
            if (!Settings.Job.Options.VerifyLeaf)
                return;

            var id = Id;
            if (string.IsNullOrEmpty(id))
                 Settings.Logger.ValidationWarning(submission, "Warning.Validate.Id.NotExist.2", Parent.Name, XmlElement.Document.Type);
            else if (!Regex.IsMatch(id, @"^[a-zA-Z_]"))
            {
                var logEntry = CreateLogEntry(GetLogMessages.Value.LeafIdInvalid);
                logEntry.AddArgument("Leaf ID", id);
                logger.Info(logEntry);
            }
        }

        /// <summary>
        /// The only check whose failure makes Validate return false; with CheckMissingFiles off,
        /// every leaf passes.
        /// </summary>
        public virtual bool ValidateMissing(ISubmissionBase submission)
        {
            if (!Settings.Job.Options.CheckMissingFiles)
                return true;
            if (FileService.Exist(Settings, DmsFilePath))
                return true;
            Settings.Logger.ValidationWarning(submission, "Warning.Validate.Leaf.NotExist.2", HRef, Parent.Name);
            return false;
        }

        /// <summary>
        /// Compares the Checksum attribute with the DMS file's checksum; a file that cannot be
        /// opened skips the check with only a debug message.
        /// </summary>
        public virtual void ValidateChecksum(ISubmissionBase submission, ILogger logger)
        {
            if (!Settings.Job.Options.CheckChecksum)
                return;
            var file = OpenDmsFile();
            if (file == null)
            {
                Log.DebugFormat("DmsFile is null for '{0}'", HRef);
                return;
            }
            var checksum = Checksum;
            var dmsChecksum = file.Checksum;
            // The comparison ignores case, so checksums that differ only in hex letter case
            // match. A null attribute never matches a file checksum that is not null.
            if (string.Equals(checksum, dmsChecksum, StringComparison.OrdinalIgnoreCase))
                return;

            var type = XmlElement.Document.Type;
            var logEntry = CreateLogEntry(GetLogMessages.Value.ChecksumFailed);
            logEntry.AddArgument("File Name", file.FullName);
            logEntry.AddArgument("XML File Name", type + " xml file");
            logger.Error(logEntry);
        }

        #endregion

        /// <summary>
        /// Always throws; this class does not build itself from a stored leaf.
        /// </summary>
        public void InitializeData(ISubmissionBase submission, ILeafObject leaf)
        {
            throw new NotSupportedException();
        }
    }
}
