/*
 * Keeps a job's settings in one XML document whose root holds one element per option, with the
 * option text in a value attribute. Typed properties read through GetValue and the typed
 * converters, which return a per-property default only when the element is absent. They write
 * through SetValue, which creates or updates the element, or deletes it for null and int.MaxValue.
 * Dictionary-like options keep child elements, a DataSetProperty child is parsed on demand into a
 * property tree and written back by ToString, and Clone round-trips through that text.
 * Section-clone helpers store a serialised list in a configured DMS folder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using Unity;
using TRS_Job_Interface = VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Specialized;

namespace VELTATIA.TRS.Job.Logic
{
	/// <summary>
	/// Options are found with GetElementsByTagName, which searches the whole document and takes the
	/// first match in document order, so an earlier nested element bearing an option's name is the
	/// one read or written. Fields such as BatchCloneJobs, ExclusiveLeaves, SourceSequenceNumbers
	/// and the two destinations are not part of the XML, so ToString does not emit them and a copy
	/// built from that text lacks them unless they are copied by hand.
	/// </summary>
	public class JobOptions: IJobOptions, ICloneable
	{
		/// <summary>
		/// Per-instance logger for parse, DMS and serialisation errors.
		/// </summary>
		private readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(JobOptions));

		#region Private Declarations
		/// <summary>
		/// Holds Job Options
		/// </summary>
		private XmlDocument _document = new XmlDocument();
		/// <summary>
		/// Parsed form of the DataSetProperty child; stays null until the Property getter builds
		/// it, and ToString writes the dataset back into the XML only once it is non-null.
		/// </summary>
		private DataSetProperty _dsProperty = null;
		/// <summary>
		/// In-memory list behind SourceSequenceNumbers; it is separate from the
		/// SourceSequenceNumbers XML option read by SourceSequenceNumbersAsString, and neither
		/// updates the other.
		/// </summary>
		private ArrayList _sourceSequenceNumbers = null;
		/// <summary>
		/// Batch state kept only in fields: ToString does not serialise it and Clone does not carry
		/// it over.
		/// </summary>
		private JobOptions[] _batchCloneJobs = null;
		private List<TRS_Job_Interface.IJobOptions> _batchJobs = null;
		private bool _modifiedBatchCloneJob = false;
		/// <summary>
		/// Leaves list kept outside the XML; Clone gives the copy a shallow ArrayList clone of it.
		/// </summary>
		private ArrayList _exclusiveLeaves = null;
		private IConfig _configService;
		/// <summary>
		/// Root node of the property tree, built once by the Property getter; it stays null when
		/// the stored dataset has no Root row, and then every later read parses again.
		/// </summary>
		private IProperty _property = null;
		/// <summary>
		/// Option names cached by Keys on first read; later changes to the document are not
		/// reflected in it.
		/// </summary>
		private ArrayList _keyList = null;
		/// <summary>
		/// Plain fields behind OriginalDestination and ReportDestination; unlike Destination they
		/// are not stored in the XML.
		/// </summary>
		private string _originalDestination = "";
		private string _reportDestination = "";

		/// <summary>
		/// Attribute holding each option's text, also used for the children of the dictionary-like
		/// options and for the Option elements read by the indexer.
		/// </summary>
		protected const string Value = "value";
		/// <summary>
		/// Attribute names written on each FilePath element by ValidateFilePaths.
		/// </summary>
		protected const string ContextOfUse = "contextOfUse";
		protected const string FullPath = "fullPath";
		protected const string DocumentType = "documentType";

		#endregion

		#region Public Declarations

		/// <summary>
		/// Injected factory that Clone uses to create the copy; calling Clone while it is null
		/// throws NullReferenceException.
		/// </summary>
		[Dependency]
		public Func<IJobOptions> CreateJobOptions { get; set; }

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		/// <summary>
		/// Created on first read from the injected GetServiceHelper factory and reused afterwards;
		/// stays null while no factory is set.
		/// </summary>
		public IServiceHelper ServiceHelper
		{
			get
			{
				if (_serviceHelper == null && null != GetServiceHelper)
				{
					_serviceHelper = GetServiceHelper();
				}

				return _serviceHelper;
			}
		}

		/// <summary>
		/// Empty root used when no options text is given or the given text fails to parse; the
		/// constructor calls this virtual member, so a subclass override changes that root.
		/// </summary>
		protected virtual string Options => "<eCTDXPress version=\"2.2\"></eCTDXPress>";
		#endregion

		/// <summary>
		/// Container constructor; passes null, so the document starts as the Options root.
		/// </summary>
		[InjectionConstructor]
		public JobOptions()
			:this(null)
		{
		}

		///<summary>
		///Instantiate Job Options
		///</summary>
		///<param name="options"></param>
		public JobOptions(string options)
		{
			// Missing text falls back to the Options root. Malformed XML makes LoadXml throw; the
			// error is logged and the Options root is loaded instead, so bad input yields the
			// default root rather than an exception.
			try
			{
				if (StringHelper.IsNullOrEmpty(options, true))
				{
					options = this.Options;
				}

				_document.LoadXml(options);
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
				_document.LoadXml(this.Options);
			}
		}

		#region IJobOptions Members

		/// <summary>
		/// Replaces the whole document with the same fallback rules as the constructor. Field-held
		/// state such as the batch lists, ExclusiveLeaves, the destinations, the cached Keys list
		/// and the cached Property is left untouched, so it can disagree with the new XML.
		/// </summary>
		public void Initialize(string options)
		{
			try
			{
				if (StringHelper.IsNullOrEmpty(options, true))
				{
					options = this.Options;
				}

				_document.LoadXml(options);
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
				_document.LoadXml(this.Options);
			}
		}

		[Dependency]
		public Func<IConfig> GetConfig { get; set; }

		/// <summary>
		/// Resolved lazily from GetConfig in the same way as ServiceHelper; the section-clone
		/// helpers use it to map a copy-folder name to a DMS path.
		/// </summary>
		protected IConfig ConfigService
		{
			get
			{
				if (_configService == null && null != GetConfig)
				{
					_configService = GetConfig();
				}

				return _configService;
			}
		}

		/// <summary>
		/// Exposes the live document, not a copy; edits made through it are seen by every property.
		/// </summary>
		public XmlDocument XmlDocument => _document;

		#region Validate Options

		/// <summary>
		/// Validation switches each read a boolean element and return true only when the element is
		/// absent. A present element with an empty or non-boolean value makes Convert.ToBoolean
		/// throw FormatException. Setting writes True or False.
		/// </summary>
		public bool AdditionalValidation
		{
			get { return this.GetBooleanValue(Names.AdditionalValidation, true); }
			set { this.SetValue(Names.AdditionalValidation, value); }
		}

		public bool ValidationReport
		{
			get { return this.GetBooleanValue(Names.ValidationReport, true); }
			set { this.SetValue(Names.ValidationReport, value); }
		}
		public bool CheckChecksum
		{
			get { return this.GetBooleanValue(Names.CheckChecksum, true); }
			set { this.SetValue(Names.CheckChecksum, value); }
		}

		public bool CheckMissingFiles
		{
			get { return this.GetBooleanValue(Names.CheckMissingFiles, true); }
			set { this.SetValue(Names.CheckMissingFiles, value); }
		}

		public bool ValidateLinks
		{
			get { return this.GetBooleanValue(Names.ValidateLinks, true); }
			set { this.SetValue(Names.ValidateLinks, value); }
		}

		public bool VerifySecurity
		{
			get { return this.GetBooleanValue(Names.VerifySecurity, true); }
			set { this.SetValue(Names.VerifySecurity, value); }
		}

		public bool CheckExtraFiles
		{
			get { return this.GetBooleanValue(Names.CheckExtraFiles, true); }
			set { this.SetValue(Names.CheckExtraFiles, value); }
		}

		public bool DeleteExtraFiles
		{
			get { return this.GetBooleanValue(Names.DeleteExtraFiles, true); }
			set { this.SetValue(Names.DeleteExtraFiles, value); }
		}

		public bool CheckNameConvention
		{
			get { return this.GetBooleanValue(Names.CheckNameConvention, true); }
			set { this.SetValue(Names.CheckNameConvention, value); }
		}

		public bool VerifyElneren
		{
			get { return this.GetBooleanValue(Names.VerifyElneren, true); }
			set { this.SetValue(Names.VerifyElneren, value); }
		}

		public bool VerifyLeaf
		{
			get { return this.GetBooleanValue(Names.VerifyLeaf, true); }
			set { this.SetValue(Names.VerifyLeaf, value); }
		}

		public bool VerifyTitle
		{
			get { return this.GetBooleanValue(Names.VerifyTitle, true); }
			set { this.SetValue(Names.VerifyTitle, value); }
		}

		public bool VerifySequence
		{
			get { return this.GetBooleanValue(Names.VerifySequence, true); }
			set { this.SetValue(Names.VerifySequence, value); }
		}

		public bool VerifyApplication
		{
			get { return this.GetBooleanValue(Names.VerifyApplication, true); }
			set { this.SetValue(Names.VerifyApplication, value); }
		}

		public bool VerifyWithDtd
		{
			get { return this.GetBooleanValue(Names.VerifyWithDtd, true); }
			set { this.SetValue(Names.VerifyWithDtd, value); }
		}

		public bool CheckFileSize
		{
			get { return this.GetBooleanValue(Names.CheckFileSize, true); }
			set { this.SetValue(Names.CheckFileSize, value); }
		}

		/// <summary>
		/// Stored as unsigned text; 100 is returned only when the element is absent, and negative
		/// or non-numeric stored text makes Convert.ToUInt32 throw.
		/// </summary>
		public uint FileSizeLimit
		{
			get { return this.GetUInt32Value(Names.FileSizeLimit, 100); }
			set { this.SetValue(Names.FileSizeLimit, value); }
		}

		public bool CheckFilePathLength
		{
			get { return this.GetBooleanValue(Names.CheckFilePathLength, true); }
			set { this.SetValue(Names.CheckFilePathLength, value); }
		}

		/// <summary>
		/// Same rules as FileSizeLimit, with 230 as the default.
		/// </summary>
		public uint FilePathLengthLimit
		{
			get { return this.GetUInt32Value(Names.FilePathLengthLimit, 230); }
			set { this.SetValue(Names.FilePathLengthLimit, value); }
		}

		public bool Verifypdf
		{
			get { return this.GetBooleanValue(Names.Verifypdf, true); }
			set { this.SetValue(Names.Verifypdf, value); }
		}

		public bool BypassValidationFail
		{
			get { return this.GetBooleanValue(Names.BypassValidationFail, true); }
			set { this.SetValue(Names.BypassValidationFail, value); }
		}

		public bool OptimizePdf
		{
			get { return this.GetBooleanValue(Names.OptimizePdf, true); }
			set { this.SetValue(Names.OptimizePdf, value); }
		}

		#endregion//end Validate Options

		#region Compile Options

		/// <summary>
		/// Virtual, so a subclass can change this option; here it defaults to false when absent.
		/// </summary>
		public virtual bool DeleteBeforeCompile
		{
			get { return this.GetBooleanValue(Names.DeleteBeforeCompile, false); }
			set { this.SetValue(Names.DeleteBeforeCompile, value); }
		}

		/// <summary>
		/// Defaults to uint.MaxValue when absent. Assigning uint.MaxValue stores 4294967295 instead
		/// of deleting the element, because IsNull treats only int.MaxValue as unset.
		/// </summary>
		public uint CompileDocuments
		{
			get { return this.GetUInt32Value(Names.CompileDocuments, uint.MaxValue); }
			set { this.SetValue(Names.CompileDocuments, value); }
		}

		public bool KeepPlaceholderLinks
		{
			get { return this.GetBooleanValue(Names.KeepPlaceholderLinks, true); }
			set { this.SetValue(Names.KeepPlaceholderLinks, value); }
		}

		public bool NodeExtension
		{
			get { return this.GetBooleanValue(Names.NodeExtension, true); }
			set { this.SetValue(Names.NodeExtension, value); }
		}

		public bool ConvertELNERENToNodeExtension
		{
			get { return this.GetBooleanValue(Names.ConvertELNERENToNodeExtension, true); }
			set { this.SetValue(Names.ConvertELNERENToNodeExtension, value); }
		}

		public bool ConvertNodeExtensionToELNEREN
		{
			get { return this.GetBooleanValue(Names.ConvertNodeExtensionToELNEREN, true); }
			set { this.SetValue(Names.ConvertNodeExtensionToELNEREN, value); }
		}

		public bool NodeExtensionRequired
		{
			get { return this.GetBooleanValue(Names.NodeExtensionRequired, false); }
			set { this.SetValue(Names.NodeExtensionRequired, value); }
		}

		public bool SkipRegional
		{
			get { return this.GetBooleanValue(Names.SkipRegional, false); }
			set { this.SetValue(Names.SkipRegional, value); }
		}

		public bool UpdateChecksum
		{
			get { return this.GetBooleanValue(Names.UpdateChecksum, true); }
			set { this.SetValue(Names.UpdateChecksum, value); }
		}

		public bool IncludeAPPart
		{
			get { return this.GetBooleanValue(Names.IncludeAPPart, true); }
			set { this.SetValue(Names.IncludeAPPart, value); }
		}

		public bool IncludeRPPart
		{
			get { return this.GetBooleanValue(Names.IncludeRPPart, true); }
			set { this.SetValue(Names.IncludeRPPart, value); }
		}

		#endregion//Compile Options

		#region Copy Option

		/// <summary>
		/// String options return null when the element is absent and the stored text otherwise.
		/// Assigning null deletes the element, while assigning an empty string keeps it with an
		/// empty value, so the getter then returns an empty string rather than null.
		/// </summary>
		public string DmsDriver
		{
			get { return this.GetStringValue(Names.DmsDriver); }
			set { this.SetValue(Names.DmsDriver, value); }
		}

		public string DmsUserName
		{
			get { return this.GetStringValue(Names.DmsUserName); }
			set { this.SetValue(Names.DmsUserName, value); }
		}

		/// <summary>
		/// Kept in the document like every other string option, so ToString and Dictionary include
		/// it.
		/// </summary>
		public string DmsPassword
		{
			get { return this.GetStringValue(Names.DmsPassword); }
			set { this.SetValue(Names.DmsPassword, value); }
		}

		public string Volume
		{
			get { return this.GetStringValue(Names.Volume); }
			set { this.SetValue(Names.Volume, value); }
		}

		public string DocID
		{
			get { return this.GetStringValue(Names.DocID); }
			set { this.SetValue(Names.DocID, value); }
		}

		public string VerID
		{
			get { return this.GetStringValue(Names.VerID); }
			set { this.SetValue(Names.VerID, value); }
		}

		public string VerLabel
		{
			get { return this.GetStringValue(Names.VerLabel); }
			set { this.SetValue(Names.VerLabel, value); }
		}

		/// <summary>
		/// IsProperForCompile requires this to be non-empty.
		/// </summary>
		public string Destination
		{
			get { return this.GetStringValue(Names.Destination); }
			set { this.SetValue(Names.Destination, value); }
		}

		public bool SetFinalStatus
		{
			get { return this.GetBooleanValue(Names.SetFinalStatus, false); }
			set { this.SetValue(Names.SetFinalStatus, value); }
		}

		public bool RetainM1
		{
			get { return this.GetBooleanValue(Names.RetainM1, true); }
			set { this.SetValue(Names.RetainM1, value); }
		}

		public bool RetainM2
		{
			get { return this.GetBooleanValue(Names.RetainM2, true); }
			set { this.SetValue(Names.RetainM2, value); }
		}

		public bool RetainM3
		{
			get { return this.GetBooleanValue(Names.RetainM3, true); }
			set { this.SetValue(Names.RetainM3, value); }
		}

		public bool RetainM4
		{
			get { return this.GetBooleanValue(Names.RetainM4, true); }
			set { this.SetValue(Names.RetainM4, value); }
		}

		public bool RetainM5
		{
			get { return this.GetBooleanValue(Names.RetainM5, true); }
			set { this.SetValue(Names.RetainM5, value); }
		}

		public bool RetainComments
		{
			get { return this.GetBooleanValue(Names.RetainComments, true); }
			set { this.SetValue(Names.RetainComments, value); }
		}
		
		public bool StandardizeLinkAndBookmark
		{
			get { return this.GetBooleanValue(Names.StandardizeLinkAndBookmark, false); }
			set { this.SetValue(Names.StandardizeLinkAndBookmark, value); }
		}

		public bool CreateLinks
		{
			get { return this.GetBooleanValue(Names.CreateLinks, true); }
			set { this.SetValue(Names.CreateLinks, value); }
		}

		public bool ForceCopyLinks
		{
			get { return this.GetBooleanValue(Names.ForceCopyLinks, true); }
			set { this.SetValue(Names.ForceCopyLinks, value); }
		}

		public bool IncludeWebLinks
		{
			get { return this.GetBooleanValue(Names.IncludeWebLinks, false); }
			set { this.SetValue(Names.IncludeWebLinks, value); }
		}

		public bool CreateBookmarks
		{
			get { return this.GetBooleanValue(Names.CreateBookmarks, true); }
			set { this.SetValue(Names.CreateBookmarks, value); }
		}

		public bool IncludeWebBookmarks
		{
			get { return this.GetBooleanValue(Names.IncludeWebBookmarks, false); }
			set { this.SetValue(Names.IncludeWebBookmarks, value); }
		}

		public bool RetainElneren
		{
			get { return this.GetBooleanValue(Names.RetainElneren, true); }
			set { this.SetValue(Names.RetainElneren, value); }
		}

		public bool PreserveLeafID
		{
			get { return this.GetBooleanValue(Names.PreserveLeafID, true); }
			set { this.SetValue(Names.PreserveLeafID, value); }
		}

		public string FullClone
		{
			get { return this.GetStringValue(Names.FullClone); }
			set { this.SetValue(Names.FullClone, value); }
		}

		public string Procedure
		{
			get { return this.GetStringValue(Names.Procedure); }
			set { this.SetValue(Names.Procedure, value); }
		}

		public string IchDtdVersion
		{
			get { return this.GetStringValue(Names.IchDtdVersion); }
			set { this.SetValue(Names.IchDtdVersion, value); }
		}
		public string ElnerenDtdVersion
		{
			get { return this.GetStringValue(Names.ElnerenDtdVersion); }
			set { this.SetValue(Names.ElnerenDtdVersion, value); }
		}

		public string Description
		{
			get { return GetStringValue(Names.Description); }
			set { this.SetValue(Names.Description, value); }
		}

		public string ProcedureName
		{
			get { return GetStringValue(Names.ProcedureName); }
			set { this.SetValue(Names.ProcedureName, value); }
		}

		public string RegionalDtdVersion
		{
			get { return GetStringValue(Names.RegionalDtdVersion); }
			set { this.SetValue(Names.RegionalDtdVersion, value); }
		}

		public string GuidanceVersion
		{
			get { return GetStringValue(Names.GuidanceVersion); }
			set { this.SetValue(Names.GuidanceVersion, value); }
		}

		public string LocID
		{
			get { return GetStringValue(Names.LocID); }
			set { this.SetValue(Names.LocID, value); }
		}

		public string Region
		{
			get { return GetStringValue(Names.Region); }
			set { this.SetValue(Names.Region, value); }
		}

		public bool CopyFile
		{
			get { return this.GetBooleanValue(Names.CopyFile, true); }
			set { this.SetValue(Names.CopyFile, value); }
		}

		public string CopyFolder
		{
			get { return this.GetStringValue(Names.CopyFolder); }
			set { this.SetValue(Names.CopyFolder, value); }
		}

		public string OutputFolder
		{
			get { return this.GetStringValue(Names.OutputFolder); }
			set { this.SetValue(Names.OutputFolder, value); }
		}

		public string IndexXml
		{
			get { return this.GetStringValue(Names.IndexXml); }
			set { this.SetValue(Names.IndexXml, value); }
		}

		public string WorkingDocumentFolderPath
		{
			get { return this.GetStringValue(Names.WorkingDocumentFolderPath); }
			set { this.SetValue(Names.WorkingDocumentFolderPath, value); }
		}

		public string IndexXmlOriginal
		{
			get { return this.GetStringValue(Names.IndexXmlOriginal); }
			set { this.SetValue(Names.IndexXmlOriginal, value); }
		}

		public string RegionalXml
		{
			get { return this.GetStringValue(Names.RegionalXml); }
			set { this.SetValue(Names.RegionalXml, value); }
		}

		public string TargetDmsDriver
		{
			get { return GetStringValue(Names.TargetDmsDriver); }
			set { this.SetValue(Names.TargetDmsDriver, value); }
		}

		public string TargetDmsVolume
		{
			get { return GetStringValue(Names.TargetDmsVolume); }
			set { this.SetValue(Names.TargetDmsVolume, value); }
		}

		public string TargetDirectory
		{
			get { return GetStringValue(Names.TargetDirectory); }
			set { this.SetValue(Names.TargetDirectory, value); }
		}

		public string TargetDocumentType
		{
			get { return GetStringValue(Names.TargetDocumentType); }
			set { this.SetValue(Names.TargetDocumentType, value); }
		}

		public string SourceDocumentType
		{
			get { return this.GetStringValue(Names.SourceDocumentType); }
			set { this.SetValue(Names.SourceDocumentType, value); }
		}

		public string LocatorID
		{
			get { return GetStringValue(Names.LocatorID); }
			set { this.SetValue(Names.LocatorID, value); }
		}

		public string SourceApplicationName
		{
			get { return GetStringValue(Names.SourceApplicationName); }
			set { this.SetValue(Names.SourceApplicationName, value); }
		}

		public string DestinationApplicationName
		{
			get { return GetStringValue(Names.DestinationApplicationName); }
			set { this.SetValue(Names.DestinationApplicationName, value); }
		}

		/// <summary>
		/// int.MaxValue doubles as unset: the getter returns it when the element is absent, and
		/// assigning it removes the element through IsNull. Example: assigning 5 stores value 5;
		/// assigning int.MaxValue then deletes the element and the getter returns int.MaxValue
		/// again.
		/// </summary>
		public int SourceSequenceNumber
		{
			get { return this.GetInt32Value(Names.SourceSequenceNumber, int.MaxValue); }
			set { this.SetValue(Names.SourceSequenceNumber, value); }
		}

		public ArrayList SourceSequenceNumbers
		{
			get { return _sourceSequenceNumbers; }
			set { _sourceSequenceNumbers = value; }
		}

		/// <summary>
		/// Reads the SourceSequenceNumbers option as raw text, giving an empty string when the
		/// element is absent.
		/// </summary>
		public string SourceSequenceNumbersAsString
		{
			get { return this.GetValue(Names.SourceSequenceNumbers, string.Empty) as string; }
			set { this.SetValue(Names.SourceSequenceNumbers, value); }
		}

		public int DestinationSequenceNumber
		{
			get { return this.GetInt32Value(Names.DestinationSequenceNumber, int.MaxValue); }
			set { this.SetValue(Names.DestinationSequenceNumber, value); }
		}

		public bool VerifySpl
		{
			get { return this.GetBooleanValue(Names.VerifySpl, true); }
			set { this.SetValue(Names.VerifySpl, value); }
		}

		public bool ValidateElneren
		{
			get { return GetBooleanValue(Names.ValidateElneren, true); }
			set { SetValue(Names.ValidateElneren, value); }
		}

		public bool SkipValidationForFinalized
		{
			get { return GetBooleanValue(Names.SkipValidationForFinalized, true); }
			set { SetValue(Names.SkipValidationForFinalized, value); }
		}

		public bool SkipValidationForPDFA
		{
			get { return GetBooleanValue(Names.SkipValidationForPDFA, false); }
			set { SetValue(Names.SkipValidationForPDFA, value); }
		}

		public bool IncrementalCompilation
		{
			get { return GetBooleanValue(Names.IncrementalCompilation, false); }
			set { SetValue(Names.IncrementalCompilation, value); }
		}

		public bool SkipDraftVersion
		{
			get { return GetBooleanValue(Names.SkipDraftVersion, false); }
			set { SetValue(Names.SkipDraftVersion, value); }
		}

		public bool ApplyDocumentType
		{
			get { return GetBooleanValue(Names.ApplyDocumentType, false); }
			set { SetValue(Names.ApplyDocumentType, value); }
		}
		public bool ImportAttributes
		{
			get { return GetBooleanValue(Names.ImportAttributes, false); }
			set { SetValue(Names.ImportAttributes, value); }
		}

		/// <summary>
		/// Empty or absent text means NoCheckin; otherwise the text is parsed case-insensitively as
		/// a NextVersion member name, and text that matches no member makes Enum.Parse throw
		/// ArgumentException. The setter stores the member name.
		/// </summary>
		public NextVersion TargetVersion
		{
			get
			{
				String s = this.GetStringValue(Names.TargetVersion);
				if (StringHelper.IsNullOrEmpty(s, true)) return NextVersion.NoCheckin;
				return (NextVersion) Enum.Parse(typeof(NextVersion), s, true);
			}
			set { this.SetValue(Names.TargetVersion, value); }
		}

		public string SourceVersion
		{
			get { return this.GetStringValue(Names.SourceVersion); }
			set { this.SetValue(Names.SourceVersion, value); }
		}

		public string PDFInitialShow
		{
			get { return this.GetStringValue(Names.PDFInitialShow); }
			set { this.SetValue(Names.PDFInitialShow, value); }
		}

		public string PDFInitialPageLayout
		{
			get { return this.GetStringValue(Names.PDFInitialPageLayout); }
			set { this.SetValue(Names.PDFInitialPageLayout, value); }
		}

		/// <summary>
		/// Stored after MagnificationValue normalises the trimmed input, so the getter returns the
		/// normalised form; for example, assigning Actual Size reads back as 100%. Assigning null
		/// throws on Trim.
		/// </summary>
		public string PDFInitialMagnification
		{
			get { return this.GetStringValue(Names.PDFInitialMagnification); }
			set { this.SetValue(Names.PDFInitialMagnification, this.MagnificationValue(value.Trim())); }
		}
		public string CompiledPDFVersion
		{
			get { return this.GetStringValue(Names.CompiledPDFVersion); }
			set { this.SetValue(Names.CompiledPDFVersion, value); }
		}

		public bool IgnoreLeafPDFVersion
		{
			get { return this.GetBooleanValue(Names.IgnoreLeafPDFVersion, true); }
			set { this.SetValue(Names.IgnoreLeafPDFVersion, value); }
		}

		public string PDFLinkTextColor
		{
			get { return this.GetStringValue(Names.PDFLinkTextColor); }
			set { this.SetValue(Names.PDFLinkTextColor, value); }
		}

		/// <summary>
		/// Uses the same normalisation as PDFInitialMagnification.
		/// </summary>
		public string PDFLinkMagnification
		{
			get { return this.GetStringValue(Names.PDFLinkMagnification); }
			set { this.SetValue(Names.PDFLinkMagnification, this.MagnificationValue(value.Trim())); }
		}

		/// <summary>
		/// Stores the number from BookmarkExpandLevelValue, not the label: assigning 3 levels reads
		/// back as 3, and any unknown label, including Default, stores -1.
		/// </summary>
		public string PDFBookmarkExpandLevel
		{
			get { return this.GetStringValue(Names.PDFBookmarkExpandLevel); }
			set { this.SetValue(Names.PDFBookmarkExpandLevel, this.BookmarkExpandLevelValue(value.Trim())); }
		}

		/// <summary>
		/// Reads the child elements of the first CustomAttributes element as name to value pairs,
		/// keeping the first when a name repeats. Names come back in their XML-encoded form, so a
		/// key written as Study ID reads back as Study_x0020_ID.
		/// </summary>
		public virtual IDictionary CustomAttributes
		{
			get
			{
				Hashtable ht = new Hashtable();
				XmlNodeList nodeList = _document.GetElementsByTagName(Names.CustomAttributes.ToString());

				if (nodeList.Count > 0)
				{
					XmlElement node = (XmlElement) nodeList[0];

					foreach (XmlElement child in node.ChildNodes)
					{
						if (ht.Contains(child.Name))
						{
							continue;
						}

						ht.Add(child.Name, child.GetAttribute(Value));
					}
				}

				return ht;
			}
			// Null or empty removes the whole CustomAttributes element. Otherwise entries are
			// merged: matching children get their value replaced, missing ones are appended, and
			// children not named in the dictionary stay as they are.
			set
			{
				if (null == value || 0 == value.Count)
				{
					this.DeleteValue(Names.CustomAttributes);
				}
				else
				{
					string name = Names.CustomAttributes.ToString();
					XmlNodeList nodeList = _document.GetElementsByTagName(name);
					XmlElement node = null;
					if (nodeList.Count > 0)
					{
						node = (XmlElement) nodeList[0];
					}
					else
					{
						node = _document.CreateElement(name);
						XmlNode newNode = _document.DocumentElement.AppendChild(node);
					}

					foreach (DictionaryEntry entry in value)
					{
						// Keys are encoded so any text forms a legal element name; the child
						// lookup searches all descendants of the container.
						string attributeName = XmlConvert.EncodeLocalName(Convert.ToString(entry.Key));

						XmlNodeList nodeList2 = node.GetElementsByTagName(attributeName);
						XmlElement child = null;
						if (nodeList2.Count > 0)
						{
							child = (XmlElement) nodeList2[0];
						}
						else
						{
							XmlElement newChild = _document.CreateElement(attributeName);
							child = (XmlElement) node.AppendChild(newChild);
						}

						// Values are converted with the current culture, whereas SetValue uses the
						// invariant culture.
						child.SetAttribute(Value, Convert.ToString(entry.Value));
					}
				}
			}
		}

		public string ApplicationPrefix
		{
			get { return this.GetStringValue(Names.ApplicationPrefix); }
			set { this.SetValue(Names.ApplicationPrefix, value); }
		}

		public bool FullPermissions
		{
			get { return this.GetBooleanValue(Names.FullPermissions, false); }
			set { this.SetValue(Names.FullPermissions, value); }
		}

		public bool ConsolidateSequences
		{
			get { return this.GetBooleanValue(Names.ConsolidateSequences, false); }
			set { this.SetValue(Names.ConsolidateSequences, value); }
		}

		public bool IncrementalClone
		{
			get { return this.GetBooleanValue(Names.IncrementalClone, false); }
			set { this.SetValue(Names.IncrementalClone, value); }
		}

		public bool BatchClone
		{
			get { return this.GetBooleanValue(Names.BatchClone, false); }
			set { this.SetValue(Names.BatchClone, value); }
		}

		public JobOptions[] BatchCloneJobs
		{
			get { return _batchCloneJobs; }
			set { _batchCloneJobs = value; }
		}

		public List<TRS_Job_Interface.IJobOptions> BatchJobs
		{
			get { return _batchJobs; }
			set { _batchJobs = value; }
		}

		public bool ModifiedBatchCloneJob
		{
			get { return _modifiedBatchCloneJob; }
			set { _modifiedBatchCloneJob = value; }
		}

		public bool SectionClone
		{
			get { return this.GetBooleanValue(Names.SectionClone, false); }
			set { this.SetValue(Names.SectionClone, value); }
		}

		public ArrayList ExclusiveLeaves
		{
			get { return _exclusiveLeaves; }
			set { _exclusiveLeaves = value; }
		}

		/// <summary>
		/// Stored under the BatchCloneDataFileName element; it can hold the name returned by
		/// CreateSectionCloneTempFile for a later GetSectionCloneData call.
		/// </summary>
		public string SectionCloneTempFileName
		{
			get { return this.GetStringValue(Names.BatchCloneDataFileName); }
			set { this.SetValue(Names.BatchCloneDataFileName, value); }
		}

		public string FileExistAction
		{
			get { return this.GetStringValue(Names.FileExistAction); }
			set { this.SetValue(Names.FileExistAction, value); }
		}

		public bool PDFResolveDuplicateLinks
		{
			get { return this.GetBooleanValue(Names.PDFResolveDuplicateLinks, false); }
			set { this.SetValue(Names.PDFResolveDuplicateLinks, value); }
		}

		public string PDFDuplicateLinkResolutionType
		{
			get { return this.GetStringValue(Names.PDFDuplicateLinkResolutionType); }
			set { this.SetValue(Names.PDFDuplicateLinkResolutionType, value); }
		}

		public string PDFDuplicationCheckMargin
		{
			get { return this.GetStringValue(Names.PDFDuplicationCheckMargin); }
			set { this.SetValue(Names.PDFDuplicationCheckMargin, value); }
		}

		/// <summary>
		/// Defaults to 1 when the element is absent.
		/// </summary>
		public int EmptyContentBlock
		{
			get { return this.GetInt32Value(Names.EmptyContentBlock, 1); }
			set { this.SetValue(Names.EmptyContentBlock, value); }
		}

		public string DestinationTemplateName
		{
			get { return this.GetStringValue(Names.DestinationTemplateName); }
			set { this.SetValue(Names.DestinationTemplateName, value); }
		}

		/// <summary>
		/// Stored as the enum's integer value, not its name; the getter casts the integer back
		/// without checking that it is a defined member, and defaults to Sequences when absent.
		/// </summary>
		public ArchiveType ArchiveType
		{
			get { return (ArchiveType)this.GetInt32Value(Names.ArchiveType, (int)ArchiveType.Sequences); }
			set { this.SetValue(Names.ArchiveType, (int)value); }
		}

		public bool SetCompiledForAllLocked
		{
			get { return this.GetBooleanValue(Names.SetCompiledForAllLocked, false); }
			set { this.SetValue(Names.SetCompiledForAllLocked, value); }
		}

		/// <summary>
		/// Normalises a zoom entry. Empty gives Default. Digits followed by one trailing % are
		/// kept, as in 150%. Named fits stay as they are, Actual Size becomes 100%, Inherit Zoom
		/// becomes 0%, and bare digits gain a %, so 75 gives 75%. Anything else, such as % or abc,
		/// gives Default.
		/// </summary>
		private string MagnificationValue(String text)
		{
			if (text.Length == 0) return "Default";
			int pos = text.IndexOf('%');
			// IndexOf finds the first %, so 1%% fails this test (pos 1, last index 2) and then
			// falls through to Default.
			if (pos == text.Length - 1 && this.IsDigit(text.Substring(0, pos))) return text;
			switch (text)
			{
				case "Actual Size":
					return "100%";
				case "Fit Page":
				case "Fit Width":
				case "Fit Height":
				case "Fit Visible":
					return text;
				case "Inherit Zoom":
					return "0%";
				default:
					if (this.IsDigit(text)) return text + "%";
					break;
			}
			return "Default";
		}

		/// <summary>
		/// Maps a bookmark label to a level; Expand All gives 32767 (short.MaxValue). Default and
		/// unknown labels both return -1, which SetValue stores because only int.MaxValue deletes.
		/// </summary>
		private int BookmarkExpandLevelValue(String text)
		{
			switch (text)
			{
				case "Collapse All":
					return 0;
				case "2 levels":
					return 2;
				case "3 levels":
					return 3;
				case "4 levels":
					return 4;
				case "Expand All":
					return short.MaxValue;
				case "Default":
					break;
			}
			return -1;
		}

		/// <summary>
		/// True only for non-empty text made entirely of characters Char.IsDigit accepts, which
		/// includes decimal digits from non-Latin scripts, not just 0 to 9.
		/// </summary>
		private bool IsDigit(string text)
		{
			int length = text.Length;
			if (length == 0) return false;

			for (int i = 0; i < length; ++i)
			{
				if (!Char.IsDigit(text, i))
					return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Serialises with renewal on, so any parsed DataSetProperty is written back before the XML
		/// is returned.
		/// </summary>
		public override string ToString()
		{
			return this.ToString(true);
		}

		/// <summary>
		/// When renewOptions is false, the JobOptions.Renew app setting can still turn renewal on;
		/// a missing setting converts to false and a non-boolean one throws FormatException.
		/// Renewal happens only after the Property getter has built _dsProperty, and it changes the
		/// live document, not just the returned text.
		/// </summary>
		public string ToString(bool renewOptions)
		{
			if (!renewOptions)
				renewOptions = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["JobOptions.Renew"]);

			if (renewOptions && null != _dsProperty)
			{
				XmlNode pNode = null;
				// Only direct children of the root are searched, and the first one named
				// DataSetProperty is the one replaced.
				foreach (XmlNode node in _document.DocumentElement.ChildNodes)
				{
					if (node.Name == "DataSetProperty")
					{
						pNode = node;
						break;
					}
				}

				XmlDocument tempDocument = new XmlDocument();
				tempDocument.LoadXml(_dsProperty.GetXml());

				XmlNode importNode = _document.ImportNode(tempDocument.DocumentElement, true);

				// InsertAfter with a null reference node places the dataset first among the root's
				// children.
				if (null == pNode)
					_document.DocumentElement.InsertAfter(importNode, null);
				else
					_document.DocumentElement.ReplaceChild(importNode, pNode);
			}

			return _document.OuterXml;
		}

		/// <summary>
		/// True when an element with the option's name exists anywhere in the document, even one
		/// with an empty value.
		/// </summary>
		public bool Exists(Names name)
		{
			XmlNodeList nodeList = _document.GetElementsByTagName(name.ToString());

			return (nodeList.Count > 0);
		}

		/// <summary>
		/// Central read path: the first element named after the enum member, searched anywhere in
		/// the document. When it exists, its value attribute is returned as a string, which is
		/// empty if the attribute is missing; the default is returned only when no element exists.
		/// </summary>
		private object GetValue(Names name, object defaultValue)
		{
			XmlNodeList nodeList = _document.GetElementsByTagName(name.ToString());

			if (nodeList.Count > 0)
			{
				XmlElement node = (XmlElement) nodeList[0];

				return node.GetAttribute(Value);
			}

			else
				return defaultValue;
		}

		/// <summary>
		/// Convert.ToBoolean accepts True and False in any letter case; a present but empty value
		/// throws FormatException instead of giving the default.
		/// </summary>
		public bool GetBooleanValue(Names name, bool defaultValue)
		{
			return Convert.ToBoolean(this.GetValue(name, defaultValue), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Null only when the element is absent.
		/// </summary>
		protected string GetStringValue(Names name)
		{
			object Result = this.GetValue(name, null);

			return (Result == null ? null : Convert.ToString(Result, CultureInfo.InvariantCulture));
		}

		protected Int64 GetInt64Value(Names name, Int64 defaultValue)
		{
			return Convert.ToInt64(this.GetValue(name, defaultValue), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Invariant culture keeps parsing independent of the machine locale and matches how
		/// SetValue writes.
		/// </summary>
		protected Int32 GetInt32Value(Names name, Int32 defaultValue)
		{
			return Convert.ToInt32(this.GetValue(name, defaultValue), CultureInfo.InvariantCulture);
		}

		protected UInt32 GetUInt32Value(Names name, UInt32 defaultValue)
		{
			return Convert.ToUInt32(this.GetValue(name, defaultValue), CultureInfo.InvariantCulture);
		}

		protected UInt16 GetUInt16Value(Names name, UInt16 defaultValue)
		{
			return Convert.ToUInt16(this.GetValue(name, defaultValue), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The two markers of unset are null and a boxed int equal to int.MaxValue. No other type
		/// is treated as unset, so the maximum of a long, uint or short is stored as text.
		/// </summary>
		protected bool IsNull(object value)
		{
			if (value == null) return true;
			if (value is int && (int)value == int.MaxValue) return true;

			return false;
		}

		/// <summary>
		/// Null or int.MaxValue deletes the option. Otherwise the value attribute of the first
		/// element with the encoded tag is replaced, or a new element is created. Example:
		/// SetValue(Names.FileSizeLimit, 250u) leaves value 250, and a bool true is written as
		/// True.
		/// </summary>
		protected void SetValue(Names name, object value)
		{
			if (IsNull(value))
			{
				this.DeleteValue(name);
			}
			else
			{
				string xmlTag = XmlConvert.EncodeLocalName(name.ToString());
				XmlNodeList nodeList = _document.GetElementsByTagName(xmlTag);
				XmlElement node = null;

				if (nodeList.Count > 0)
				{
					node = (XmlElement)nodeList[0];
				}
				else
				{
					// New elements always go directly under the root, even though the lookup above
					// searches the whole document.
					node = _document.CreateElement(xmlTag);
					XmlNode newNode = _document.DocumentElement.AppendChild(node);
				}

				node.SetAttribute(Value, (null == value) ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Removes only the first matching element, and does nothing when there is none.
		/// </summary>
		protected void DeleteValue(Names name)
		{
			string xmlTag = name.ToString();
			XmlNodeList nodeList = _document.GetElementsByTagName(xmlTag);

			if (0 == nodeList.Count) return;

			XmlElement node = (XmlElement)nodeList[0];

			node.ParentNode.RemoveChild(node);
		}

		#region Helper Methods

		/// <summary>
		/// Ready to compile when Destination is set and, if ApplyDocumentType is on,
		/// TargetDocumentType is set too; virtual so subclasses can add checks.
		/// </summary>
		public virtual bool IsProperForCompile()
		{
			if (StringHelper.IsNullOrEmpty(this.Destination, true))
				return false;
			if (this.ApplyDocumentType && StringHelper.IsNullOrEmpty(this.TargetDocumentType, true))
				return false;

			return true;
		}

		/// <summary>
		/// Copies through text: the new object is initialised from ToString(), which first writes
		/// back any parsed DataSetProperty. BatchClone and SectionClone are assigned again after
		/// Initialize, and ExclusiveLeaves gets a shallow copy. Other field-held state, such as the
		/// batch job lists, the source sequence list, the destinations and Application, is not
		/// copied.
		/// </summary>
		public virtual object Clone()
		{
			IJobOptions jobOptions = CreateJobOptions();
			jobOptions.Initialize(this.ToString());
			jobOptions.BatchClone = this.BatchClone;
			jobOptions.SectionClone = this.SectionClone;
			if (null != ExclusiveLeaves)
			{
				// ArrayList.Clone copies the list but shares its items.
				jobOptions.ExclusiveLeaves = (ArrayList)ExclusiveLeaves.Clone();
			}

			return jobOptions;
		}

		#endregion

		#region MultipleValue Dictionary
		/// <summary>
		/// Flat view of the root's direct children that carry a non-empty value attribute, keyed by
		/// element name; containers such as CustomAttributes and DataSetProperty are skipped unless
		/// they have their own value attribute. Two such children with the same name make
		/// Hashtable.Add throw ArgumentException.
		/// </summary>
		public virtual IDictionary Dictionary
		{
			get
			{
				Hashtable hs = new Hashtable();

				foreach (XmlNode node in _document.DocumentElement.ChildNodes)
				{
					if (StringHelper.IsNullOrEmpty(node.Name, true))
					{
						continue;
					}

					XmlAttribute attribute = node.Attributes[Value];

					if (attribute == null)
					{
						continue;
					}

					String valueString = attribute.Value;

					if (StringHelper.IsNullOrEmpty(valueString, true))
					{
						continue;
					}

					hs.Add(node.Name, valueString);
				}

				return hs;
			}
		}
		#endregion//end MultipleValue Dictionary

		#region Property

		/// <summary>
		/// Built lazily from the first direct DataSetProperty child. Without one, a fresh dataset
		/// gets a single Root key row. With one, the dataset is read from it and the root is the
		/// row named Root that has no parent.
		/// </summary>
		public IProperty Property
		{
			get
			{
				if (null == _property)
				{
					XmlNodeReader nodeReader = null;

					foreach (XmlNode node in _document.DocumentElement.ChildNodes)
					{
						if (node.Name == "DataSetProperty")
						{
							nodeReader = new XmlNodeReader(node);
							break;
						}
					}

					// A new dataset replaces _dsProperty on each attempt, and from then on
					// ToString writes it back into the document.
					_dsProperty = new DataSetProperty();

					if (null == nodeReader)
					{
						DataSetProperty.KeyRow keyRow = _dsProperty.Key.NewKeyRow();
						keyRow.Name = "Root";
						_dsProperty.Key.AddKeyRow(keyRow);

						_property = new JobProperty(keyRow);
					}
					else
					{
						_dsProperty.ReadXml(nodeReader);

						string filter = "ParentId IS NULL AND Name = 'Root'";
						DataRow[] foundRows = _dsProperty.Key.Select(filter);

						// With no Root row, _property stays null, so the getter returns null and
						// rebuilds the dataset on the next read.
						if (foundRows.Length != 0)
						{
							_property = new JobProperty((DataSetProperty.KeyRow) foundRows[0]);
						}
					}
				}

				return _property;
			}
		}
        #endregion

        #region Check Cinfiguration
        /// <summary>
        /// Reads an Option element's value by name, but only for names listed in Keys; any other
        /// key gives null. The key is placed inside the XPath text as it stands.
        /// </summary>
        public virtual string this[string key]
        {
            get
            {
                if ((Keys as ArrayList).Contains(key))
                {
                    // The // prefix matches JobOptions elements at any depth.
                    XmlNodeList nodes = XmlDocument.SelectNodes(string.Format("//JobOptions/Option[@name='{0}']", key));
                    if (nodes.Count > 0)
                    {
                        return nodes[0].Attributes[Value].Value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Collects the name attribute of every Option element under any JobOptions element once;
        /// the list is reused afterwards even if the document changes.
        /// </summary>
        public virtual ICollection Keys
        {
            get
            {
                if (_keyList == null)
                {
                    _keyList = new ArrayList();
                    XmlNodeList nodes = XmlDocument.SelectNodes("//JobOptions/Option");
                    foreach (XmlNode node in nodes)
                    {
                        _keyList.Add(node.Attributes["name"].Value);
                    }
                }

                return _keyList;
            }
        }
        #endregion

        /// <summary>
        /// Writes data as XML into a DMS folder and returns the generated file name, or null on any
        /// failure. The copy-folder name is looked up under the Copy Folder configuration to get a
        /// DMS path, which GetFolder resolves. The list goes to a local temp file, then a new DMS
        /// file named SectionClone(guid).xml is created, checked out and checked in from that temp
        /// file.
        /// </summary>
        public string CreateSectionCloneTempFile(string copyFolder, ArrayList data)
        {
            if (StringHelper.IsNullOrEmpty(copyFolder, true))
                return null;

            IConfig copyFolderConfig = this.ConfigService.GetConfig("Copy Folder", copyFolder);
            if (copyFolderConfig == null || StringHelper.IsNullOrEmpty(copyFolderConfig.StringValue, true))
                return null;

            DmsFolder folder = this.GetFolder(copyFolderConfig.StringValue);
            if (folder == null)
                return null;

            // GetRandomFileName does not create a file; FileMode.Create below does.
            string localTempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            localTempPath = System.IO.Path.ChangeExtension(localTempPath, "tmp");

            try
            {
                //Save data to local temp file
                using (System.IO.FileStream fs = new System.IO.FileStream(localTempPath,
                    System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    // A serialisation failure returns null from inside the using, the stream is
                    // closed and finally still deletes the partial file. Null data throws here and
                    // is caught below, which also gives null.
                    Boolean success = this.SaveAsXML(fs, data.GetType(), data);
                    if (!success)
                        return null;
                }

                //Write temp XML file to DMS
                string fileName = "SectionClone(" + Guid.NewGuid() + ").xml";
                using (LogTimerFactory.DMSTimer(Log, "CreateSectionCloneTempFile"))
                {
                    using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        DmsFile dmsFile = metaRepository.FolderCreateFile(folder, fileName, "xml", string.Empty, "1.0");
                        metaRepository.FileCheckOut(dmsFile);
                        // The content reaches the DMS only through this check-in from the temp
                        // path, so the temp file must survive until here and is deleted only in
                        // finally.
                        metaRepository.FileCheckInWithPath(dmsFile, localTempPath, "xml", NextVersion.NoCheckin);
                    }
                }

                return fileName;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("CreateSectionCloneTempFile threw exception: ", ex);
                return null;
            }
            finally
            {
                if (System.IO.File.Exists(localTempPath))
                {
                    System.IO.File.Delete(localTempPath);
                }
            }
        }

        /// <summary>
        /// Reverse of CreateSectionCloneTempFile: resolves the same copy folder, downloads
        /// dataFileName into a temp file and deserialises it as an ArrayList. Missing arguments, an
        /// unresolved folder, a missing DMS file or any exception give null. With deleteAfterLoad
        /// set and a parsed list, the DMS file is removed with all its versions; a failed delete is
        /// only logged at debug level and the list is still returned.
        /// </summary>
        public ArrayList GetSectionCloneData(string copyFolder, string dataFileName, Boolean deleteAfterLoad)
        {
            if (StringHelper.IsNullOrEmpty(copyFolder, true) || StringHelper.IsNullOrEmpty(dataFileName, true))
                return null;

            IConfig copyFolderConfig = this.ConfigService.GetConfig("Copy Folder", copyFolder);
            if (copyFolderConfig == null || StringHelper.IsNullOrEmpty(copyFolderConfig.StringValue, true))
                return null;

            DmsFolder folder = this.GetFolder(copyFolderConfig.StringValue);
            if (folder == null)
                return null;

            // GetTempFileName creates an empty file that the download fills; finally removes it on
            // every path.
            string localTempPath = System.IO.Path.GetTempFileName();

            try
            {
                using (LogTimerFactory.DMSTimer(Log, "GetSectionCloneData"))
                {
                    using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        DmsFile dmsFile = metaRepository.FolderGetDmsFileFromPath(folder, dataFileName, "xml");
                        if (dmsFile == null)
                            return null;
                        metaRepository.FileGetFileWithContentType(dmsFile, "xml", localTempPath,
                            metaRepository.FileGetChecksumNoContentype(dmsFile));

                        using (System.IO.FileStream fs = new System.IO.FileStream(localTempPath, System.IO.FileMode.Open))
                        {
                            ArrayList result = this.LoadFromXML(fs, typeof(ArrayList)) as ArrayList;
                            // A null result from bad or empty XML skips deletion, so the DMS file
                            // is kept.
                            if (result != null)
                            {
                                if (deleteAfterLoad)
                                {
                                    try
                                    {
                                        metaRepository.VolumeDeleteWithAllVersion(folder.Volume, dmsFile, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Debug("GetSectionCloneData::VolumeDeleteWithAllVersion", ex);
                                    }
                                }
                            }
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetSectionCloneData threw exception: ", ex);
                return null;
            }
            finally
            {
                if (System.IO.File.Exists(localTempPath))
                {
                    System.IO.File.Delete(localTempPath);
                }
            }
        }

        /// <summary>
        /// Lists the enabled validation checks in a fixed order of 17. Each defaults to true, so a
        /// document without these elements returns all 17. DeleteExtraFiles, BypassValidationFail,
        /// OptimizePdf, VerifySpl and ValidateElneren are not included.
        /// </summary>
        public IEnumerable<Names> GetSelectedOptions()
        {
            List<Names> names = new List<Names>();

            if (this.VerifyWithDtd) names.Add(Names.VerifyWithDtd);
            if (this.CheckChecksum) names.Add(Names.CheckChecksum);
            if (this.CheckMissingFiles) names.Add(Names.CheckMissingFiles);
            if (this.CheckExtraFiles) names.Add(Names.CheckExtraFiles);
            if (this.VerifyElneren) names.Add(Names.VerifyElneren);
            if (this.Verifypdf) names.Add(Names.Verifypdf);
            if (this.CheckNameConvention) names.Add(Names.CheckNameConvention);
            if (this.CheckFilePathLength) names.Add(Names.CheckFilePathLength);
            if (this.CheckFileSize) names.Add(Names.CheckFileSize);
            if (this.VerifyLeaf) names.Add(Names.VerifyLeaf);
            if (this.VerifyTitle) names.Add(Names.VerifyTitle);
            if (this.VerifySequence) names.Add(Names.VerifySequence);
            if (this.VerifyApplication) names.Add(Names.VerifyApplication);
            if (this.VerifySecurity) names.Add(Names.VerifySecurity);
            if (this.ValidateLinks) names.Add(Names.ValidateLinks);
            if (this.AdditionalValidation) names.Add(Names.AdditionalValidation);
            if (this.ValidationReport) names.Add(Names.ValidationReport);

            return names;
        }

        /// <summary>
        /// Turns a full DMS path into a folder. The repository splits the path into driver, volume
        /// and object name; the driver maps to a service endpoint, from which the volume is loaded.
        /// After LoginProcedure succeeds, the part of the path after the volume name goes to
        /// VolumeCreateFolderCascade, whose folder is returned. Any failed step or exception
        /// returns null.
        /// </summary>
        private DmsFolder GetFolder(string fullPath)
        {
            try
            {
                string driver = null;
                string volume = null;
                bool b = false;
                using (LogTimerFactory.DMSTimer(Log, "GetFolder"))
                {
                    using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        string objectName = null;
                        b = metaRepository.SplitFullName(fullPath, out driver, out volume, out objectName);
                    }
                }
                if (b)
                {
                    string serviceEndpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driver);
                    DmsVolume dmsVolume = ServiceHelper.DmsManager.GetVolume(serviceEndpoint, volume);
                    if (dmsVolume == null)
                        return null;
                    if (ServiceHelper.DmsManager.LoginProcedure(dmsVolume, fullPath))
                    {
                        using (LogTimerFactory.DMSTimer(Log, "GetFolder"))
                        {
                            using (IDmsMetaRepository metaRepository = ServiceHelper.GetDmsMetaRepository())
                            {
                                // Case-insensitive search for the volume name; the remainder
                                // starts right after its first occurrence. Example: with a
                                // four-letter volume name found at index 5, the substring starts
                                // at index 9.
                                int pos = fullPath.ToLower().IndexOf(dmsVolume.Name.ToLower());
                                return metaRepository.VolumeCreateFolderCascade(dmsVolume, fullPath.Substring(pos + dmsVolume.Name.Length),
                                    true, string.Empty);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("GetFolder threw exception: ", ex);
            }

            return null;
        }

        /// <summary>
        /// Serialises o as type t into the stream; any exception is logged at debug level and
        /// reported as false.
        /// </summary>
        private Boolean SaveAsXML(System.IO.Stream s, Type t, object o)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(t);
                xmlSerializer.Serialize(s, o);
                return true;
            }
            catch (Exception ex)
            {
                Log.Debug("SaveAsXML", ex);
                return false;
            }
        }

        /// <summary>
        /// Deserialises one object of type t, returning null on any exception, which callers treat
        /// as no data.
        /// </summary>
        private Object LoadFromXML(System.IO.Stream s, Type t)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(t);
                return xmlSerializer.Deserialize(s);
            }
            catch (Exception ex)
            {
                Log.Debug("LoadFromXML", ex);
                return null;
            }
        }

        #endregion

        #region IJobOptions Members

        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Held only in memory, like GrantedApplications: neither is part of the XML or copied by
        /// Clone.
        /// </summary>
        public IEctdApplication Application { get; set; }

        public object GrantedApplications { get; set; }


        /// <summary>
        /// Auto-property, not stored in the XML.
        /// </summary>
        public virtual string ClusterName { get; set; }

        /// <summary>
        /// The profile options are virtual string options with the usual rules: null when absent,
        /// and deleted by assigning null.
        /// </summary>
        public virtual string ProfileRegion
        {
            get { return this.GetStringValue(Names.ProfileRegion); }
            set { this.SetValue(Names.ProfileRegion, value); }
        }
        public virtual string ProfileVersion
        {
            get { return this.GetStringValue(Names.ProfileVersion); }
            set { this.SetValue(Names.ProfileVersion, value); }
        }
        public virtual string ProfileId
        {
            get { return this.GetStringValue(Names.ProfileId); }
            set { this.SetValue(Names.ProfileId, value); }
        }
        public virtual string ProfileXmlId
        {
            get { return this.GetStringValue(Names.ProfileXmlId); }
            set { this.SetValue(Names.ProfileXmlId, value); }
        }

        /// <summary>
        /// Same merge rules and encoded-name behaviour as CustomAttributes, under a ValidateDataset
        /// element; assigning null or an empty dictionary removes it.
        /// </summary>
        public virtual IDictionary ValidateDataset
        {
            get
            {
                Hashtable ht = new Hashtable();
                XmlNodeList nodeList = XmlDocument.GetElementsByTagName(Names.ValidateDataset.ToString());

                if (nodeList.Count > 0)
                {
                    XmlElement node = (XmlElement)nodeList[0];

                    foreach (XmlElement child in node.ChildNodes)
                    {
                        if (ht.Contains(child.Name))
                        {
                            continue;
                        }

                        ht.Add(child.Name, child.GetAttribute(Value));
                    }
                }

                return ht;
            }
            set
            {
                if (null == value || 0 == value.Count)
                {
                    this.DeleteValue(Names.ValidateDataset);
                }
                else
                {
                    string name = Names.ValidateDataset.ToString();
                    XmlNodeList nodeList = XmlDocument.GetElementsByTagName(name);
                    XmlElement node = null;
                    if (nodeList.Count > 0)
                    {
                        node = (XmlElement)nodeList[0];
                    }
                    else
                    {
                        node = XmlDocument.CreateElement(name);
                        XmlNode newNode = XmlDocument.DocumentElement.AppendChild(node);
                    }

                    foreach (DictionaryEntry entry in value)
                    {
                        string attributeName = XmlConvert.EncodeLocalName(Convert.ToString(entry.Key));

                        XmlNodeList nodeList2 = node.GetElementsByTagName(attributeName);
                        XmlElement child = null;
                        if (nodeList2.Count > 0)
                        {
                            child = (XmlElement)nodeList2[0];
                        }
                        else
                        {
                            XmlElement newChild = XmlDocument.CreateElement(attributeName);
                            child = (XmlElement)node.AppendChild(newChild);
                        }

                        child.SetAttribute(Value, Convert.ToString(entry.Value));
                    }
                }
            }
        }

        public virtual string NodeType
        {
            get { return this.GetStringValue(Names.NodeType); }
            set { this.SetValue(Names.NodeType, value); }
        }

        public virtual string SelectedNode
        {
            get { return this.GetStringValue(Names.SelectedNode); }
            set { this.SetValue(Names.SelectedNode, value); }
        }
		
		public virtual string SelectedNodePath
        {
            get { return this.GetStringValue(Names.SelectedNodePath); }
            set { this.SetValue(Names.SelectedNodePath, value); }
        }


        public virtual bool SupportLanguage
        {
            get { return GetBooleanValue(Names.SupportLanguage, false); }
            set { SetValue(Names.SupportLanguage, value); }
        }

		public virtual bool SendEmailNotification
        {
            get { return GetBooleanValue(Names.SendEmailNotification, false); }
            set { SetValue(Names.SendEmailNotification, value); }
        }

        /// <summary>
        /// A semicolon-joined list held in one option. An absent element reads as a single empty
        /// string rather than an empty sequence, and a path containing a semicolon comes back split
        /// in two. Assigning an empty sequence stores an empty value instead of deleting the
        /// element.
        /// </summary>
        public IEnumerable<string> FilePaths
        {
            get
            {
                var filePaths = GetValue(Names.FilePaths, "");
                return filePaths.ToString().Split(';');
            }
            set
            {
                var filePaths =  String.Join(";", value);
                SetValue(Names.FilePaths, filePaths);
            }

        }

        /// <summary>
        /// Builds one JObject with capitalised keys for every FilePath element found anywhere in
        /// the document; missing attributes read as empty strings. The result is returned as an
        /// array.
        /// </summary>
        public IEnumerable<dynamic> ValidateFilePaths
        {
            get
            {


                List<dynamic> retval = new List<dynamic>();
                XmlNodeList currentNodes = _document.GetElementsByTagName(Names.FilePath.ToString());
                foreach (dynamic filePathNode in currentNodes)
                {                    
                    JObject newnode = new JObject()
                    {
                        ["FullPath"] = filePathNode.GetAttribute(FullPath),
                        ["ContextOfUse"] = filePathNode.GetAttribute(ContextOfUse),
                        ["DocumentType"] = filePathNode.GetAttribute(DocumentType)
                    };
                    retval.Add(newnode);
                }
                return retval.ToArray();
            }
            set
            {
                // A null assignment leaves the document unchanged and does not clear existing
                // entries.
                if (null != value)
                {
                    string name = Names.ValidateFilePaths.ToString();
                    XmlNodeList nodeList = _document.GetElementsByTagName(name);
                    XmlElement node = null;
                    if (nodeList.Count > 0)
                    {
                        node = (XmlElement)nodeList[0];
                    }
                    else
                    {
                        node = _document.CreateElement(name);
                        XmlNode newNode = _document.DocumentElement.AppendChild(node);
                    }

                    // Every assignment appends new FilePath children and never clears the old
                    // ones, so repeated sets add up. Each item is read with the lowercase keys
                    // contextOfUse, documentType and fullPath, or else with the capitalised keys
                    // that the getter writes.
                    foreach (dynamic validateNode in value)
                    {
                        string attributeName = Names.FilePath.ToString();
                        // Each item must be a JObject; anything else makes this cast throw.
                        dynamic xmlValue = (JObject)validateNode;

                        XmlElement newChild = _document.CreateElement(attributeName);
                        XmlElement child = (XmlElement)node.AppendChild(newChild);
                        child.SetAttribute(ContextOfUse, Convert.ToString(xmlValue[ContextOfUse] ?? xmlValue["ContextOfUse"]));
                        child.SetAttribute(DocumentType, Convert.ToString(xmlValue[DocumentType] ?? xmlValue["DocumentType"]));
                        child.SetAttribute(FullPath, Convert.ToString(xmlValue[FullPath] ?? xmlValue["FullPath"]));
                    }
                }
            }
        }

        public string OriginalDestination
        {
            get => _originalDestination;
            set => _originalDestination = value;
        }

        public string ReportDestination
        {
            get => _reportDestination;
            set => _reportDestination = value;
        }

        public bool ExcludePdfBinaries
        {
            get { return this.GetBooleanValue(Names.ExcludePdfBinaries, false); }
            set { this.SetValue(Names.ExcludePdfBinaries, value); }
        }

		/// <summary>
		/// Read as Int64 with default 0. IsNull never treats a long as unset, so any assigned
		/// value, including long.MaxValue, is stored.
		/// </summary>
		public virtual long LeafID
		{
			get { return this.GetInt64Value(Names.LeafID, 0); }
			set { this.SetValue(Names.LeafID, value); }
		}

		public bool IsCloneMultipleNormalSequence
		{
			get { return this.GetBooleanValue(Names.IsCloneMultipleNormalSequence, false); }
			set { this.SetValue(Names.IsCloneMultipleNormalSequence, value); }
		}

		/// <summary>
		/// Same shape as CustomAttributes, but returned as an OrderedDictionary, so entries keep
		/// the document order of the child elements and the first of a repeated name wins.
		/// Assigning merges the same way, and null or empty removes the element.
		/// </summary>
		public virtual OrderedDictionary MultipleSequences 
		{ 
			get
			{
				OrderedDictionary ht = new OrderedDictionary();
				XmlNodeList nodeList = XmlDocument.GetElementsByTagName(Names.MultipleSequences.ToString());

				if (nodeList.Count > 0)
				{
					XmlElement node = (XmlElement)nodeList[0];

					foreach (XmlElement child in node.ChildNodes)
					{
						if (ht.Contains(child.Name))
						{
							continue;
						}

						ht.Add(child.Name, child.GetAttribute(Value));
					}
				}

				return ht;
			}
			set
			{
				if (null == value || 0 == value.Count)
				{
					this.DeleteValue(Names.MultipleSequences);
				}
				else
				{
					string name = Names.MultipleSequences.ToString();
					XmlNodeList nodeList = XmlDocument.GetElementsByTagName(name);
					XmlElement node = null;
					if (nodeList.Count > 0)
					{
						node = (XmlElement)nodeList[0];
					}
					else
					{
						node = XmlDocument.CreateElement(name);
						XmlNode newNode = XmlDocument.DocumentElement.AppendChild(node);
					}

					foreach (DictionaryEntry entry in value)
					{
						string attributeName = XmlConvert.EncodeLocalName(Convert.ToString(entry.Key));

						XmlNodeList nodeList2 = node.GetElementsByTagName(attributeName);
						XmlElement child = null;
						if (nodeList2.Count > 0)
						{
							child = (XmlElement)nodeList2[0];
						}
						else
						{
							XmlElement newChild = XmlDocument.CreateElement(attributeName);
							child = (XmlElement)node.AppendChild(newChild);
						}

						child.SetAttribute(Value, Convert.ToString(entry.Value));
					}
				}
			}
		}
		#endregion
	}
}
