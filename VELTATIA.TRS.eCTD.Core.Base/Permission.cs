using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	/// Wraps an IPrivileges set; the constructors build it from settings, an application, or a
	/// submission for a user.
	/// </summary>
	public class Permission : IPermission
	{
		private readonly IPrivileges _privileges = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		[InjectionConstructor]
		public Permission()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		/// <param name="privileges">The privileges.</param>
		private Permission(IPrivileges privileges)
		{
			_privileges = privileges;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		/// <param name="settings">The settings.</param>
		public Permission(IConfigurationSettings settings)
			: this(GetDefault(settings))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		/// <param name="application">The application.</param>
		/// <param name="user">The user.</param>
		public Permission(IEctdApplication application, IUser user)
			: this(application.GetPrivileges(user))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		/// <param name="application">The application.</param>
		/// <param name="user">The user.</param>
		/// <param name="regionalObject">The regional object.</param>
		public Permission(IEctdApplication application, IUser user, IRegionalObject regionalObject)
			: this(application.GetPrivileges(user, regionalObject))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		/// <param name="submission">The submission.</param>
		/// <param name="user">The user.</param>
		public Permission(ISubmission submission, IUser user)
			: this(submission.GetPrivileges(user))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Permission"/> class.
		/// </summary>
		/// <param name="submission">The submission.</param>
		/// <param name="user">The user.</param>
		/// <param name="regionalObject">The regional object.</param>
		public Permission(ISubmission submission, IUser user, IRegionalObject regionalObject)
			: this(submission.GetPrivileges(user, regionalObject))
		{
		}

		/// <summary>
		/// Gets the default.
		/// </summary>
		/// <param name="settings">The settings.</param>
		private static IPrivileges GetDefault(IConfigurationSettings settings)
		{
			IPrivileges privileges = new Privileges(typeof(AccessPrivileges));
			// When final status is set, the default set is restricted: these privileges are
			// cleared and only Login is explicitly granted.
			bool setReadOnlyPermissions = !settings.SetFinalStatus;

			privileges.SetPrivilege(AccessPrivileges.ViewConnectionSettings, setReadOnlyPermissions);
			if (!setReadOnlyPermissions)
				privileges.SetPrivilege(AccessPrivileges.Login, true); //Make Sure Only ImportUser Or WriteUser Can Login

			privileges.SetPrivilege(AccessPrivileges.Rebuild, setReadOnlyPermissions);
			privileges.SetPrivilege(AccessPrivileges.Reprocess, setReadOnlyPermissions);

			// Relies on Modules values from Ectd to Package being contiguous, so every module gets
			// its task privileges.
			for (Modules index = Modules.Ectd; index <= Modules.Package; index += 1)
			{
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionCreateTask), setReadOnlyPermissions);
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionDeleteTask), setReadOnlyPermissions);
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionCompileInProgress), setReadOnlyPermissions);
			}

			privileges.SetPrivilege(AccessPrivileges.CreateWorkspace, setReadOnlyPermissions);
			privileges.SetPrivilege(AccessPrivileges.CreateVersion, setReadOnlyPermissions);

			return privileges;
		}

		/// <summary>
		/// Gets the full permission.
		/// </summary>
		public IPermission GetFullPermission()
		{
			IPrivileges privileges = new Privileges(typeof(AccessPrivileges));

			privileges.SetPrivilege(AccessPrivileges.Login, true);
			privileges.SetPrivilege(AccessPrivileges.ViewConnectionSettings, true);
			privileges.SetPrivilege(AccessPrivileges.Rebuild, true);
			privileges.SetPrivilege(AccessPrivileges.Reprocess, true);
			// The full set also includes ModuleSpecific and the two per-module extras, which the
			// default set never touches.
			privileges.SetPrivilege(AccessPrivileges.ModuleSpecific, true);

			for (Modules index = Modules.Ectd; index <= Modules.Package; index += 1)
			{
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionCreateTask), true);
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionDeleteTask), true);
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionCompileInProgress), true);

				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionAllowActionAgain), true);
				privileges.SetPrivilege(privileges.GetModulePrivEnum(index, AccessPrivileges.SubmissionRemoveXMLModifyByExternalTool), true);
			}

			privileges.SetPrivilege(AccessPrivileges.CreateWorkspace, true);
			privileges.SetPrivilege(AccessPrivileges.CreateVersion, true);

			return new Permission(privileges);
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public string Type
		{
			get
			{
				// Reports only the highest of Delete, Write and Read.
				if (this.Handle.GetPrivilege(AccessPrivileges.Delete))
					return "Delete";
				else if (this.Handle.GetPrivilege(AccessPrivileges.Write))
					return "Write";
				else if (this.Handle.GetPrivilege(AccessPrivileges.Read))
					return "Read";

				return "None";
			}
		}

		/// <summary>
		/// Gets the handle.
		/// </summary>
		/// <value>
		/// The handle.
		/// </value>
		public IPrivileges Handle
		{
			// Null for an instance made through the parameterless constructor, so Type would then
			// throw.
			get { return _privileges; }
		}

		/// <summary>
		/// Equalses the specified permission.
		/// </summary>
		/// <param name="permission">The permission.</param>
		public bool Equals(IPermission permission)
		{
			// Reference equality comes first; two different instances with the same privileges are
			// compared by their flags below.
			if (this == permission)
				return true;
			else if (permission == null)
				return false;

			IPrivileges tBaseObject = this.Handle;
			IPrivileges tCompareObject = permission.Handle;

			// This also treats two null handles as equal.
			if (this.Handle == permission.Handle)
				return true;
			else if (tBaseObject == null || tCompareObject == null)
				return false;

			// Only the AccessPrivileges flags are compared.
			long tBaseObjRights = tBaseObject.GetPrivilegeFlag(typeof(AccessPrivileges));
			long tCompareObjRights = tCompareObject.GetPrivilegeFlag(typeof(AccessPrivileges));
			return (tBaseObjRights == tCompareObjRights);
		}

	}
}
