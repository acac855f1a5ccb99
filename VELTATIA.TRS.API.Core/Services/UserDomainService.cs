/*
 * Reads user logon domain definitions from a registry-backed store and turns each one into a
 * UserDomainModel. Both public methods get the store through the injected RegistryFactory under
 * the fixed "User Logon" key. They copy a domain key's name as Alias and each of its values, by
 * name, into a dictionary, then GetObject sets the matching properties by reflection.
 * GetDomainInformation looks up one domain by alias, and GetDomains walks every subkey.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Unity;

namespace VELTATIA.TRS.API.Core.Services
{
    public class UserDomainService : IUserDomainService
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string UserLogonFactoryKey = "User Logon";

        /// <summary>
        /// Unity fills this through property injection, so it is null until the service is resolved
        /// from the container; both methods invoke the delegate on every call.
        /// </summary>
        [Dependency]
        public Func<RegistryFactory> GetRegistryFactory { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Configuration.Interface.IConfiguration> GetConfiguration { get; set; }

        #region Private Methods

        /// <summary>
        /// Builds a T through its parameterless constructor, then sets one public property per
        /// dictionary entry, by name. Every key must match a property of T exactly, or GetProperty
        /// returns null and SetValue throws. Each value's runtime type must also fit its property,
        /// or SetValue throws ArgumentException.
        /// </summary>
        private T GetObject<T>(Dictionary<string, object> dict)
        {
            var type = typeof(T);
            var obj = System.Activator.CreateInstance(type);

            foreach (var kv in dict)
            {
                type.GetProperty(kv.Key).SetValue(obj, kv.Value);
            }
            return (T)obj;
        } 
        #endregion

        #region Public Methods

        public UserDomainModel GetDomainInformation(string aliasName)
        {
            var reg = GetRegistryFactory.Invoke().CreateRegistry(UserLogonFactoryKey);
            // Opened read-only since only read here.
            var domain = reg.Domains.OpenSubKey(aliasName, false);
            if (domain != null)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // Values are added after Alias, so a stored value named Alias would make Add throw
                // ArgumentException.
                dict.Add("Alias", domain.Name);

                var vals = domain.GetValueNames();
                foreach (var value in vals)
                {
                    var v = domain.GetValue(value);
                    dict.Add(value, v);
                }
                // A domain key with no values yields null, not a model holding only Alias.
                if (vals.Length == 0)
                {
                    return null;
                }
                return GetObject<UserDomainModel>(dict);
            }
            else
            {
                return null;
            }
        }

        public List<UserDomainModel> GetDomains()
        {
            var list = new List<UserDomainModel>();
            var reg = GetRegistryFactory.Invoke().CreateRegistry(UserLogonFactoryKey);
            var subKeys = reg.Domains.GetSubKeys();
            foreach (var subKey in subKeys)
            {
                // Unlike GetDomainInformation, a subkey with no values here still produces a model
                // with only Alias set.
                if (subKey != null)
                {
                    var dict = new Dictionary<string, object>();
                    dict.Add("Alias", subKey.Name);

                    UserDomainModel userDomain;
                    var vals = subKey.GetValueNames();
                    foreach (var value in vals)
                    {
                        var v = subKey.GetValue(value);
                        dict.Add(value, v);
                    }
                    userDomain = GetObject<UserDomainModel>(dict);

                    list.Add(userDomain);
                }
            }
            return list;
        } 
        #endregion
    }
}
