/*
 * Checks the access decisions of the plugin menu commands in process, with no host. Each command
 * is given a LoginService and, where it has one, a product or licence lookup, and these return
 * DispatchProxy objects. ScriptedProxy answers each interface call through a lambda. DefaultsProxy
 * answers with default values except for the login's User, so a check sees only what the tests set
 * up. LoggedOn and Products work as a pair: privileges come back only when the product id the
 * command asks with matches the id the product lookup hands out. A second class checks how a
 * password setting row maps to its model.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using Xunit;
using NeeSCommands = VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using ValCommands = VELTATIA.TRS.API.Val.Plugin.Business.Commands;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The plugin menu commands decide access; without a logged-on user, or when the licence
    /// refuses, they deny.
    /// </summary>
    public class PluginCommandTests
    {
        /// <summary>
        /// No LoginService is assigned, so both commands have no user to read, and each
        /// HasPrivilege must answer false rather than throw.
        /// </summary>
        [Fact]
        public async Task AdminUserGroupCommandsDenyWithoutALoggedOnUser()
        {
            Assert.False(await new AddModifyUserGroupCommandService().HasPrivilege());
            Assert.False(await new DeleteUserGroupCommandService().HasPrivilege());
        }

        [Fact]
        public async Task ValProductPermissionIsDeniedWhenTheUserCannotBeRead()
        {
            // No login is assigned here either, so this command cannot read a user and answers
            // false.
            Assert.False(await new ValCommands.CheckProductPermissionCommandService().HasPrivilege());
        }

        [Fact]
        public async Task NeeSProductPermissionGoesThroughTheLicenceWhichRefuses()
        {
            // Every call on these two proxies returns the default of its result type, except
            // get_User on the login, which returns the user proxy. The cast through object is
            // needed because the generated type derives from DefaultsProxy but is typed as
            // ILoginService.
            var user = DispatchProxy.Create<IUser, DefaultsProxy>();
            var login = DispatchProxy.Create<ILoginService, DefaultsProxy>();
            ((DefaultsProxy)(object)login).User = user;
            // The licence delegate hands the command a newly built licence object with no setup.
            // The test expects that object to refuse, so HasPrivilege is false even though a user
            // is present.
            var command = new NeeSCommands.CheckProductPermissionCommandService
            {
                LoginService = new Lazy<ILoginService>(() => login),
                GetGARVANEXLicense = () => new GARVANEXLicense()
            };

            Assert.False(await command.HasPrivilege());
        }

        /// <summary>
        /// Only the create or modify privilege grants access. DeleteUserGroup is set on the same
        /// product id 7 and still gives false.
        /// </summary>
        [Theory]
        [InlineData(AdminPrivileges.AdministratorCreateUsers, true)]
        [InlineData(AdminPrivileges.AdministratorModifyUsers, true)]
        [InlineData(AdminPrivileges.DeleteUserGroup, false)]
        public async Task AddingOrModifyingUsersNeedsTheCreateOrModifyPrivilegeOfIsm(AdminPrivileges granted, bool expected)
        {
            // A privilege set over the AdminPrivileges enum with exactly one flag turned on in
            // each case.
            var privileges = new Privileges(typeof(AdminPrivileges));
            privileges.SetPrivilege(granted, true);
            // The logged-on user and the product lookup both use id 7, so a three-argument
            // GetCombinedPrivileges asked with 7 returns the set built above.
            var command = new AddModifyUserGroupCommandService
            {
                LoginService = new Lazy<ILoginService>(() => LoggedOn(privileges, ismId: 7)),
                GetProducts = () => Products(ismId: 7)
            };

            Assert.Equal(expected, await command.HasPrivilege());
        }

        [Fact]
        public async Task PrivilegesOfAnotherProductDoNotCount()
        {
            var privileges = new Privileges(typeof(AdminPrivileges));
            privileges.SetPrivilege(AdminPrivileges.AdministratorModifyUsers, true);
            // The user holds privileges only when asked with id 3, but the product lookup answers
            // 7. The command's query with 7 gets null, which becomes the default, so the modify
            // privilege set above never reaches it.
            var command = new AddModifyUserGroupCommandService
            {
                LoginService = new Lazy<ILoginService>(() => LoggedOn(privileges, ismId: 3)),
                GetProducts = () => Products(ismId: 7)
            };

            Assert.False(await command.HasPrivilege());
        }

        /// <summary>
        /// A logged-on user holding the privileges for the product with the given id only.
        /// </summary>
        private static ILoginService LoggedOn(Privileges privileges, long ismId)
        {
            // The script returns the set only for the three-argument GetCombinedPrivileges whose
            // third argument equals ismId. Every other call, including other overloads, gets null
            // and therefore the default.
            var user = Scripted<IUser>((method, args) =>
                method.Name == nameof(IUser.GetCombinedPrivileges) && args.Length == 3 && (long)args[2] == ismId ? privileges : null);
            // A property read reaches Invoke as its getter method, hence the name get_User.
            return Scripted<ILoginService>((method, args) => method.Name == "get_User" ? user : null);
        }

        private static IProducts Products(long ismId)
        {
            // Boxing the id gives both branches of the conditional the single type object.
            var ism = Scripted<IProducts>((method, args) => method.Name == "get_ID" ? (object)ismId : null);
            // Only a GetProductByName call whose first argument is the one name tested here
            // returns the product proxy; any other name gets null.
            return Scripted<IProducts>((method, args) =>
                method.Name == nameof(IProducts.GetProductByName) && (string)args[0] == "ISM" ? ism : null);
        }

        private static T Scripted<T>(Func<MethodInfo, object[], object> answer)
        {
            // DispatchProxy.Create emits a type that implements T and derives from ScriptedProxy,
            // so the cast through object reaches Answer.
            var proxy = DispatchProxy.Create<T, ScriptedProxy>();
            ((ScriptedProxy)(object)proxy).Answer = answer;
            return proxy;
        }

        /// <summary>
        /// Answers each call through a script; what the script leaves null gets the default value
        /// of the result type.
        /// </summary>
        public class ScriptedProxy : DispatchProxy
        {
            public Func<MethodInfo, object[], object> Answer { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // A null from the script becomes the default of a value-type result, because null
                // cannot be unboxed into one. Reference results stay null, and void is excluded
                // because Activator cannot create a void.
                return Answer(targetMethod, args)
                    ?? (targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
                        ? Activator.CreateInstance(targetMethod.ReturnType)
                        : null);
            }
        }

        /// <summary>
        /// Answers every call with the default value of its result, except the login's User.
        /// </summary>
        public class DefaultsProxy : DispatchProxy
        {
            public IUser User { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // This matches the getter of any property named User on whichever interface the
                // proxy implements.
                if (targetMethod.Name == "get_User")
                {
                    return User;
                }

                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
                    ? Activator.CreateInstance(targetMethod.ReturnType)
                    : null;
            }
        }
    }

    /// <summary>
    /// Checks how a configuration row maps to the password setting model.
    /// </summary>
    public class AdminModelTests
    {
        /// <summary>
        /// A numeric password rule stored as "0", or one not stored, is off.
        /// </summary>
        [Theory]
        [InlineData("8", true)]
        [InlineData("1", true)]
        [InlineData("0", false)]
        [InlineData(null, false)]
        public void APasswordRuleIsOnUnlessStoredAsZeroOrEmpty(string stored, bool expected)
        {
            var config = new Config { ValueName = "Minimum Password", StringValue = stored };

            // Data2Model keeps the value name as given and sets Checked from the stored string: 8
            // and 1 give true, 0 and null give false.
            var model = new PasswordSettingModel().Data2Model(config);

            Assert.Equal("Minimum Password", model.ValueName);
            Assert.Equal(expected, model.Checked);
        }
    }
}
