/*
 * Opens or creates the target eCTD application for an import, and grants the importing user rights
 * on it when the import created it. Unity calls Initilize, which stores the result of Open in
 * _application. Open creates and saves a new application only when the name is not found and the
 * settings allow it, then reads the application back through ApplicationService. IsNewlyCreated,
 * set in Open, is the only gate InitializePermission checks, so InitializePermission must run
 * after Open. The two refresh methods reload Handle through delegates on ImportSubmission and give
 * the new handle back to that submission.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using System.Reflection;
using log4net;
using Unity;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Base.Import
{
	/// <summary>
	/// Base class of application import. Should not be used to inherit core agent classes.
	/// </summary>
	public class ImportApplication :
	VELTATIA.TRS.eCTD.Core.Base.Agents.ApplicationBase,
	VELTATIA.TRS.eCTD.Core.Interface.Import.IImportApplication
	{
		#region Static field(s).
		/// <summary>
		/// One logger for all instances, named after the declaring type.
		/// </summary>
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		#endregion

		private IXmlSubmission _xmlSubmission;

		#region Property(s).

        /// <summary>
        /// Open calls this factory for a blank application, which it fills, inserts and then
        /// disposes.
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> InitEctdApplication { get; set; }

        /// <summary>
        /// Used only by InitializePermission; Dispose sets it to null.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, IPermission> InitPermission { get; set; }

        [Dependency]
        public Func<IEctdApplication, IPrivileges, IGrantedEctdApplication> InitGrantedPermission { get; set; }

		/// <summary>
		/// Set to true only in Open, right after InsertDb; nothing shown sets it back to false.
		/// </summary>
		public Boolean IsNewlyCreated { get; protected set; }

		/// <summary>
		/// Regional documents.
		/// </summary>
		protected virtual IRegionalXmlDocument Regional { get; private set; }

        public virtual VELTATIA.TRS.eCTD.Core.Interface.Import.IBaseImport ImportSubmission { get; set; }

        #endregion

        #region Constructor(s).
        /// <summary>
        /// xmlSubmission is dereferenced before the body runs, so it must not be null; Regional
        /// ends up null when Documents is null.
        /// </summary>
        protected ImportApplication(IXmlSubmission xmlSubmission)
			: base(xmlSubmission.Settings)
		{
			_xmlSubmission = xmlSubmission;
			Regional = xmlSubmission.Documents?.Regional;
		}
		#endregion

		#region Method(s).
		/// <summary>
		/// Unity runs injection methods after constructor and property injection, so
		/// InitEctdApplication and the other factories are set before Open uses them.
		/// </summary>
		[InjectionMethod]
		public void Initilize()
        {
            _application = Open();
        }

		/// <summary>
		/// Verifies that the application is currently available.
		/// If not, a new application will be created.
		/// </summary>
		/// <returns></returns>
		protected virtual IEctdApplication Open()
		{
            // With IsIgnoreOpenApp set, there is no lookup and no creation; _application stays
            // null and IsNewlyCreated stays false.
            if (Settings.IsIgnoreOpenApp)
                return null;

            String applicationName = Settings.TargetApplicationName;

            // A missing application is created only when IsNotOpen is false; with IsNotOpen set,
            // GetApplication below can return null, which the log line allows for with ?.
            if (!Exists(applicationName) && !Settings.IsNotOpen)
			{
				using (var application = InitEctdApplication())
				{
					application.Name = applicationName;
					application.Description = Settings.Description;
					SetProperties(application);

                    // New object created, save in database.
					application.InsertDb();
					IsNewlyCreated = true;
					// The placeholders are swapped, so the message reads "Name(ID)".
					Log.Info(String.Format("Application '{1}({0})' created.", application.ID, application.Name));
				}
			}

			// Runs in both branches, so the returned object always comes from the service, whether
			// it already existed or was just inserted.
			var result = ApplicationService.GetApplication(applicationName);
			Log.Info(String.Format("Application '{1}({0})' opened.", result?.ID, result?.Name));
            return result;
        }

		/// <summary>
		/// Set user permission grant for the application.
		/// </summary>
		public virtual void InitializePermission()
		{
            // Only an application created by this import gets the grant; an existing application
            // keeps its current privileges.
            if (!IsNewlyCreated)
                return;

			var application = Handle;
            if (application == null)
					return;

			// The permission is built from Settings; its Handle is the privilege set granted to
			// the user, and the audit entry records the permission type, user name and application
			// name.
			var permission = InitPermission(Settings);
			var grantedEctdApplication = InitGrantedPermission(application, permission.Handle);

			var user = Settings.User;
			grantedEctdApplication.Grant(user);
			Settings.Logger.Log(user, "AuditTrail.User.ApplicationPrivilegesModified.3", new String[] { permission.Type, user.Name, application.Name });
		}

		/// <summary>
		/// Set information to application created.
		/// </summary>
		/// <param name="application">The application.</param>
		protected virtual void SetProperties(IEctdApplication application)
		{
		}

		protected override void Warning(IIdObject subject, String format, params object[] args)
		{
			Settings.Logger.ImportWarning(subject, format, args);
		}

		/// <summary>
		/// Refreshes the information declared by the application.
		/// </summary>
		public virtual void RefreshApplication()
        {
			if(ImportSubmission != null && ImportSubmission.OpenEctdApplication != null)
            {
				// Handle.ID is read here, so Handle must be non-null whenever the delegate is set.
				Handle = ImportSubmission.OpenEctdApplication(Handle.ID, Settings.User);
				ImportSubmission.Handle.Application = Handle;
			}
        }

		/// <summary>
		/// Refreshes the information declared by the application with sequence number list.
		/// </summary>
		/// <param name="sequenceNumbers">The sequence numbers.</param>
		public virtual void RefreshApplicationWithSequences(IList<String> sequenceNumbers)
		{
			// Only a BaseImport exposes the delegate that takes a sequence list; for any other
			// ImportSubmission, Handle stays unchanged.
			if (ImportSubmission is BaseImport bImport && bImport.OpenEctdApplicationWithSequences != null)
			{
				Handle = bImport.OpenEctdApplicationWithSequences(Handle.ID, Settings.User, sequenceNumbers);
				bImport.Handle.Application = Handle;
			}
		}

		/// <summary>
		/// Calls the base class Dispose first, then drops the factory delegates.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			InitGrantedPermission = null;
			InitPermission = null;
			InitEctdApplication = null;
		}
		#endregion
	}
}
