/*
 * Manages login domains for an admin API. Domain lists and single domains are read from an
 * injected user-domain service, and the "Domain:Protocol" configuration tree is read into nested
 * ArrayLists. Adding, editing and deleting work on subkeys of a registry that the factory builds
 * for the "User Logon" key. Renaming a domain also moves matching users to the new alias, and
 * deleting is refused while any user still refers to the domain. The read methods log failures and
 * return empty or default results; the write methods log and rethrow, and call Save before
 * returning true.
 */
using System.Collections;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using Unity;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Business;

public class AdminDomains : BaseAdminLogic
{
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Registry name passed to CreateRegistry by all three write methods, so they work on the same
    /// domain store.
    /// </summary>
    private const string UserLogonFactoryKey = "User Logon";

    /// <summary>
    /// Stores the factory delegate in the base-class GetRegistryFactory property; every write call
    /// invokes it to get a fresh registry.
    /// </summary>
    public AdminDomains(Func<RegistryFactory> registryFactory)
    {
        GetRegistryFactory = registryFactory;
    }

    /// <summary>
    ///     Container for Unity use.
    /// </summary>
    [Dependency]
    public Func<IConfiguration> GetConfiguration { get; set; }

    /// <summary>
    /// Resolved by Unity through the Dependency attribute; the delegate is invoked on each call
    /// instead of being cached.
    /// </summary>
    [Dependency]
    public Func<IUserDomainService> GetUserDomainService { get; set; }

    /// <summary>
    /// Runs synchronously, because Task.FromResult wraps an already computed value; any service
    /// exception is logged and an empty list is returned instead.
    /// </summary>
    public async Task<List<UserDomainModel>> GetDomains()
    {
        var domains = new List<UserDomainModel>();
        try
        {
            domains = GetUserDomainService().GetDomains();
        }
        catch (Exception e)
        {
            Log.Error("GetDomains", e);
        }

        return await Task.FromResult(domains);
    }

    /// <summary>
    /// Each child section of Domain:Protocol becomes one inner ArrayList. Leaf entries become
    /// Data2Model(key, value), and subsections become a one-entry dictionary from their key to a
    /// list of their children's models. For example, Domain:Protocol:LDAP with Port="389" and
    /// Options:Timeout="30" yields [[Data2Model("Port","389"), {"Options":
    /// [Data2Model("Timeout","30")]}]].
    /// </summary>
    public async Task<ArrayList> GetConfigDomains()
    {
        try
        {
            var domainConfigModelArray = new ArrayList();
            // One DomainConfigModel instance serves only as the converter for every entry.
            var data2Model = new DomainConfigModel();

            var appSettings = GetConfiguration();
            var sections = appSettings.GetSection("Domain:Protocol").GetChildren();
            foreach (var section in sections)
            {
                var configModelArray = new ArrayList();
                foreach (var child in appSettings.GetSection(section.Path).GetChildren())
                    if (child.Value != null)
                    {
                        configModelArray.Add(data2Model.Data2Model(child.Key, child.Value));
                    }
                    else
                    {
                        var grandModelArray = new ArrayList();
                        var childPair = new Dictionary<string, IList>();
                        // Only one level below the child is expanded; a grandchild with children
                        // of its own is converted with a null value.
                        foreach (var grand in appSettings.GetSection(child.Path).GetChildren())
                            grandModelArray.Add(data2Model.Data2Model(grand.Key, grand.Value));
                        childPair.Add(child.Key, grandModelArray);
                        configModelArray.Add(childPair);
                    }

                domainConfigModelArray.Add(configModelArray);
            }

            return await Task.FromResult(domainConfigModelArray);
        }
        catch (Exception e)
        {
            Log.Error("GetConfigDomains", e);
            // Any failure discards the partly built lists and yields an empty result.
            return new ArrayList();
        }
    }

    /// <summary>
    /// On failure this returns a default-constructed model rather than null, so callers cannot tell
    /// a failed lookup by a null check.
    /// </summary>
    public async Task<UserDomainModel> GetSpecificDomain(string alias)
    {
        var domain = new UserDomainModel();
        try
        {
            domain = GetUserDomainService().GetDomainInformation(alias);
        }
        catch (Exception e)
        {
            Log.Error("GetSpecificDomain", e);
        }

        return await Task.FromResult(domain);
    }

    public async Task<bool> AddNewDomain(UserDomainModel domainInfor)
    {
        // The registry work runs on a thread-pool thread.
        return await Task.Run(() =>
        {
            try
            {
                var register = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
                // The existence check uses the lowercased alias and opens the key writable; if a
                // key is found, nothing is written and the method returns false.
                var newRegKey = register.Domains.OpenSubKey(domainInfor.Alias.ToLower(), true);

                //check create in registry
                if (newRegKey == null)
                    newRegKey = register.Domains.CreateSubKey(domainInfor.Alias);
                else
                    return false;

                // Protocol-specific values are written only for the exact strings "NETWORK" and
                // "LDAP"; any other protocol stores just the common values below.
                switch (domainInfor.Protocol)
                {
                    case "NETWORK":
                        if (domainInfor.LogonType != null) newRegKey.SetValue("LogonType", domainInfor.LogonType);
                        break;

                    case "LDAP":
                        if (domainInfor.PortNumber != null) newRegKey.SetValue("PortNumber", domainInfor.PortNumber);
                        if (!string.IsNullOrEmpty(domainInfor.ServerName))
                            newRegKey.SetValue("ServerName", domainInfor.ServerName);
                        break;
                }

                if (!string.IsNullOrEmpty(domainInfor.FullDomain))
                    newRegKey.SetValue("FullDomain", domainInfor.FullDomain);

                if (!string.IsNullOrEmpty(domainInfor.Protocol))
                    newRegKey.SetValue("Protocol", domainInfor.Protocol);
                // Each optional value is skipped when unset, so the key holds only the fields that
                // were supplied.
                if (domainInfor.MaxRetry != null) newRegKey.SetValue("MaxRetry", domainInfor.MaxRetry);

                register.Save();
                return true;
            }
            catch (Exception e)
            {
                Log.Error("AddNewDomain", e);
                // The exception is logged and then rethrown, so the returned task faults instead
                // of returning false.
                throw e;
            }
        });
    }

