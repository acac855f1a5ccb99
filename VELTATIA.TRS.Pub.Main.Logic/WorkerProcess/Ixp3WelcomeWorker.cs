/*
 * Fills a publication's properties from an ixp3 XML document as a worker job. The utilities object
 * is created lazily from an injected factory, attached to this worker for the run and detached
 * afterwards. SetPubFromIxp3 reads the velvovo-publication root and imports renditions first. It
 * then sets sizes, folders, options, cross-reference settings, master, covers, tab, tables and
 * custom variables, checking for cancellation between stages. Most optional parts overwrite the
 * publication only when the document yields a value, so existing settings otherwise survive.
 */
namespace VELTATIA.TRS.Pub.Main.Logic.WorkerProcess
{
	using System;
	using System.Xml;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Core.Logic;
	using global::Unity;
	using VELTATIA.TRS.Pub.Main.Logic.WizardUtilities;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess;
	using VELTATIA.TRS.Common.Data.Interface.Enums;

	public class Ixp3WelcomeWorker : WorkerProcess
	{
		private Ixp3Utilities _ixp3Utilities;
		private XmlDocument _xmlDoc;        
		private IPublication _publication;

		[Dependency] public Func<Ixp3Utilities> CreateIxp3Utilities { get; set; }

		protected Ixp3Utilities Ixp3UtilitiesLogic
		{
			get
			{
				// Returns null when no factory is set, as after Dispose clears it; once created,
				// the same instance is reused for every later access.
				if (_ixp3Utilities == null && CreateIxp3Utilities != null)
				{
					_ixp3Utilities = CreateIxp3Utilities();
				}
				return _ixp3Utilities;
			}
		}

		public Ixp3WelcomeWorker(IPublication publication, XmlDocument xmlDoc)
		{
			Publication = publication;
			XmlDoc = xmlDoc;
		}

		public XmlDocument XmlDoc
		{
			get { return _xmlDoc; }
			set { _xmlDoc = value; }
		}

		public IPublication Publication
		{
			get { return _publication; }
			set { _publication = value; }
		}

		public override DatabaseTransactionType DatabaseTransactionType { get { return DatabaseTransactionType.SaveProperties; } }

		public override string WorkerName { get { return "Ixp3Welcome"; } }
		
		protected override WorkerProcessStatus DoWorkInternal()
		{
			// Binding this worker gives the utilities access to this job during SetPubFromIxp3;
			// the link is cleared again after a normal return.
			Ixp3UtilitiesLogic.WorkerProcess = this;

			SetPubFromIxp3();

			Ixp3UtilitiesLogic.WorkerProcess = null;
			return WorkerProcessStatus.Completed;
		}

		protected override void HandleError(Exception ex)
		{
			Logger.Error("There was an error intializing the publication from the ixp3 file.", ex);
		}

		private void SetPubFromIxp3()
		{
			XmlNode xmlPubVer = XmlDoc.SelectSingleNode("/velvovo-publication");

			// Without an velvovo-publication root the file is ignored silently and the job still
			// completes.
			if (xmlPubVer != null)
			{
				SetStatusMessage("Importing DMS Objects", MessageSeverity.Success);
				Ixp3UtilitiesLogic.InitRenditions(XmlDoc, Publication);
				SetStatusMessage("Setting Publication Properties based on Ixp3", MessageSeverity.Success);
				Ixp3Utilities temp = Ixp3UtilitiesLogic;
				// Both folder attributes go through SetOutputLocation. A missing attribute is
				// passed as null, since the XmlAttributeCollection indexer returns null for an
				// absent name.
				Publication.VolumeSize = temp.SetVolumeSize(xmlPubVer.Attributes["VolumeSize"]);
				Publication.OutPutLocation = temp.SetOutputLocation(xmlPubVer.Attributes["OutputFolder"]);
				Publication.TableLocation = temp.SetOutputLocation(xmlPubVer.Attributes["TableFolder"]);
				Publication.PaperSize = temp.SetPageSize(xmlPubVer);

				// The output type is kept across the options replacement below. The current value,
				// or FIRST_FILE when no options exist yet, is written back onto the options read
				// from OptionsXML, so a publication keeps its existing output type whatever
				// OptionsXML contains.
				OutputType outType = OutputType.FIRST_FILE;               
				if (Publication.PubOptions !=null )
				{
					outType = Publication.PubOptions.OutputType;
				}
				Publication.PubOptions = temp.SetPublicationOptions(XmlDoc.SelectSingleNode("/velvovo-publication/OptionsXML"));
				Publication.PubOptions.OutputType = outType;

				Publication.PrinterOptions = temp.SetPrinterOptions(XmlDoc.SelectSingleNode("/velvovo-publication/PrinterOptionsXML"));
				CheckCancellationFlag();                

				// Cross-reference font, format, pattern and margin are set only when a PubXref
				// element exists, and each missing attribute reaches its setter as null.
				if (XmlDoc.SelectSingleNode("/velvovo-publication/PubXref") != null)
				{
					Ixp3Utilities ix = Ixp3UtilitiesLogic;
					Publication.XrefFont = ix.SetXRefFont(XmlDoc.SelectSingleNode(@"/velvovo-publication/PubXref"));
					Publication.XrefFormatString = ix.SetXRefFormatString(XmlDoc.SelectSingleNode(@"/velvovo-publication/PubXref").Attributes["formatString"]);
					Publication.XrefPattern = ix.SetXRefPattern(XmlDoc.SelectSingleNode(@"/velvovo-publication/PubXref").Attributes["pattern"]);
					Publication.XrefMargin = ix.SetXRefMargin(XmlDoc.SelectSingleNode(@"/velvovo-publication/PubXref").Attributes["margin"]);
				}
				IMasterPage master = Ixp3UtilitiesLogic.ProcessMaster(XmlDoc);
				// A null result keeps the existing master page; the covers, node cover and tab
				// below follow the same rule.
				if (master != null) Publication.MasterPage = master;                
				CheckCancellationFlag();

				ICoverPage cover = Ixp3UtilitiesLogic.ProcessCover(XmlDoc);
				if (cover != null) Publication.CoverPage = cover;
				ICoverPage nodeCover = Ixp3UtilitiesLogic.ProcessNodeCover(XmlDoc);
				if (nodeCover != null) Publication.DefaultNodeCoverPage = nodeCover;
				CheckCancellationFlag();

				ITab tab = Ixp3UtilitiesLogic.ProcessTab(XmlDoc);
				if (tab != null) Publication.Tab = tab;
				CheckCancellationFlag();

				TableCollection tableCollection = Ixp3UtilitiesLogic.ProcessTables(XmlDoc, Publication);
				// An empty collection leaves the existing tables in place; only a non-empty one
				// replaces them.
				if (tableCollection.Count > 0) Publication.Tables = tableCollection;
				CheckCancellationFlag();

				// Custom variables are always replaced here, even when the CustomVariables element
				// is absent and the setter receives null.
				Publication.CustomVars = Ixp3UtilitiesLogic.SetCustomVariables(XmlDoc.SelectSingleNode("/velvovo-publication/CustomVariables"));
				SetCancellable(false, false);
				SetStatusMessage("Finished setting Publication Properties", MessageSeverity.Success);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			CreateIxp3Utilities = null;
			_xmlDoc = null;
		}
	}
}
