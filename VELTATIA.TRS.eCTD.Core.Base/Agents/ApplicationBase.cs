/*
 * Wraps an eCTD application handle and exposes its submissions as submission-base wrappers,
 * building every wrapper and helper through delegates injected by Unity. The handle comes from a
 * constructor or the Handle setter, or is created lazily by ApplicationService. While no handle is
 * held, Name falls back to the constructor name and ID and Submissions fall back to defaults.
 * Submissions are collected once into a name-keyed SortedList that CreateSubmission,
 * OpenSubmission and GetAdjacentSubmission share. Dispose drops the handle, the cached objects and
 * every factory delegate.
 */
using System;
using System.Collections;
using System.Linq;
using Unity;
using Unity;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;


namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
	public class ApplicationBase : IApplicationBase
	{
		#region Dependency Declartion

		[Dependency]
		public System.Func<IApplicationBase, ISubmission, string, IXmlSubmission, ISubmissionBase> CreateSubmissionBaseWith4Params { get; set; }

		[Dependency]
		public Func<ISubmissionBase> CreateSubmissionBase { get; set; }


		private ISubmissionBase _submissionBase;
		/// <summary>
		/// Created on first read from CreateSubmissionBase and then reused; stays null while that
		/// delegate is unset. Submissions uses it only for its Open method, which builds each
		/// wrapper.
		/// </summary>
		protected ISubmissionBase SubmissionBase
		{
			get
			{
				if (_submissionBase == null && (CreateSubmissionBase != null))
				{
					_submissionBase = CreateSubmissionBase();
				}
				return _submissionBase;
			}
		}

		[Dependency]
		public Func<IXmlSubmission> CreateXmlSubmissionInstance { get; set; }

		[Dependency]
		public Func<IEctdApplication, string, IConfigurationSettings, IApplicationBase> CreateApplicationBaseWithEctdApplication { get; set; }


		[Dependency]
		public Func<string, IConfigurationSettings, IApplicationBase> CreateApplicationBaseWithApplicationName { get; set; }

		[Dependency]
		public Func<ISequenceNumber> CreateSequenceNumber { get; set; }

		private ISequenceNumber _sequenceNumber;
		protected ISequenceNumber SequenceNumber
		{
			get {
				if (_sequenceNumber == null && (CreateSequenceNumber != null))
				{
					_sequenceNumber = CreateSequenceNumber();
				}
				return _sequenceNumber;
			}
		}


		[Dependency]
		public Func<IApplicationBase, string, IXmlSubmission, ISubmissionBase> CreateSubmissionBaseWithNameXmlSubmission { get; set; }

		[Dependency]
		public Func<IApplicationBase, ISubmission, string, ISubmissionBase> CreateSubmissionBaseWithSubmissionAndName { get; set; }

		[Dependency]
		public Func<IApplicationBase, string, ISubmissionBase> CreateSubmissionBaseWithName { get; set; }
					
		#endregion

		#region Constructor

		protected IConfigurationSettings _configurationSettings = null;
		private readonly string _name = null;
		protected IEctdApplication _application = null;
		private SortedList _submissions = null;

		/// <summary>
		/// The other non-default constructors chain here and so share this null check, which throws
		/// NullReferenceException.
		/// </summary>
		public ApplicationBase(IConfigurationSettings configurationSettings)
		{
			if (configurationSettings == null)
				throw new NullReferenceException("settings is null");

			_configurationSettings = configurationSettings;
		}

		/// <summary>
		/// Unity uses this constructor; settings, name and handle stay null until they are set
		/// through properties.
		/// </summary>
		[InjectionConstructor]
		public ApplicationBase() { }

		public ApplicationBase(string name, IConfigurationSettings settings)
			: this(settings)
		{
			_name = name;
		}

		public ApplicationBase(IEctdApplication appication, string name, IConfigurationSettings settings)
			: this(settings)
		{
			_application = appication;
			_name = name;
		}

		#endregion

		#region Class Properties

		[Dependency]
		public Func<IEctdApplication> CreateEctdApplication { get; set; }

		/// <summary>
		/// Unlike Handle, reading this creates an application through CreateEctdApplication when
		/// none is held, so that delegate must be injected; Create and Exists go through it.
		/// </summary>
		public IEctdApplication ApplicationService
		{
			get
			{
				if (_application == null)
				{
					_application = CreateEctdApplication();
				}
				return _application;
			}
			set { _application = value; }
		}
		#endregion

		#region Class Methods

		/// <summary>
		/// Returns a new wrapper and leaves this one unchanged. If the service reports the name and
		/// Open yields an application, the wrapper carries that handle; otherwise, including when
		/// Open returns null, it carries only the name and settings.
		/// </summary>
		public virtual IApplicationBase Create(string name, IConfigurationSettings settings)
		{
			if (ApplicationService.Exists(name))
			{
				var application = ApplicationService.Open(name);
				if (application != null) return CreateApplicationBaseWithEctdApplication(application, name, settings);
			}
			return CreateApplicationBaseWithApplicationName(name, settings);
		}

		public virtual IConfigurationSettings Settings
		{ get { return _configurationSettings; } }

		/// <summary>
		/// Gives plain access to the held handle with no lazy creation; Open, HasSubmission and
		/// Description dereference it directly.
		/// </summary>
		public virtual IEctdApplication Handle
		{ get { return _application; } set { _application = value; } }

		public virtual IPermission Permission
		{ get { throw new NotImplementedException(); } }

		/// <summary>
		/// Builds fresh wrappers on every read, one per submission of the handle; with no handle
		/// the array is empty.
		/// </summary>
		public virtual ISubmissionBase[] Submissions
		{
			get
			{
				ArrayList list = new ArrayList();
				if (_application != null)
				{
					foreach (ISubmission submission in Handle.Submissions)
					{
						list.Add(SubmissionBase.Open(this, submission, null));
					}
				}
				return (ISubmissionBase[])list.ToArray(typeof(ISubmissionBase));
			}
		}

		/// <summary>
		/// Finds the handle's submission by the sequence's integer value and throws
		/// SubmissionNotFoundException when it is absent. A missing auxiliary is replaced by a new
		/// XML submission; a supplied one must implement IXmlSubmission, or the cast throws.
		/// </summary>
		public virtual ISubmissionBase Open(ISequenceNumber sequence, ISubmissionBase auxiliarySubmission = null)
		{
			var submission = Handle.GetSubmission(sequence.ToInt32());
			if (submission == null) throw new SubmissionNotFoundException(Handle.Name, sequence);
			if (auxiliarySubmission == null)
			{
				auxiliarySubmission = CreateXmlSubmissionInstance();
			}
			return CreateSubmissionBaseWith4Params(this, submission, submission.Application.Name, (IXmlSubmission)auxiliarySubmission);
		}

		public virtual bool Exists(string name)
		{
			return ApplicationService.Exists(name);
		}

		internal bool HasSubmission(ISequenceNumber sequence)
		{
			return (Handle.GetSubmission(sequence.ToInt32()) != null);
		}

		public virtual long ID
		{
			// With no handle this reports long.MaxValue instead of throwing.
			get { if (Handle == null) return long.MaxValue; else return Handle.ID; }
			set { throw new NotSupportedException("Setter for ID property is not support for ApplicationBase"); }
		}

		public virtual string Name
		{
			get { return _application == null ? _name : Handle.Name; }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Scans Submissions, which rebuilds every wrapper on each call, and returns the first
		/// whose Sequence equals the argument, or null.
		/// </summary>
		public virtual ISubmissionBase GetSubmission(SequenceNumber sequence)
		{
			foreach (ISubmissionBase submission in Submissions)
			{
				if (SequenceNumber.Equals(submission.Sequence, sequence)) return submission;
			}
			return null;
		}

		protected virtual void Warning(IIdObject subject, string format, params object[] args)
		{
		}

		/// <summary>
		/// Chooses among four cases. A cached wrapper plus an auxiliary is rebuilt around its
		/// handle with the auxiliary, and a cached wrapper alone is rebuilt around its handle. An
		/// auxiliary alone gives a new named wrapper that holds it, and with neither a bare named
		/// wrapper is built. OpenSubmission runs first, so the cached wrapper and the auxiliary are
		/// linked before the rebuild.
		/// </summary>
		public virtual ISubmissionBase CreateSubmission(string name, ISubmissionBase auxiliarySubmission)
		{
			var submission = OpenSubmission(name, auxiliarySubmission);
			if (submission != null && auxiliarySubmission != null)
			{
				submission = CreateSubmissionBaseWith4Params(this, submission.Handle, name, (IXmlSubmission)auxiliarySubmission);
			}
			else if (submission != null)
			{
				submission = CreateSubmissionBaseWithSubmissionAndName(this, submission.Handle, name);
			}
			else if (auxiliarySubmission != null)
			{
				submission = CreateSubmissionBaseWithNameXmlSubmission(this, name, (IXmlSubmission)auxiliarySubmission);
			}
			else
			{
				submission = CreateSubmissionBaseWithName(this, name);
			}

			// Replaces any cached entry of that name, so later lookups see the rebuilt wrapper.
			SortedSubmission[name] = submission;
			return submission;
		}

		public virtual ISubmissionBase GetAdjacentSubmission(string name, int delta)
		{
			return SortedSubmission.GetAdjacent<ISubmissionBase>(name, delta);
		}

		public virtual string Description
		{
			get { return Handle.Description; }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Returns the cached wrapper for the name, or null. When both it and the auxiliary exist,
		/// each is set as the other's AuxiliarySubmission, which changes the cached object itself.
		/// </summary>
		public virtual ISubmissionBase OpenSubmission(string name, ISubmissionBase auxiliarySubmission)
		{
			ISubmissionBase submission = (ISubmissionBase)SortedSubmission[name];
			if (submission != null && auxiliarySubmission != null)
			{
				submission.AuxiliarySubmission = auxiliarySubmission;
				auxiliarySubmission.AuxiliarySubmission = submission;
			}
			return submission;
		}

		/// <summary>
		/// Built once from Submissions and keyed by Name, so later changes to the handle's
		/// submissions are not picked up. Duplicate names keep the last wrapper because the indexer
		/// overwrites.
		/// </summary>
		private SortedList SortedSubmission
		{
			get
			{
				if (_submissions == null)
				{
					_submissions = new SortedList();
					foreach (ISubmissionBase submission in Submissions)
					{
						_submissions[submission.Name] = submission;
					}
				}
				return _submissions;
			}
		}

		public virtual ILeaf SelectSingleLeaf(ILeaf leaf, string href, bool selectReferencedTarget)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Afterwards Name falls back to the constructor name, and Submissions is empty.
		/// </summary>
		public virtual void Dispose()
		{
			_application = null;
			_configurationSettings = null;
			_submissionBase = null;
			_sequenceNumber = null;
			_submissions = null;

			CreateSubmissionBaseWith4Params = null;
			CreateSubmissionBase = null;
			CreateXmlSubmissionInstance = null;
			CreateApplicationBaseWithEctdApplication = null;
			CreateApplicationBaseWithApplicationName = null;
			CreateSequenceNumber = null;
			CreateSubmissionBaseWithNameXmlSubmission = null;
			CreateSubmissionBaseWithSubmissionAndName = null;
			CreateSubmissionBaseWithName = null;
			CreateEctdApplication = null;
		}

		public virtual DocumentType DocumentType
		{
			get { return null; }
		}

		#endregion
	}
}
