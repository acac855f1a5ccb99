/*
 * Keeps SSO profiles as JSON in subkeys of the SsoProfile key of the "User Logon" registry. Each
 * subkey name is the profile Id, its "default" value holds the serialized profile, and its
 * "ssoDmsMapping" value holds a JSON list of per-DMS, per-volume mappings. Every method builds a
 * fresh registry through GetRegistryFactory and calls Save after writing. Read methods log
 * failures and return an empty list or null, AddNew, Edit and Delete log and rethrow, and
 * SaveSsoProfileDmsMappings logs and returns false. Delete consults the users from CreateTrsUser
 * first, and the full mapping list merges stored data with volumes listed through ServiceHelper's
 * DMS manager.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Models;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// SsoProfileService Class
    /// </summary>
    public class SsoProfileService : ISsoProfileService
    {
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Private

        /// <summary>
        /// The user logon factory key
        /// </summary>
        private const string UserLogonFactoryKey = "User Logon";
        #endregion Private

        #region Dependancy Injection
        /// <summary>
        /// Gets or sets the create TRS user.
        /// </summary>
        [Dependency]
        public Func<IUser> CreateTrsUser { get; set; }

        /// <summary>
        /// Gets or sets the service helper.
        /// </summary>
        /// <value>
        /// The service helper.
        /// </value>
        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Gets or sets a registry factory functions.
        /// </summary>
        /// <value>
        /// The get registry factory.
        /// </value>
        public Func<RegistryFactory> GetRegistryFactory { get; set; }
        #endregion Dependancy Injection

        /// <summary>
        /// Initializes a new instance of the <see cref="SsoProfileService"/> class.
        /// </summary>
        /// <param name="registryFactory">The registry factory.</param>
        public SsoProfileService(
           Func<RegistryFactory> registryFactory
        )
        {
            // GetRegistryFactory has no [Dependency] attribute, so it is set from this constructor
            // argument; every registry access in the class invokes it.
            GetRegistryFactory = registryFactory;
        }
        /// <summary>
        /// Gets list of sso profiles
        /// </summary>
        /// <returns>List of sso profiles</returns>
        public List<SsoProfileModel> GetSsoProfiles()
        {
            // Created before the try so callers always get a list: if reading fails partway,
            // profiles added before the exception are still returned.
            List<SsoProfileModel> ssoProfiles = new List<SsoProfileModel>();
            try
            {
                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);
                // Each subkey under SsoProfile is one profile, and its name is the profile Id.
                var keys = regUserLogon.SsoProfile.GetSubKeys();
                foreach (var key in keys)
                {

                    // Convert.ToString turns a missing value into an empty string instead of null;
                    // a value that deserializes to null is skipped by the check below.
                    string jsonObject =System.Convert.ToString(key.GetValue("default"));

                    SsoProfileModel ssoProfileModel = JsonConvert.DeserializeObject<SsoProfileModel>(jsonObject);
                    if (ssoProfileModel != null)
                    {
                        // The Id is taken from the subkey name and overwrites any Id inside the
                        // JSON, so a listed profile's Id always matches the key that GetById, Edit
                        // and Delete open.
                        ssoProfileModel.Id = key.Name;
                        ssoProfiles.Add(ssoProfileModel);
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller sees whatever was collected so far.
                Log.Error("GetSsoProfiles", ex);
            }
            return ssoProfiles;
        }

        /// <summary>
        /// Gets the by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public SsoProfileModel GetById(string id)
        {
            SsoProfileModel ssoProfileModel = null;
            try
            {
                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);
                // The null-conditional means a missing subkey yields null, which Convert.ToString
                // makes empty, so an unknown id returns null without an exception.
                var valueJson =System.Convert.ToString(regUserLogon.SsoProfile.OpenSubKey(id,false)?.GetValue("default"));
                if (!string.IsNullOrEmpty(valueJson))
                {
                    ssoProfileModel = JsonConvert.DeserializeObject<SsoProfileModel>(valueJson);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetById", ex);
            }
            return ssoProfileModel;
        }

        /// <summary>
        /// Add new ssoprofile
        /// </summary>
        /// <param name="model">ssoProfile</param>
        /// <returns>true if success otherwise false</returns>
        public bool AddNew(SsoProfileModel model)
        {
            try
            {
                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);

                // Only an empty Id is replaced with a new GUID string. The model is changed in
                // place, so the caller can read the generated Id after the call; a supplied Id is
                // used as the subkey name as is.
                if (string.IsNullOrEmpty(model.Id)) {
                    model.Id = Guid.NewGuid().ToString();
                }
                
                string jsonItem = JsonConvert.SerializeObject(model);

                // The whole model, including its Id, is stored as the "default" value; nothing is
                // persisted until Save on the next line.
                regUserLogon.SsoProfile.CreateSubKey(model.Id).SetValue("default", jsonItem);
                regUserLogon.Save();
                return true;

            }
            catch (Exception ex)
            {
                Log.Error("AddNew", ex);
                // AddNew therefore either returns true or throws; it never returns false.
                throw ex;
            }

        }

        /// <summary>
        /// updates the existing sso profile
        /// </summary>
        /// <param name="model">ssoProfile</param>
        /// <returns>True if success otherwise false</returns>
        public bool Edit(SsoProfileModel model)
        {
            try
            {
                string jsonItem = JsonConvert.SerializeObject(model);

                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);
                // Edit opens the existing subkey only; if no profile has this Id the write is
                // skipped, yet Save still runs and true is returned, so Edit never creates a
                // profile.
                regUserLogon.SsoProfile.OpenSubKey(model.Id,false)?.SetValue("default", jsonItem);
                regUserLogon.Save();
                return true;

            }
            catch (Exception ex)
            {
                Log.Error("Edit", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete the specific sso profile item
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>true if success otherwise false</returns>
        public bool Delete(string id)
        {
            try
            {
                // A profile counts as in use only when an activated user of type SSO names this
                // id; inactive users or other user types do not block deletion.
                var usersList = CreateTrsUser().GetUsers(@private: false);
                var ssoProfileIsInUse = usersList.Any(x => x.IsActivated && x.UserType == UserType.SSO && x.SsoProfile == id);
                if (ssoProfileIsInUse)
                {
                    // Returning false here, rather than throwing, tells the caller the profile was
                    // kept because it is in use.
                    return false;
                }

                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);

                // Removing the whole subkey tree also drops the profile's ssoDmsMapping value.
                regUserLogon.SsoProfile.DeleteSubKeyTree(id);
                regUserLogon.Save();
                return true;

            }
            catch (Exception ex)
            {
                Log.Error("Delete", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Return dms sso mappings
        /// </summary>
        /// <param name="id">Sso profile Id</param>
        /// <param name="dms">Optional dms</param>
        /// <param name="fullList">optional fullList</param>
        /// <returns>sso dms mappings</returns>
        public List<SsoProfileDmsMapping> GetSsoProfileDmsMappings(string id, string dms, bool fullList)
        {
            List<SsoProfileDmsMapping> ssoDmsMapping = new List<SsoProfileDmsMapping>();
            try
            {
                // Without an id there is no subkey to read, so an empty list is returned.
                if (string.IsNullOrEmpty(id))
                {
                    Log.Error("id parameter should not be empty on $SaveSsoProfileDmsMappings");
                    return ssoDmsMapping;
                }
                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);
                var savedDmsMappings = new List<SsoProfileDmsMapping>();
                // There is no null-conditional here, so a missing profile subkey raises an
                // exception that the catch below turns into an empty list.
                var ssoProfileDmsMappingJson =System.Convert.ToString(regUserLogon.SsoProfile.OpenSubKey(id,false).GetValue("ssoDmsMapping"));
                if (!string.IsNullOrEmpty(ssoProfileDmsMappingJson))
                {
                    savedDmsMappings = JsonConvert.DeserializeObject<List<SsoProfileDmsMapping>>(ssoProfileDmsMappingJson);
                }
                // Without fullList only the stored mappings are returned, and the dms filter is
                // not applied.
                if (!fullList)
                {
                    return savedDmsMappings;
                }

                
                // get list of dms
                var serviceHelper = ServiceHelper();
                var dmsManager = serviceHelper.DmsManager;
                var driverNamesList = dmsManager.GetDriverNameList();

                foreach (var driverName in driverNamesList)
                {
                    // The dms filter is case-insensitive, so "abc" selects a driver named "ABC";
                    // an empty dms keeps every driver.
                    if (!string.IsNullOrEmpty(dms) && string.Compare(dms, driverName, true) != 0)
                    {
                        continue;
                    }
                    // dms endpoint
                    var driverEndpoint = dmsManager.GetDriverServiceEndpoint(driverName);
                    // Drivers without a service endpoint cannot list volumes and are left out.
                    if (string.IsNullOrEmpty(driverEndpoint))
                    {
                        continue;
                    }
                    // work on all the volumes
                    var metaRepository = serviceHelper.GetDmsMetaRepository();
                    var volumesList = metaRepository.Volumes(driverEndpoint);
                    foreach (var vol in volumesList)
                    {
                        // One entry per volume of each kept driver. Data comes from a stored
                        // mapping with the same Dms and Volume, compared case-sensitively, or is
                        // null when none exists, so the UI sees every volume whether mapped or
                        // not.
                        ssoDmsMapping.Add(new SsoProfileDmsMapping()
                        {
                            Dms = driverName,
                            Volume = vol.Name,
                            Data = savedDmsMappings.FirstOrDefault(x => x.Dms == driverName && x.Volume == vol.Name)?.Data
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error("GetSsoProfileDmsMappings", ex);
            }
            return ssoDmsMapping;
        }

        /// <summary>
        /// saves the sso dms mapping for the specific dms
        /// </summary>
        /// <param name="id">Sso profile Id</param>
        /// <param name="dms">Dms name</param>
        /// <param name="mapping">mapping items for the specific dms</param>
        /// <returns></returns>
        public bool SaveSsoProfileDmsMappings(string id, string dms, List<SsoProfileDmsMapping> mapping)
        {
            try
            {
                // Both values are required because stored entries are replaced per DMS.
                if ((string.IsNullOrEmpty(id) || string.IsNullOrEmpty(dms)))
                {
                    Log.Error("id or dms parameter should not be empty on $SaveSsoProfileDmsMappings");
                    return false;
                }

                RegistryFactory factory = GetRegistryFactory();
                IRegistry regUserLogon = factory.CreateRegistry(UserLogonFactoryKey);

                // fetch saved and remove current dms
                var storedMappingJson = System.Convert.ToString(regUserLogon.SsoProfile.OpenSubKey(id, false)?.GetValue("ssoDmsMapping"));
                // Loads the stored list, treating missing or null JSON as empty, and drops every
                // entry whose Dms equals dms exactly. For example, stored [A/v1, B/v2] saved for
                // dms A with [A/v1 Data "", A/v3 Data "x"] becomes [B/v2, A/v3].
                List<SsoProfileDmsMapping> savedDmsMappings = (string.IsNullOrEmpty(storedMappingJson)
                                                                    ? new List<SsoProfileDmsMapping>()
                                                                    : JsonConvert.DeserializeObject<List<SsoProfileDmsMapping>>(storedMappingJson) ?? new List<SsoProfileDmsMapping>())
                                                                    .Where(x => x.Dms != dms).ToList();

                // add new set
                savedDmsMappings.AddRange(mapping.Where(x => !string.IsNullOrEmpty(x.Data)));

                // save dms mappings
                var ssoDmsMappingJson = JsonConvert.SerializeObject(savedDmsMappings);
                // Uses CreateSubKey, not OpenSubKey as Edit does, and writes only the
                // ssoDmsMapping value, leaving the "default" profile JSON untouched.
                regUserLogon.SsoProfile.CreateSubKey(id).SetValue("ssoDmsMapping", ssoDmsMappingJson);
                regUserLogon.Save();
                return true;

            }
            catch (Exception ex)
            {
                Log.Error("SaveSsoProfileDmsMappings", ex);
                // Unlike AddNew, Edit and Delete, failures here are reported as false rather than
                // rethrown.
                return false;
            }
        }

        /// <summary>
        /// Resolves a new service helper on each call and returns the user currently held by its
        /// LoginService.
        /// </summary>
        public IUser GetLoginUser()
        {
          return  ServiceHelper().LoginService.User;
        }
        /// <summary>
        /// Reads the SSO access token from the same LoginService that supplies the logged-in user.
        /// </summary>
        public string GetSsoAccessToken()
        {
            return  ServiceHelper().LoginService.SsoAccessToken;
        }

    }
}
