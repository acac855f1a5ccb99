/*
 * Decides whether the logged-in user may add publications. It resolves the Publication product,
 * refreshes the user's privileges for that product's ID and reads the AllowAddPublications flag
 * from the default-profile combined privileges. Any exception is logged and counts as no
 * privilege. Run does no work and always yields false.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class AddPublicationCommandService : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name
        {
            get { return "AddPublicationCommandService"; }
        }

        public override Task<bool> HasPrivilege()
        {
            var isUserHadPrivileges = false;
            try
            {
                var user = LoginService.Value.User;
                var products = GetProducts();

                var privProd = Enum.GetName(typeof(TrsProducts), TrsProducts.Publication);
                // When GetProducts returns some other product, the Publication product is looked
                // up by name so that privileges are refreshed and read against its ID.
                if (products.Name != privProd)
                {
                    products = products.GetProductByName(privProd);
                }

                // Privileges are reloaded before they are read, so the combined set below reflects
                // the current assignments for this product.
                user.RefreshPrivileges(products.ID);
                var privileges = user.GetCombinedPrivileges(StringEnum.GetStringValue(SystemProfile.Default), "", products.ID) as Privileges;
                // A null result, or one that is not a Privileges instance, means the user lacks
                // the privilege.
                if (privileges == null) isUserHadPrivileges = false;
                else
                isUserHadPrivileges = privileges.GetPrivilege(AdminPrivileges.AllowAddPublications);
            }
            catch (Exception ex)
            {
                Log.Error("CheckProductPermissionCommandService throws exception", ex);
            }

            return Task.FromResult(isUserHadPrivileges);
        }

        public override void Dispose()
        {
            // The license accessor is cleared before the base class releases its own resources.
            GetGARVANEXLicense = null;
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
