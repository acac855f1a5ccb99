/*
 * Keeps the state of a publication while it is being edited. Initialize stores the given
 * publication as both the working copy and the original. For a publication whose ID is 0, it also
 * fills in a default volume size, paper size and module ranges through the injected factory
 * delegates. The other settings are plain properties that callers set. Dispose releases the held
 * publications and empties the collections, so the object cannot be used afterwards.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using VELTATIA.TRS.Common.Logging.Timer;
using Unity;
using Unity;

namespace VELTATIA.TRS.Pub.Framework.Logic.Objects
{
	/// <summary>
	///   Holds the publication settings being edited.
	/// </summary>
	public class CustomObject : ICustomObject, IDisposable
	{
		/// <summary>
		/// Set by Unity property injection and invoked in Initialize only when the publication ID
		/// is 0, so it must be assigned before then.
		/// </summary>
		[Dependency]
		/// <summary>
		///     Gets or sets the get publish helper service.
		/// </summary>
		public Func<IPublishHelper> GetPublishHelperService { get; set; }

		/// <summary>
		/// Called once for each new publication to build its default module ranges.
		/// </summary>
		[Dependency]
		/// <summary>
		///     Gets or sets the get module range.
		/// </summary>
		public Func<IModuleRange> GetModuleRange { get; set; }

		private IPublication _originalPublication;
		private IPublication _publication;
		private object _tag;
		private IPublication _templatePublication;
		private WizType _wizType;
		private XmlDocument _xmlDocStandard;
		/// <summary>
		/// Starts empty rather than null, so callers can add submission infos without creating the
		/// collection.
		/// </summary>
		private SubmissionInfoCollection _submissionInfos = new SubmissionInfoCollection();
		private PubFromEctdOptionBits _pubFromEctdOptionBits = PubFromEctdOptionBits.None;
		private SortedList _origTemplateCustomVars = new SortedList();

		/// <summary>The default constructor</summary>
		[InjectionConstructor]
		public CustomObject()
		{
		}

		/// <summary>
		///     Initializes the specified publication.
		/// </summary>
		/// <param name="pub">The publication.</param>
		public void Initialize(IPublication pub)
		{
			_publication = pub;
			// Both fields start as the same reference; assigning Publication later replaces only
			// the working one, so OriginalPublication keeps what Initialize received.
			_originalPublication = pub;
			// An ID of 0 marks a publication that has not yet been stored, and only such a
			// publication gets defaults; any other ID keeps its own values.
			if (0 == pub.ID)
			{
				Publication.VolumeSize = 250;
				Publication.PaperSize = GetPublishHelperService.Invoke().LetterSize;
				Publication.PubOptions.ModuleRanges = GetModuleRange().CreateModuleRanges();
			}
		}

		public IPublication OriginalPublication
		{
			get { return _originalPublication; }
		}

		public IPublication Publication
		{
			get { return _publication; }
			set { _publication = value; }
		}

		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		public IPublication TemplatePublication
		{
			get { return _templatePublication; }
			set { _templatePublication = value; }
		}

		public WizType WizType
		{
			get { return _wizType; }
			set { _wizType = value; }
		}

		public XmlDocument XmlDocStandard
		{
			get { return _xmlDocStandard; }
			set { _xmlDocStandard = value; }
		}

		public SubmissionInfoCollection SubmissionInfos
		{
			get { return _submissionInfos; }
			set { _submissionInfos = value; }
		}

		public PubFromEctdOptionBits PubFromEctdOptionBits
		{
			get { return _pubFromEctdOptionBits; }
			set { _pubFromEctdOptionBits = value; }
		}

		public SortedList OrigTemplateCustomVars
		{
			get { return _origTemplateCustomVars; }
			set { _origTemplateCustomVars = value; }
		}

		/// <summary>
		///     Disposes this instance.
		/// </summary>
		public virtual void Dispose()
		{
			GetPublishHelperService = null;
			GetModuleRange = null;

			_publication?.Dispose();
			_publication = null;

			_originalPublication?.Dispose();
			_originalPublication = null;

			_tag = null;

			_templatePublication?.Dispose();
			_templatePublication = null;

			_xmlDocStandard = null;

			_submissionInfos?.Clear();
			_submissionInfos = null;

			_origTemplateCustomVars?.Clear();
			_origTemplateCustomVars = null;
		}
	}
}
