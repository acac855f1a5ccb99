/*
 * A command whose only working part is the privilege check. It resolves the NeeS product,
 * refreshes the current user's privileges for it, and reads one admin privilege flag from the
 * combined DEFAULT privileges. Run always reports false.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using VELTATIA.TRS.API.NeeS.Plugin.Attributes;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using log4net.Repository.Hierarchy;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
	public class TabTemplateManagerCommandService : BaseCommand
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public override string Name
		{
			get
			{
				return "TabTemplateManagerCommandService";
			}
		}

		public override Task<bool> HasPrivilege()
		{
			bool hasPrivilege = false;
			try
			{
				IUser user = LoginService.Value.User;
				IProducts currentProduct = GetProducts();
				string neeSProductName = Enum.GetName(typeof(TrsProducts), TrsProducts.NeeS);
				// If the current product is a different one, it switches to the NeeS product by
				// name, so privileges are checked against that product's ID.
				if (currentProduct.Name != neeSProductName)
				{
					currentProduct = currentProduct.GetProductByName(neeSProductName);
				}
				user.RefreshPrivileges(currentProduct.ID);
				Privileges privileges = user.GetCombinedPrivileges("DEFAULT", "", currentProduct.ID) as Privileges;
				if (privileges == null)
				{
					hasPrivilege = false;
				}
				else
				{
					// Reads the AdminPrivileges flag whose value is 65536; a null or
					// non-Privileges result above yields false instead.
					hasPrivilege = privileges.GetPrivilege((AdminPrivileges)65536L);
				}
			}
			catch (Exception exp)
			{
				// Any failure is logged and swallowed, so the method returns false rather than
				// throwing.
				Log.Error("TabTemplateManagerCommandService throws exception", exp);
			}
			return Task.FromResult(hasPrivilege);
		}

		public async override Task<bool> Run()
		{
			return await Task.FromResult(false);
		}

		public override void Dispose()
		{
			GetGARVANEXLicense = null;
			base.Dispose();
		}
	}
}
