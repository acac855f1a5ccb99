using System;
using System.ComponentModel;
using System.Reflection;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Attribute;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Attributes
{
	/// <summary>
	/// Represents the presenter for managing notification email subject attributes.
	/// </summary>
	public class FormattedAttributesPresenter
	{
		#region Attributes

		/// <summary>
		/// The service helpder.
		/// </summary>
		private IServiceHelper _serviceHelper;

		/// <summary>
		/// Gets the Logging.
		/// </summary>
		private ITrsLogger Log
		{
			// Each access builds a fresh logger from CreateAuditLogger. It is initialized with the
			// declaring type of this getter, which is this presenter.
			get
			{
				Logging.LogEntry.AuditLogger logger = this.CreateAuditLogger();
				logger.Initialize(MethodBase.GetCurrentMethod().DeclaringType);
				return logger;
			}
		}

		/// <summary>
		/// Get the instance of an subject attribute management.
		/// </summary>
		[Dependency]
		public Func<FormattedAttributeManager> CreateFormattedAttributeManager { get; set; }

		/// <summary>
		/// Gets the <see cref="AuditLogger"/> by the Unity DI.
		/// </summary>
		[Dependency]
		public Func<Logging.LogEntry.AuditLogger> CreateAuditLogger { get; set; }

		/// <summary>
		/// Gets the <see cref="ServiceHelper"/> by the Unity DI.
		/// </summary>
		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		/// <summary>
		/// Gets the instance of Service Helper
		/// </summary>
		public IServiceHelper ServiceHelper
		{
			get
			{
				// The helper is resolved once and reused. It stays null when no factory was
				// injected.
				if (_serviceHelper == null && this.GetServiceHelper != null)
				{
					_serviceHelper = this.GetServiceHelper();
				}

				return _serviceHelper;
			}
		}

		/// <summary>
		/// The view.
		/// </summary>
		private IFormattedAttributesView _view = null;

		/// <summary>
		/// The manager.
		/// </summary>
		private FormattedAttributeManager _manager = null;

		/// <summary>
		/// The attribute.
		/// </summary>
		private FormattedAttribute _attribute = null;

		#endregion Attributes

		#region Operations

		/// <summary>
		/// Initializes a new instance of the <see cref="FormattedAttributesPresenter" /> class.
		/// </summary>
		public FormattedAttributesPresenter()
		{
		}

		#endregion Operations

		#region Methods

		/// <summary>
		/// Loads the specified object.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void OnLoad(object sender, EventArgs e)
		{
			// Fills the view from the manager's cached Names.
			_view.AddRange(_manager.Names);
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		public void OnSave()
		{
			// The registry is saved before the log, so a failing save throws before the log is
			// saved.
			_manager.Save();

			ITrsLogger logger = this.Log;
			logger.Save();
		}

		/// <summary>
		/// Called when [adding].
		/// </summary>
		/// <param name="attributeName">The attribute name.</param>
		/// <param name="format">The format.</param>
		/// <param name="arguments">The arguments.</param>
		public void OnAdding(string attributeName, string format, object arguments)
		{
			string name = attributeName;
			//the value is "AuditTrail.FormattedAttribute.Added.1"
			string logItemFileName = "AuditTrail.FormattedAttribute.Added.1";
			// Add validates the name and throws before the format, arguments, log or audit are
			// touched.
			FormattedAttribute attribute = _manager.Add(name);
			attribute.Format = format;
			// arguments must be a string array; the cast throws otherwise.
			attribute.Arguments = (string[])arguments;
			ILogEntry logEntry = new Logging.LogEntry.LogEntry(new LogMessage(logItemFileName));
			logEntry.AddArgument("Name", name);
			this.Log.Info(logEntry);
			// A signed-in user is required. The audit record is sent asynchronously and not
			// awaited here.
			long loginId = this.ServiceHelper.LoginService.User.ID;
			ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(loginId, (int)AuditSubject.EmailTitle, logItemFileName, new string[] { name }));
		}

		/// <summary>
		/// Called when [renaming].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <exception cref="InvalidOperationException"></exception>
		public void OnRenaming(object sender)
		{
			// An attribute must first be selected through OnChanged.
			if (_attribute == null)
			{
				throw new InvalidOperationException();
			}

			// The old name is read before the setter runs so both names reach the log and audit.
			string oldName = _attribute.Name;
			string newName = (string)sender;
			//the value is "AuditTrail.FormattedAttribute.Renamed.2"
			string logItemFileName = "AuditTrail.FormattedAttribute.Renamed.2";
			// The setter validates the name and throws before anything is logged or audited.
			_attribute.Name = newName;
			ILogEntry logEntry = new Logging.LogEntry.LogEntry(new LogMessage(logItemFileName));
			logEntry.AddArgument("New Name", newName);
			logEntry.AddArgument("Old Name", oldName);
			this.Log.Info(logEntry);
			long loginId = this.ServiceHelper.LoginService.User.ID;
			// The history arguments are in the order new name, then old name, as in the log entry.
			ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(loginId, (int)AuditSubject.EmailTitle, logItemFileName, true, new string[] { newName, oldName }));
		}

		/// <summary>
		/// Called when [deleting].
		/// </summary>
		/// <param name="sender">The sender.</param>
		public void OnDeleting(object sender)
		{
			string name = (string)sender;
			//the value is "AuditTrail.FormattedAttribute.Deleted.1"
			string logItemFileName = "AuditTrail.FormattedAttribute.Deleted.1";
			// If Delete throws, nothing is logged or audited.
			_manager.Delete(name);
			ILogEntry logEntry = new Logging.LogEntry.LogEntry(new LogMessage(logItemFileName));
			logEntry.AddArgument("Name", name);
			this.Log.Info(logEntry);
			long loginId = this.ServiceHelper.LoginService.User.ID;
			ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(loginId, (int)AuditSubject.EmailTitle, logItemFileName, new string[] { name }));
		}

		/// <summary>
		/// Called when [reset].
		/// </summary>
		/// <param name="sender">The sender.</param>
		public void OnReset(object sender)
		{
			// Edits go to a clone of the shared cached manager, so the cached instance is
			// untouched until Save clears the cache. Pending log entries are discarded.
			_manager = (FormattedAttributeManager)this.CreateFormattedAttributeManager().GetManager((string)sender).Clone();
			this.Log.Clear();
		}

		/// <summary>
		/// Called when [changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		public void OnChanged(object sender)
		{
			// Gets null when no attribute has that name, and OnRenaming then throws
			// InvalidOperationException.
			_attribute = _manager.GetAttribute((string)sender);
		}

		/// <summary>
		/// Called when [format changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		public void OnFormatChanged(object sender)
		{
			// The old format is read before it is overwritten so both values are recorded.
			string oldFormat = _attribute.Format;
			string newFormat = (string)sender;
			//the value is "AuditTrail.FormattedAttribute.FormatChanged.3"
			string logItemFileName = "AuditTrail.FormattedAttribute.FormatChanged.3";
			_attribute.Format = newFormat;
			ILogEntry logEntry = new Logging.LogEntry.LogEntry(new LogMessage(logItemFileName));
			logEntry.AddArgument("New Format", newFormat);
			logEntry.AddArgument("Old Format", oldFormat);
			logEntry.AddArgument("Name", _attribute.Name);
			this.Log.Info(logEntry);
			long loginId = this.ServiceHelper.LoginService.User.ID;
			ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(loginId, (int)AuditSubject.EmailTitle, logItemFileName, true, new string[] { newFormat, oldFormat, _attribute.Name }));
		}

		/// <summary>
		/// Called when [arguments changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		public void OnArgumentsChanged(object sender)
		{
			// Lists are compared as comma-joined text. ["a","b"] against ["a","b"] gives "a,b"
			// twice, so nothing is written, logged or audited.
			string oldArguments = string.Join(",", _attribute.Arguments);
			string newArguments = string.Join(",", (string[])sender);

			if (string.Equals(oldArguments, newArguments))
			{
				return;
			}
			//the value is "AuditTrail.FormattedAttribute.ArgumentChanged.3"
			string logItemFileName = "AuditTrail.FormattedAttribute.ArgumentChanged.3";
			_attribute.Arguments = (string[])sender;
			ILogEntry logEntry = new Logging.LogEntry.LogEntry(new LogMessage(logItemFileName));
			logEntry.AddArgument("New Arguments", newArguments);
			logEntry.AddArgument("Old Arguments", oldArguments);
			logEntry.AddArgument("Name", _attribute.Name);
			this.Log.Info(logEntry);
			long loginId = this.ServiceHelper.LoginService.User.ID;
			ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(loginId, (int)AuditSubject.EmailTitle, logItemFileName, true, new string[] { newArguments, oldArguments, _attribute.Name }));
		}

		/// <summary>
		/// Gets the format.
		/// </summary>
		/// <param name="attribute">The attribute.</param>
		/// <returns>The format.</returns>
		private static object GetFormat(object attribute)
		{
			return ((FormattedAttribute)attribute).Format;
		}

		/// <summary>
		/// Called when [validating format].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
		private void OnValidatingFormat(object sender, CancelEventArgs e)
		{
			// Every attribute is checked, not only the selected one. Validation is cancelled only
			// if some format is empty and the view's HasCanceled returns true.
			if (FormattedAttributeExtensions.HasEmptyFormattedAttribute(_manager.Attributes, GetFormat))
			{
				if (_view.HasCanceled())
					e.Cancel = true;
			}
		}

		#endregion Methods
	}
}
