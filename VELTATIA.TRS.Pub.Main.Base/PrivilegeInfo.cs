using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Pub.Main.Base
{
	/// <summary>
	/// Base component for Privilege Info
	/// </summary>
    public struct PrivilegeInfo
    {
		/// <summary>
		/// variable to HasPublicationCreatePrivilege
		/// </summary>
        public bool HasPublicationCreatePrivilege;

		/// <summary>
		/// variable to HasImportPriviledge
		/// </summary>
        public bool HasImportPriviledge;

		/// <summary>
		/// variable to HasExportPriviledge
		/// </summary>
        public bool HasExportPriviledge;

		/// <summary>
		/// variable to HasModifyPrivilege
		/// </summary>
		public bool HasModifyPrivilege;

		/// <summary>
		/// variable to CurrentUserPriviledge
		/// </summary>
		public IPrivileges CurrentUserPriviledge;

		/// <summary>
		/// variable to CurrentUser
		/// </summary>
		public IUser CurrentUser;
    }
}