    public async Task<bool> EditDomain(UserDomainModel domainInfor)
    {
        return await Task.Run(() =>
        {
            try
            {
                var register = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);
                // The existing entry is located by OldAlias; all later reads and writes go through
                // this key, whether or not it is renamed.
                var regKey = register.Domains.OpenSubKey(domainInfor.OldAlias);

                //check change alias name in registry
                if (!string.IsNullOrEmpty(domainInfor.Alias))
                {
                    // A rename is rejected with false before anything changes if a key with the
                    // new alias already exists.
                    var checkNewExist = register.Domains.OpenSubKey(domainInfor.Alias);
                    if (checkNewExist == null)
                        regKey.Name = domainInfor.Alias;
                    else
                        return false;
                    // Every user whose domain equals OldAlias, ignoring case, is moved to the new
                    // alias and saved to the database one at a time.
                    var users = CreateTrsUser().GetUsers();
                    foreach (IUser user in users)
                        if (user.Domain.ToLower() == domainInfor.OldAlias.ToLower())
                        {
                            user.Domain = domainInfor.Alias;
                            ((IWCFObject<VelvovoUsergroup>)user).UpdateDb();
                        }
                }

                // For each field, a value is written only when a new one is supplied and it
                // differs from the stored one; a field with no stored value is written whenever a
                // new value exists.
                switch (domainInfor.Protocol)
                {
                    case "NETWORK":
                        if (regKey.GetValue("LogonType")?.ToString() == null)
                        {
                            if (domainInfor.LogonType != null)
                                regKey.SetValue("LogonType", domainInfor.LogonType);
                        }
                        else
                        {
                            // The stored LogonType is parsed as an int and compared with the
                            // nullable input. For example, stored "3" and input 3 cause no write,
                            // and a null input never overwrites.
                            if (int.Parse(regKey.GetValue("LogonType")?.ToString()) != domainInfor.LogonType &&
                                domainInfor.LogonType != null)
                                regKey.SetValue("LogonType", domainInfor.LogonType);
                        }

                        break;

                    case "LDAP":
                        if (regKey.GetValue("PortNumber")?.ToString() == null)
                        {
                            if (domainInfor.PortNumber != null)
                                regKey.SetValue("PortNumber", domainInfor.PortNumber);
                        }
                        else
                        {
                            // The stored port is compared as an unsigned integer, so that "389"
                            // and 389 count as equal.
                            if (Convert.ToUInt32(regKey.GetValue("PortNumber")?.ToString()) !=
                                domainInfor.PortNumber && domainInfor.PortNumber != null)
                                regKey.SetValue("PortNumber", domainInfor.PortNumber);
                        }

                        if (regKey.GetValue("ServerName")?.ToString() != domainInfor.ServerName &&
                            !string.IsNullOrEmpty(domainInfor.ServerName))
                            regKey.SetValue("ServerName", domainInfor.ServerName);
                        break;
                }

                if (regKey.GetValue("FullDomain")?.ToString() != domainInfor.FullDomain
                    && !string.IsNullOrEmpty(domainInfor.FullDomain))
                    regKey.SetValue("FullDomain", domainInfor.FullDomain);
                if (regKey.GetValue("Protocol")?.ToString() != domainInfor.Protocol
                    && !string.IsNullOrEmpty(domainInfor.Protocol))
                    regKey.SetValue("Protocol", domainInfor.Protocol);
                // MaxRetry follows the same stored-versus-supplied rule as LogonType.
                if (regKey.GetValue("MaxRetry")?.ToString() != null)
                {
                    if (int.Parse(regKey.GetValue("MaxRetry")?.ToString()) != domainInfor.MaxRetry &&
                        domainInfor.MaxRetry != null)
                        regKey.SetValue("MaxRetry", domainInfor.MaxRetry);
                }
                else
                {
                    if (domainInfor.MaxRetry != null) regKey.SetValue("MaxRetry", domainInfor.MaxRetry);
                }

                register.Save();
                return true;
            }
            catch (Exception e)
            {
                Log.Error("EditDomain", e);
                throw e;
            }
        });
    }

    public async Task<bool> DeleteDomain(string alias)
    {
        return await Task.Run(() =>
        {
            try
            {
                // Deletion is blocked with false if any user's domain matches the alias, ignoring
                // case; the registry is opened only after this scan passes.
                var users = CreateTrsUser().GetUsers();
                var detect = true;
                foreach (IUser user in users)
                    if (user.Domain.ToLower() == alias.ToLower())
                    {
                        detect = false;
                        break;
                    }

                if (!detect) return false;
                var register = GetRegistryFactory().CreateRegistry(UserLogonFactoryKey);

                // Removes the alias subkey together with everything beneath it, then persists the
                // change.
                register.Domains.DeleteSubKeyTree(alias);
                register.Save();
                return true;
            }
            catch (Exception e)
            {
                Log.Error("DeleteDomain", e);
                throw e;
            }
        });
    }
}
