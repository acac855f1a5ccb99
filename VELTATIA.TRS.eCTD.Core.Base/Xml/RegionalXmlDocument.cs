using log4net;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Schema;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using File = VELTATIA.TRS.eCTD.Core.Base.Dms.File;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
	/// <summary>
	///  The regional xml document
	/// </summary>
	public class RegionalXmlDocument : XmlDocument, IRegionalXmlDocument
    {
		/// <summary>
		/// Server Region Dtd Object
		/// </summary>
		protected Common.Region.Core.Base.Interface.IServerRegionDtd _serverRegion;

		/// <summary>
		/// Create Sequence Number Collection
		/// </summary>
		[Dependency]
		public Func<Common.Data.Logic.SequenceNumberCollection> CreateSequenceNumberCollection { get; set; }

		/// <summary>
		/// Create File from DMS
		/// </summary>
		[Dependency]
		public Func<Dms.File> CreateFile { get; set; }

		/// <summary>
		/// Get ServerRegionDtd Object
		/// </summary>
		[Dependency]
		public Func<IServerRegionDtd> GetServerRegion { get; set; }

		/// <summary>
		/// The cached spl leaves
		/// </summary>
		private ILeafElement[] _splLeaves = null;

		/// <summary>
		/// The cached labeling leaves
		/// </summary>
		private LeafElement[] _labelingLeaves = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionalXmlDocument" /> class.
		/// </summary>
		[InjectionConstructor]
		public RegionalXmlDocument() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionalXmlDocument"/> class.
		/// </summary>
		/// <param name="xmlSubmission">IXmlSubmission Object</param>
		public RegionalXmlDocument(IXmlSubmission xmlSubmission)
			: base(xmlSubmission)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionalXmlDocument"/> class.
		/// </summary>
		/// <param name="xmlSubmission">IXmlSubmission Object</param>
		/// <param name="regional">IRegional File</param>
		public RegionalXmlDocument(IXmlSubmission xmlSubmission, IFile regional)
			: base(xmlSubmission, regional)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionalXmlDocument"/> class.
		/// </summary>
		/// <param name="settings">CS-Configuration Settings</param>
		/// <param name="regional">The regional file</param>
		/// <param name="documentType">Type of Document</param>
		public RegionalXmlDocument(IConfigurationSettings settings, IFile regional, DocumentType documentType)
			: base(settings, regional, documentType)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionalXmlDocument"/> class.
		/// </summary>
		/// <param name="xmlSubmission">IXmlSubmission Object</param>
		/// <param name="xmlDocument">XmlDocument Object</param>
		/// <param name="schema">Schema for XmlDocument</param>
		public RegionalXmlDocument(IXmlSubmission xmlSubmission, System.Xml.XmlDocument xmlDocument, ISchema schema)
			: base(xmlSubmission, xmlDocument, schema)
		{
		}

		/// <summary>
		/// Gets Region Environment Name
		/// </summary>
		protected virtual string RegionEnv { get; }

		/// <summary>
		/// Gets a value indicating whether this document has admin node or not
		/// </summary>
		public virtual bool HasAdminNode
		{
			get
			{
				IXmlElement documentElement = this.DocumentElement;
				IXmlElement adminNode = null;

				// With no region element name configured, the document never reports an admin
				// node.
				if (!string.IsNullOrEmpty(this.RegionEnv))
				{
					adminNode = documentElement.SelectSingleElement(this.RegionEnv);
				}

				return adminNode != null;
			}
		}

		/// <summary>
		/// Gets the spl files
		/// </summary>
		public virtual VELTATIA.TRS.eCTD.Core.Interface.IFile[] SplFiles
		{
			get
			{
				// A new empty array is returned on every read.
				return new VELTATIA.TRS.eCTD.Core.Interface.IFile[0];
			}
		}

		/// <summary>
		/// Gets a value indicating whether this document is regional or not
		/// </summary>
		public override bool IsRegional
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the spl leaves
		/// </summary>
		public virtual ILeafElement[] SplLeaves
		{
			get
			{
				if (this._splLeaves == null)
				{
					ArrayList list = new ArrayList();

					// The foreach casts each item to LeafElement, so any other ILeafElement
					// implementation throws InvalidCastException.
					foreach (LeafElement leafElement in this.LeafElements)
					{
						if (leafElement.Operation == Operation.Delete)
						{
							continue;
						}

						// One store lookup per leaf on the first read only. The result is cached,
						// so later changes to leaves or files are not reflected.
						if (!this.CreateFile().Exist(this.Settings, leafElement.DmsFilePath))
						{
							continue;
						}

						// Lowercased so the prefix test ignores case; "SPL/x.xml" is included.
						string path = leafElement.HRef.ToLower();

						if (path.StartsWith("spl/"))
						{
							list.Add(leafElement);
						}
					}

					this._splLeaves = (LeafElement[])list.ToArray(typeof(LeafElement));
				}

				return this._splLeaves;
			}
		}

		/// <summary>
		/// Gets the labeling files
		/// </summary>
		public virtual ILeafElement[] LabelingLeaves
		{
			get
			{
				if (this._labelingLeaves == null)
				{
					ArrayList list = new ArrayList();

					foreach (LeafElement leafElement in this.LeafElements)
					{
						if (leafElement.Operation == Operation.Delete)
						{
							continue;
						}

						if (!this.CreateFile().Exist(this.Settings, leafElement.DmsFilePath))
						{
							continue;
						}

						// Lowercased so the prefix test ignores case; "Labeling/x.pdf" is
						// included.
						string path = leafElement.HRef.ToLower();

						if (path.StartsWith("labeling/"))
						{
							list.Add(leafElement);
						}
					}

					this._labelingLeaves = (LeafElement[])list.ToArray(typeof(LeafElement));
				}

				return this._labelingLeaves;
			}
		}

		/// <summary>
		/// Gets the attribute value based on the element xpath and attribute name
		/// </summary>
		/// <param name="xPath">The xpath of element</param>
		/// <param name="name">The name of the attribute</param>
		public virtual IAttribute GetAttribute(string xPath, AttributeName name)
		{
			IXmlElement xmlElement = this.DocumentElement.SelectSingleElement(xPath);

			if (xmlElement == null)
			{
				return null;
			}

			return xmlElement.GetAttributeNode(name);
		}

		/// <summary>
		/// Gets the pattern
		/// </summary>
		public override string Pattern
		{
			get
			{
				throw new NotSupportedException("Shoule be overried in devired classes");
			}
		}

		/// <summary>
		/// Gets the related sequence numbers
		/// </summary>
		public virtual System.Collections.CollectionBase RelatedSequences
		{
			get
			{
				string xpath = this.Schema.RelatedSequenceXPath;
				// A new collection on each read. It stays empty when the schema defines no
				// related-sequence path.
				Common.Data.Logic.SequenceNumberCollection list = CreateSequenceNumberCollection();
				if (!StringHelper.IsNullOrEmpty(xpath, true))
				{
					string[] values = this.DocumentElement.GetTextValues(xpath);
					list.AddRange(values);
				}

				return list;
			}
		}

		/// <summary>
		/// Gets an instance of server region dtd interface
		/// </summary>
		public virtual Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion
		{
			get
			{
				// The factory is called at most once. If it is not injected, this stays null.
				if (_serverRegion == null && GetServerRegion != null)
				{
					_serverRegion = GetServerRegion();
				}

				return _serverRegion;
			}
		}

		/// <summary>
		/// This method cleans up the data resources
		/// </summary>
		public virtual void CleanUp()
		{
		}

		/// <summary>
		/// This method returns the previous regional document
		/// </summary>
		/// <param name="sequence">The inbount sequence</param>
		public virtual IRegionalXmlDocument OpenPrevious(ISequenceNumber sequence)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// This method imports the node in the regional
		/// </summary>
		/// <param name="node">The xmlnode</param>
		public virtual void ImportRegionalNode(System.Xml.XmlNode node)
		{
			string title = node.Name;

			// At most one top-level child per element name; a node whose name already exists is
			// ignored. System.Xml requires the appended node to belong to the same owner document.
			foreach (XmlElement child in this.DocumentElement.ChildElements)
			{
				if (child.Name == title)
				{
					return;
				}
			}

			this.Handle.DocumentElement.AppendChild(node);
		}
		/// <summary>
		/// Gets a value indicating whether the regional of document supported is true or not
		/// </summary>
		public virtual bool Supported
		{
			get
			{
				var submissionObj = this.Submission as IXmlSubmission;
				var region = submissionObj.Region;
				// The version comes from the submission's regional document, not necessarily this
				// one. The schema's DTD version is preferred, with the document's schema version
				// as the fallback.
				var regionalVersion = submissionObj.Documents.Regional.Schema == null
					? null
					: submissionObj.Documents.Regional.Schema.DtdVersion;

				if (string.IsNullOrEmpty(regionalVersion))
				{
					regionalVersion = submissionObj.Documents.Regional.SchemaVersion;
				}

				var ret = this.GetRegionSupported(submissionObj.Settings, region.Name.ToString(), regionalVersion);

				return ret;
			}
		}
		/// <summary>
		/// Gets a value indicating the Backbone file
		/// </summary>
		public virtual string BackboneFile
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Gets or set the document language
		/// </summary>
		public virtual string Language
		{
			get
			{
				return this.DocumentElement.GetAttribute("xml:lang");
			}

			set
			{
				this.DocumentElement.Handle.SetAttribute("xml:lang", value);
			}
		}

		/// <summary>
		/// This method check the file exists or not
		/// </summary>
		public override bool Contains(IFile file)
		{
			// Leaves that fail to open are logged and skipped. Matching requires path equality.
			foreach (ILeafElement leaf in this.LeafElements)
			{
				try
				{
					IFile leafFile = leaf.OpenDmsFile();

					if (leafFile != null)
					{
						if (leafFile.Path.Equals(file.Path))
						{
							return true;
						}
					}
				}
				catch (Exception e)
				{
					if (Log.IsErrorEnabled)
					{
						Log.Error("Contains eating exception: ", e);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A value indicating whether the validator supports a specified region name and schema version or not
		/// </summary>
		/// <param name="settings">The configuration settings</param>
		/// <param name="regionalName">The region name</param>
		/// <param name="schemaVersion">The schema version</param>
		public virtual bool GetRegionSupported(IConfigurationSettings settings, string regionalName, string schemaVersion)
		{
			// Combinations with no setting are treated as supported.
			bool defaultValue = true;
			return this.GetRegionSupported(settings, regionalName, schemaVersion, defaultValue);
		}

		/// <summary>
		/// A value indicating whether the validator supports a specified region name and schema version or not
		/// </summary>
		/// <param name="settings">The configuration settings</param>
		/// <param name="regionalName">The region name</param>
		/// <param name="schemaVersion">The schema version</param>
		/// <param name="defaultValue">The default value</param>
		public virtual bool GetRegionSupported(IConfigurationSettings settings, string regionalName, string schemaVersion, bool defaultValue)
		{
			// Region "us" with version "3.3" gives the key "ECTD\Validation\Regional\US\3.3". Only
			// the region is uppercased.
			string name = string.Format("ECTD\\Validation\\Regional\\{0}\\{1}", regionalName.ToString().ToUpper(), schemaVersion);
			return this.GetSupported(settings, name, defaultValue);
		}

		/// <summary>
		/// This method gets the backbone file
		/// </summary>
		/// <param name="settings">The configuration settings</param>
		/// <param name="regionalName">The regional name</param>
		public override string GetBackboneFile(IConfigurationSettings settings, string regionalName)
		{
			// Region "US" gives the default "m1/us/us-regional.xml".
			string defaultValue = string.Format("m1/{0}/{0}-regional.xml", regionalName.ToLower());
			return this.GetBackboneFile(settings, regionalName, defaultValue);
		}

		/// <summary>
		/// This method gets the backbone file
		/// </summary>
		/// <param name="settings">The configuration settings</param>
		/// <param name="regionalName">The regional name</param>
		/// <param name="defaultValue">The default value</param>
		protected override string GetBackboneFile(IConfigurationSettings settings, string regionalName, string defaultValue)
		{
			string name = string.Format("ECTD\\Validation\\Regional\\{0}", regionalName.ToUpper());
			return base.GetBackboneFile(settings, name, defaultValue);
		}

		/// <summary>
		/// The Logger
		/// </summary>
		private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
