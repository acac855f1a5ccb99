/*
 * Builds one volume of a volumized publication into a single merged PDF. Initialize must run
 * first: it creates the lookup tables, resolves the target volume and turns job and publication
 * options into fields such as paper size, plex, printer unit, versioning, link zoom and an
 * optional printer job ticket. Publish then runs fixed steps in order. CreateMap walks the
 * flattened outline, chains a page counter through the nodes it keeps and records this volume's
 * node IDs in _volumeNodeList. MergeProcedure merges those nodes into _pdfDoc by node type, and
 * the later steps work on that merged document.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using MSWord = VELTATIA.TRS.Common.Office.Interface.Word;

using ENUM = VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using IDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
	public partial class VolumizedPublisher : Publisher
	{
        /// <summary>
        /// Per-instance log4net logger for debug and error detail, used alongside the job-level
        /// _logWriter.
        /// </summary>
        private log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VolumizedPublisher));

        #region "Task Constructor Properties"

        /// <summary>
        /// Factories filled by Unity property injection; CreatePdfText is invoked once per merged
        /// node in MergeProcedure, and each result is released in that loop's finally block.
        /// </summary>
        [Dependency]
        public Func<IPublishHelper> GetPublishHelperService { get; set; }
        [Dependency]
        public Func<LM_HyperLinkCollection> CreateLM_HyperLinkCollection { get; set; }
        [Dependency]
        public Func<IText> CreatePdfText { get; set; }

        #endregion

        #region "Private Properties"

        private const int _annotPosRoundOffFactor = 1000;
		/// <summary>
		/// Stays None unless the ExcludeSpecialSheets option is present; CreateMap uses the
		/// exclusion to skip nodes.
		/// </summary>
		private ENUM.ExcludeSpecialSheets _ssExclude = ENUM.ExcludeSpecialSheets.None;
		/// <summary>
		/// Volume being published, found from the job's SubItemKey; CreateMap compares each node's
		/// volume ID against its ID to decide whether the node is merged or only counted.
		/// </summary>
		private IVolume _targetVol;
		private string _tempPath = string.Empty;

		#endregion

		#region "Protected Properties"

		protected int _iterationsBeforeMemoryRelease;
        protected IJobTicket _jobTicket;
		protected string _masterPageCacheFolder;

        /// <summary>
        /// Falls back to Simplex when the Plex option is absent or cannot be parsed.
        /// </summary>
        protected ENUM.PlexVersion _plexVersion = ENUM.PlexVersion.Simplex;

        /// <summary>
        /// Created and filled in MergeProcedure; Dispose closes it only if it was created.
        /// </summary>
        protected IDocument _pdfDoc;
        protected bool _scaleDown;
        protected bool _tabsOnly;
        protected int _tabsOnlyCounter;
        protected string _tempMemoryReleasePath;
        /// <summary>
        /// Node IDs (boxed longs) in outline order for nodes of the target volume; CreateMap fills
        /// it and removes nodes whose content fails, and MergeProcedure reads it.
        /// </summary>
        protected ArrayList _volumeNodeList;
        protected Hashtable _volumeOutputNameLookup;
        protected bool _wordTabs;
        private Process _process;

        #endregion

        #region Function: Create page counters and merge all files to one single PDF file

        #region "Publish Helper Methods"
        /// <summary>
        /// Must be called before Publish or OutputFolder, because those rely on the tables, _job,
        /// _targetVol and _logWriter set here. A missing SubItemKey becomes 0 through
        /// GetValueOrDefault before the volume lookup.
        /// </summary>
        public void Initialize(IPublication targetPub, VELTATIA.TRS.Job.Interface.IJob job)
		{
			// Create the hashtables for referencing volume nodes later
			_volumeOutputNameLookup = new Hashtable();
			_pageRotation = new Hashtable();
			_volumeNodeList = new ArrayList(); // contains all nodes needed for attachments
			_filePathLookup = new Hashtable();
			_fileIDLookup = new Hashtable();
			_masterPages = new Hashtable();
			_retrievedFiles = new Hashtable();
			_fileExtLookup = new Hashtable();
			_namedDestinationLookup = new Hashtable();
			// Build pub object info.

			_targetPub = targetPub;
			_pubOptions = _targetPub.PubOptions;
			_job = job;
			_tLog = GetTaskLogService(_job);
			_targetVol = (_targetPub.Volumes as VolumeCollection).GetVolume(_job.DataModel.SubItemKey.GetValueOrDefault());

			_tmpVolPath = GetTempFileNameForPubAgent();

			_logWriter = GetLogWriter(Log, _job);

			_invalidPathReplacementChar = RetrieveInvalidCharacterReplacementCharConfig();

			_iterationsBeforeMemoryRelease = RetrieveMemoryReleaseConfig(_targetVol);

			_logWriter.Write("Initializing Publisher Object", MessageSeverity.Debug);

			//Code maintained for backward compatibility
			if (string.Compare(_targetPub.PaperUnit, "cm", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// metric unit
				_logWriter.Write("Metric unit", MessageSeverity.Debug);
				// Width in points scaled by 10000. For example, 21 cm gives 21 / 2.54 = 8.2677 in,
				// then 82677 after the scale, then 82677 * 72 = 5,952,744.
				_paperWidth = (Convert.ToInt32((_targetPub.PaperWidth / 2.54) * 10000)) * 72;
				_paperHeight = (Convert.ToInt32((_targetPub.PaperHeight / 2.54) * 10000)) * 72;
				//The multiplication with 10 : this si to obtain dimensions in millimeter. previously (PaperHeigt/1000) which is wrong
				_paperWidthinMM = (Convert.ToInt32(Math.Round(_targetPub.PaperWidth * 10)));
				_paperHeightinMM = (Convert.ToInt32(Math.Round(_targetPub.PaperHeight * 10)));
			}
			else
			{
				//American unit
				_logWriter.Write("American unit", MessageSeverity.Debug);
				// Inches go straight to scaled points, so 8.5 in gives 85000 * 72 = 6,120,000.
				_paperWidth = (Convert.ToInt32(_targetPub.PaperWidth * 10000)) * 72;
				_paperHeight = (Convert.ToInt32(_targetPub.PaperHeight * 10000)) * 72;
				//The multiplication with 25.4 which is 1 inch = 25.4 mm : this is to obtain dimensions in millimeter. previously (PaperHeigt/1000) which is wrong
				_paperWidthinMM = (Convert.ToInt32(Math.Round(_targetPub.PaperWidth * 25.4)));
				_paperHeightinMM = (Convert.ToInt32(Math.Round(_targetPub.PaperHeight * 25.4)));
			}

			if (_job.PubOptions["ExcludeSpecialSheets"] != null)
			{
				// Enum.Parse is case-sensitive here and throws on an unknown name, so a bad
				// ExcludeSpecialSheets value stops Initialize; Plex below is caught instead.
				_ssExclude = (ENUM.ExcludeSpecialSheets)Enum.Parse(typeof(ENUM.ExcludeSpecialSheets), _job.PubOptions["ExcludeSpecialSheets"]);
			}

			if (_job.PubOptions["Plex"] != null)
			{
				try
				{
                    _plexVersion = (ENUM.PlexVersion)Enum.Parse(typeof(ENUM.PlexVersion), _job.PubOptions["Plex"]);
				}
				catch (Exception e)
				{
					Log.Debug("Invalid Plex option, defaulting to Simplex", e);
                    _plexVersion = ENUM.PlexVersion.Simplex;
				}
			}

			//Default PrinterUnit to "mm" if the Public option is not specified
			if (_job.PubOptions["PrinterUnit"] != null)
			{
				// Only "inch", compared without case, selects inches; any other value, like a
				// missing option, gives "mm".
				if (string.Compare(_job.PubOptions["PrinterUnit"], "inch", ignoreCase: true) == 0)
				{
					_printerUnit = "inch";
				}
				else
				{
					//Default
					_printerUnit = "mm";
				}
			}
			else
			{
				_printerUnit = "mm";
			}

			if (_job.PubOptions["DMSDocumentType"] != null)
			{
				_documentType = _job.PubOptions["DMSDocumentType"];
			}

			if (_job.PubOptions["Version"] != null)
			{
				// "major" and "same" are matched after lowercasing, and any other value gives
				// NextMinor; when the option is absent, _version keeps whatever value it already
				// had.
				switch (_job.PubOptions["Version"].ToLower())
				{
					case "major":
						_version = NextVersion.AsMajor;
						break;
					case "same":
						_version = NextVersion.Replaced;
						break;
					default:
						_version = NextVersion.NextMinor;
						break;
				}
			}

			if (_job.PubOptions["AttributeMapping"] != null)
			{
				// Becomes true only for "true" in any case; any other value sets false, and an
				// absent option leaves the field unchanged.
				_attributeMapping = string.Compare(_job.PubOptions["AttributeMapping"], "true", StringComparison.OrdinalIgnoreCase) == 0;
			}

			if (_job.PubOptions["Printer"] != null)
			{
				string printer = _job.PubOptions["Printer"];
				// Every printer other than Standard PostScript triggers a reflection search for a
				// job ticket implementation in the named assembly beside the executing one.
				if (string.Compare(printer, "Standard PostScript", StringComparison.OrdinalIgnoreCase) != 0)
				{
					// CodeBase is a file URI; UriBuilder plus UnescapeDataString turn it into a
					// local path, so that escaped characters such as %20 in folder names resolve.
					string pubpath = Assembly.GetExecutingAssembly().CodeBase;
					UriBuilder uri = new UriBuilder(pubpath);
					string currentFolder = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
					string commOfficeCore = Path.Combine(currentFolder, "VELTATIA.TRS.Pub.Region.Core.Base.Logic.dll");
					if (File.Exists(commOfficeCore))
					{
						Assembly assembly = Assembly.LoadFrom(commOfficeCore);
						foreach (Type classType in assembly.GetTypes())
						{
							// The interface is matched by its full type name, and CreateInstance
							// needs a public parameterless constructor; the first class whose
							// Printers list contains the printer wins.
							if (classType.IsClass && classType.GetInterface(Convert.ToString(typeof(IJobTicket))) != null)
							{
								IJobTicket theClass = assembly.CreateInstance(classType.FullName, false) as IJobTicket;
								if (theClass != null && theClass.Printers.Contains(printer))
								{
									// The ticket is kept even if the reset below fails, because
									// the assignment comes first and reset errors are only logged.
									_jobTicket = theClass;
									try
									{
										// An XPIF 1.0 processor receives the volume name plus
										// ".pdf" as the job name; other processors receive
										// "Publication:Volume".
										if (_jobTicket.Processor == "XPIF 1.0")
										{
											_jobTicket.ResetJobTicket(_targetVol.Name + ".pdf", _paperWidthinMM, _paperHeightinMM, _plexVersion, _printerUnit, _job);
										}
										else
										{
											_jobTicket.ResetJobTicket(_targetPub.Name + ":" + _targetVol.Name, _paperWidthinMM, _paperHeightinMM, _plexVersion, _printerUnit, _job);
										}
									}
									catch (Exception ex)
									{
										string message = string.Format("Job ticket could not be reset. Exception Message: {0}. \n Stack Trace: {1}", ex.Message, ex.StackTrace);
										_logWriter.Write(message, MessageSeverity.Error, "Job ticket could not be reset. Please check the log for details.");
									}

									// Stops the type scan after the first matching printer.
									break;
								}
							}
						}
					}
					else
					{
						// A missing assembly only warns, and publishing goes on without a job
						// ticket.
						_logWriter.Write("Could not find job ticket assembly. Printer-specific job ticket will not be performed.", MessageSeverity.Warning, "Could not find job ticket assembly. Printer-specific job ticket will not be performed.");
					}
				}
			}

			if (_job.PubOptions["TabsInWord"] != null)
			{
				_wordTabs = string.Compare(_job.PubOptions["TabsInWord"], "true", StringComparison.OrdinalIgnoreCase) == 0;
			}

			if (_job.PubOptions["TabsOnly"] != null)
			{
				_tabsOnly = string.Compare(_job.PubOptions["TabsOnly"], "true", StringComparison.OrdinalIgnoreCase) == 0;
			}

			// 10000 is the zoom for the fit modes; XYZ with 0 keeps the viewer's current zoom,
			// following the PDF destination rules.
			_linkZoom = 10000;
			switch (_pubOptions.PdfLinkMagnification)
			{
				case "Fit Page":
					_linkFitType = "Fit";
					break;
				case "Fit Width":
					_linkFitType = "FitH";
					break;
				case "Fit Visible":
					_linkFitType = "FitBH";
					break;
				case "Inherit Zoom":
					_linkFitType = "XYZ";
					_linkZoom = 0;
					break;
				case "Default":
					_linkFitType = "XYZ";
					_linkZoom = 0;
					break;
				default: //100%, 75%, 50%, etc.
					_linkFitType = "XYZ";
					// Percent choices are scaled by 100, so a ConvertPercentage result of 75 gives
					// 7500, matching the 10000 used for full size.
					_linkZoom = ConvertPercentage(_pubOptions.PdfLinkMagnification) * 100;
					break;
			}

			_scaleDown = _pubOptions.ScaleDown;

			string msg = string.Format("Job initialized for Publication {0} and Volume {1}", _targetPub.Name, _targetVol.Name);
			_logWriter.Write(msg, MessageSeverity.Information, msg);
			msg = string.Format("Output Paper width: {0}, height: {1}", _paperWidth, _paperHeight);
			_logWriter.Write(msg, MessageSeverity.Information, msg);

			_tempMemoryReleasePath = GetTempFileNameForPubAgent();

			ConfigRetrievalHelper configRetHelper = new ConfigRetrievalHelper();
			_doNotUseFontCache = configRetHelper.GetBooleanConfig("DoNotUseFontCache", false);

			PageCounterSingleton.Initialize();
		}

		/// <summary>
		/// Resolves lazily and caches the first non-null result; the volume's location takes
		/// precedence over the publication's. If neither is set it returns null without caching, so
		/// each later access tries again.
		/// </summary>
		public override DmsFolder OutputFolder
		{
			get
			{
				// Obtained on every access, including when the cached folder is returned.
				PubDmsHelper pubDmsHelper = GetPubDmsHelper();

				if (_outputFolder != null)
				{
					return _outputFolder;
				}

				if (_targetVol != null && _targetVol.OutputLocation != null && _targetVol.OutputLocation.Length > 0)
				{
					_outputFolder = pubDmsHelper.GetUserMappingDmsFolder(_job, _targetVol.OutputLocation);
				}
				else if (_targetPub != null && _targetPub.OutPutLocation != null && _targetPub.OutPutLocation.Length > 0)
				{
					_outputFolder = pubDmsHelper.GetUserMappingDmsFolder(_job, _targetPub.OutPutLocation);
				}

				return _outputFolder;
			}
		}

		#endregion
		#region "Publish Process Methods"

		/// <summary>
		/// Releases the base resources first, then the merged PDF if MergeProcedure opened one.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (_pdfDoc != null)
			{
				CloseAndReleasePdfDocument(ref _pdfDoc);
			}
		}

		/// <summary>
		/// Steps must stay in this order: validation needs OutputFolder, merging needs the map and
		/// lookups from CreateMap, and saving needs the merged and reconciled document. Returns
		/// true only when every step completes; any exception propagates.
		/// </summary>
		public override bool Publish()
		{
			try
			{
				string logMsg = "Starting publish job for job with ID {0}, publication {1} with id {2} and volume {3} with id {4}.";

				logMsg = String.Format(logMsg, this._job.ID, this._targetPub.Name, this._targetPub.ID, this._targetVol.Name, _targetVol.ID);
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);

				logMsg = "Deleting all temporary files from old jobs.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);
				DeleteOldTemps();

				logMsg = "Old temp files removed.  Validating publication settings.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);
				ValidatePublicationSettings();

				logMsg = "Publication settings validated. Beginning publication node mapping.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);
				CreateMap();

				logMsg = "Publication mapped.  Beginning volume construction.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);

				MergeProcedure();

				logMsg = "Volumes constructed.  Beginning volume reconciliation.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);

				PostMergeProcedure();

				logMsg = "Volumes reconciled.  Producting volume postscript.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);
				ProducePostScript();

				logMsg = "Postscript produced (if specified).  Saving finished volume and postscript files to output location.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);

				Save();

				logMsg = "Volume saved.  Running Post-Publishing Processes.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);
				RunPostPubProcesses();

				logMsg = "Post-Publishing Processes ran. Publish job successful.";
				_logWriter.Write(logMsg, MessageSeverity.Information, logMsg);

				return true;
			}
			catch (Exception e)
			{
                throw e;
			}
		}
		private void ValidatePublicationSettings()
		{
			string msg;

			// Any exception in this check, including the PubException thrown inside it, is caught
			// here, logged with the generic message and replaced by a parameterless PubException.
			try
			{
                if (OutputFolder == null)
                {
                    msg = "Output location is not specified or the user does not have access to the output folder.";
                    _logWriter.Write(msg, MessageSeverity.Error, msg);

                    throw new PubException(msg);
                }
            }
			catch (Exception e)
			{
				msg = "An error occurred while retrieving the output location.  This could be caused if insufficient permissions were preset for accessing the folder, or if the connection to the DMS agent was lost.";
                _logWriter.Write(msg, e, MessageSeverity.Error, msg + " Please check the log for more details on the exception.");
                
                throw new PubException();
            }

			// Only volumized publications can be published here.
			if (!_targetPub.IsVolumized)
			{
				msg = "Target volume is not volumized.";
				_logWriter.Write(msg, MessageSeverity.Error, msg);
                throw new PubException(msg);
            }

			// The five-module check applies only to Plain_PDF output; any other count only
			// produces a warning and never stops the job.
			if (_targetPub.PubOptions.OutputType != OutputType.Plain_PDF)
			{
				return; // No need to check for 5 modules since we don't have to worry about the AccuHit stuff.
			}

			int modulenodecount = _targetPub.ModuleNodeCount;

			if (modulenodecount == 5)
			{
				return; // No warning needed.
			}

			msg = modulenodecount > 5
				? "Publication contains more than 5 top level outline nodes.  Since Publisher recognizes the top-level outline nodes as modules, any outline nodes past module 5 will be considered part of module 5."
				: "Publication contains less than 5 top level outline nodes.  Since Publisher recognizes the top-level outline nodes as modules, this could cause issues when utilizing publication variables such as {MN}(Module Number) or {MT}(Module Title).  If this is the case, please add placeholder nodes for the missing modules.";

			_logWriter.Write(msg, MessageSeverity.Warning, msg);
		}

		/// <summary>
		/// Every node in outline order gets a page counter unless it is excluded, a placeholder or
		/// not an IPubNode. Each counter is created from the previous one, so numbering carries
		/// across nodes, including those in other volumes. Only nodes of the target volume go into
		/// _volumeNodeList.
		/// </summary>
		private void CreateMap()
		{
			string msg = "Creating Mapping for Publication Nodes";
			_logWriter.Write(msg, MessageSeverity.Information, msg);

			_counterMap = new PageCounterMap(); // Create a page map
			_nodeList = (_targetPub.RootNode as IOutlineNode).GetFlatNodes();
			bool hasDocsOrTables = false;
			bool tabsInCurrentVol = false;
			bool tabTemplateFound = false;
			long currVolID = -1;
			IPageCounter counter = PageCounter;

			// Entries that are not IPubNode are skipped without logging.
			for (int i = 0; i < _nodeList.Count; ++i)
			{
				IPubNode node = _nodeList[i] as IPubNode;
				if (node == null)
				{
					continue;
				}

				msg = "Processing node '{0}' for mapping creation";
				msg = String.Format(msg, node.Name);
				_logWriter.Write(msg, MessageSeverity.Information, null);

				if (SheetTypeIsExcludedForNode(node.NodeType))
				{
					continue;
				}

				if (node is IPlaceholderNode) //placeholder node has no content, nothing to go on the page count
				{
					msg = String.Format("Placeholder node '{0}' is not associated to any content.  This node will be skipped during the publish process.", node.Name);
					_logWriter.Write(msg, MessageSeverity.Warning, msg);
				}
				else
				{
					// Returns the volume the walk is now in, which decides below whether this node
					// is merged or only counted.
					currVolID = UpdatePageCountersForNode(node, currVolID);

					counter = counter.CreatePageCounter(node, _counterMap, _job);

					_counterMap.Add(node.ID, counter);

					// Nodes outside the target volume are only counted, so page numbers in this
					// volume continue on from earlier volumes.
					if (currVolID != _targetVol.ID)
					{
						//just increment page counter to count pages that are not contained in volume
						SetContentType(counter);
						try
						{
							// A stored page count of 0 with an attached document means the file
							// must be opened to count its pages; a failure there is logged and
							// counting continues.
							if ((counter.PubNode.PageCount == 0) && (counter.PubNode.GetDocument() != null))
							{
								try
								{
									if (Log.IsInfoEnabled) Log.Info("PageCount of the document = 0 so we open the file to get it.");
									this.RetreiveDocumentForCounter(counter);
								}
								catch (Exception ex)
								{
									if (Log.IsErrorEnabled) Log.Error("RetreiveDocumentForCounter", ex);
								}
							}

							counter.IncrementPage(_logWriter, false);
						}
						catch (COMException exception)
						{
							IPublishAgentUtilities utilities = GetPublishAgentUtilities();
							if (utilities.ProcessCOMException(exception, Log, _tLog, ENUM.PdfErrorMessageType.PageCountMessage,
								node))
							{
								_volumeNodeList.Remove(node.ID);
								_counterMap.Remove(node.ID);
							}
							else
							{
								throw new PubException();
							}
						}
					}
					else
					{
						// The tab template is checked once, at the first tab node in this volume;
						// without it the job fails.
						if (!tabTemplateFound && node.NodeType == Common.Data.Interface.Enums.NodeType.Tabs)
						{
							if (_targetPub.Tab == null || _targetPub.Tab.TabTemplate == null)
							{
								msg = "Tab template is not found for the publication.  Please set a tab template and republish.";
								_logWriter.Write(msg, MessageSeverity.Error, msg);
								throw new PubException();
							}
							tabTemplateFound = true;
						}

						// OutlinePdf nodes without an attachment are still counted but never
						// merged. In tabs-only mode only tab nodes join the list.
						if ((node.NodeType != NodeType.OutlinePdf) || node.IsOutlineWithAttachment())
						{
							if (!_tabsOnly)
							{
								_volumeNodeList.Add(node.ID);
							}
							else if (_tabsOnly && (node.NodeType == NodeType.Tabs))
							{
								_volumeNodeList.Add(node.ID);
								tabsInCurrentVol = true;
							}

							// Tabs and slips need no source file. Covers and outlines are
							// retrieved but do not count as content for the empty-volume check. A
							// failed retrieval drops the node before its pages are counted.
							if (
								(node.NodeType != NodeType.Tabs) &&
								(node.NodeType != NodeType.Slip))
							{
								if ((node.NodeType != NodeType.Cover) && (node.NodeType != NodeType.Outline))
								{
									hasDocsOrTables = true;
								}

								if (!RetreiveDocumentForCounter(counter))
								{
									_volumeNodeList.Remove(node.ID);
									_counterMap.Remove(node.ID);
									continue;
								}
							}
						}

						try
						{
							counter.IncrementPage(_logWriter, true);
						}
						catch (COMException exception)
						{
							IPublishAgentUtilities utilities = GetPublishAgentUtilities();
							if (utilities.ProcessCOMException(exception, Log, _tLog, ENUM.PdfErrorMessageType.PageCountMessage,
								node))
							{
								_volumeNodeList.Remove(node.ID);
								_counterMap.Remove(node.ID);
							}
							else
							{
								throw new PubException();
							}
						}
					}
				}
			}

			// A volume needs at least one document or table node, and a tabs-only job also needs a
			// tab node, otherwise publishing fails.
			if (!hasDocsOrTables)
			{
				msg = "This volume contains no Document/Table nodes.  Publisher is unable to publish an empty volume.  Failing publish job.";
				_logWriter.Write(msg, MessageSeverity.Error, msg);

				throw new PubException();
			}

			if (_tabsOnly && !tabsInCurrentVol)
			{
				msg = "This volume contains no tab nodes.  Publisher is unable to publish an empty volume.  Failing tab only publish job.";
				_logWriter.Write(msg, MessageSeverity.Error, msg);

				throw new PubException();
			}

			// Runs after the loop because the saved page count and file lookups depend on the
			// final counter map.
			PageCounter.SaveVolumePageCount();
			CreateFileLookupHashTables();
		}

		/// <summary>
		/// Tab state, the open PDF and the per-node text object live across the loop. The finally
		/// block runs Word tab processing, tab clean-up and the master page cache clear even when
		/// merging throws.
		/// </summary>
		private void MergeProcedure()
		{
			// Create the new merged file
			string msg = "Merging all files";
			_logWriter.Write(msg, MessageSeverity.Information, msg);

			int tabColorIndex = 0;
			ITabProcessor tabProcessor = null;
			try
			{
				// Check if this pub was made for tabs
				tabProcessor = CreateTabProcessor();
				// Open up blank document
				_pdfDoc = CreatePdfDocument();
				_pdfDoc.CreateNew();



				// Iterate through the arraylist  and process volume nodes
				msg = "Processing All Volume Nodes";
				_logWriter.Write(msg, MessageSeverity.Information, msg);

				// The loop walks a copy because COM failures remove IDs from _volumeNodeList while
				// it runs.
				ArrayList aux = new ArrayList(_volumeNodeList);

				foreach (long nodeId in aux)
				{
					IText pdfText = CreatePdfText();

					try
					{
						// A null counter means the node was dropped earlier, so it is skipped.
						IPageCounter counter = _counterMap[nodeId];
						if (counter == null)
						{
							continue;
						}


						try
						{
							switch (counter.PubNode.NodeType)
							{
								case NodeType.Cover:
								case NodeType.Outline:
									MergeCoverNode(counter, pdfText);
									break;
								case NodeType.Document:
								case NodeType.OutlinePdf:
									MergeDocumentNode(counter, pdfText);
									break;
								case NodeType.Table:
									MergeTableNode(counter);
									break;
								case NodeType.Slip:
									MergeSlipNode(counter);
									break;
								case NodeType.Tabs:
									// The tab processor and colour index are passed by ref, so tab
									// state and colour order carry from one tab node to the next.
									MergeTabNode(counter, pdfText, ref tabProcessor, ref tabColorIndex);
									break;
								// CreateMap never adds placeholder nodes, so this branch only
								// logs.
								case NodeType.Placeholder:
									Log.Debug("PLACEHOLDER NODE SHOULD NOT HAVE GOTTEN HERE!!!");
									break;
								default:
									Log.Debug("Node type was not added to merge procedure!!!");
									break;
							}
						}
						catch (COMException exception)
						{
							IPublishAgentUtilities utilities = GetPublishAgentUtilities();
							if (utilities.ProcessCOMException(exception, Log, _tLog, ENUM.PdfErrorMessageType.PageCountMessage,
								counter.PubNode))
							{
								_volumeNodeList.Remove(nodeId);
								_counterMap.Remove(nodeId);
							}
							else
							{
								throw new PubException();
							}
						}
					}
					finally
					{
						ReleasePdfText(ref pdfText);
					}
				}
			}
			finally
			{
				if (tabProcessor != null)
				{
					// Word tabs are produced from the tab processor after all nodes are merged; a
					// failure there only warns.
					if (_wordTabs)
					{
						try
						{
							ProcessWordTabs(tabProcessor);
						}
						catch (Exception ex)
						{
							msg = "Word tab processing failed, but the publish job will continue.";
							_logWriter.Write(msg, ex, MessageSeverity.Warning, msg);
						}
					}
					tabProcessor.CleanUp();
				}

				// Runs last, whether the merge succeeded or not.
				ClearMasterPageCache();
			}
		}
		#endregion
		#endregion
	}
}
