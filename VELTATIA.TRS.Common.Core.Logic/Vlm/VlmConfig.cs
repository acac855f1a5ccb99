/*
 * Reads one stored config value, and writes the five password settings, through a repository made
 * by the injected factory. Each public method gets a fresh repository and disposes it when it
 * ends. For each password value, the write looks up its row under the "Password Settings" config
 * name. It updates that row if it exists and adds one if not.
 */
using System;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// The link manager's settings in velvovo_config: one value by config and value name, and the
    /// password settings it edits.
    /// </summary>
    [Serializable]
    public class VlmConfig : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string PasswordSettings = "Password Settings";

        [Dependency]
        public Func<IDBConfigRepository> GetDBConfigRepository { get; set; }

        [InjectionConstructor]
        public VlmConfig()
        {
        }

        /// <summary>
        /// { true, value } when the value is stored, { false, "" } when it is not.
        /// </summary>
        public object[] GetConfigValueFromDB(string configName, string valueName)
        {
            using (IDBConfigRepository repository = GetDBConfigRepository())
            {
                VelvovoConfig config = repository.GetConfig(configName, valueName);
                // A stored null comes back as an empty string, so callers should check element 0
                // rather than the value. For example, a missing row gives { false, "" }.
                return config == null
                    ? new object[] { false, string.Empty }
                    : new object[] { true, config.StringValue ?? string.Empty };
            }
        }

        /// <summary>
        /// Stores the password settings under "Password Settings", adding the values not stored yet.
        /// </summary>
        public void UpdatePasswordSettingInDB(string minPassword, string maxPassword, string passwordExpire, string consecutiveFail, string combineAlphaNum)
        {
            // One repository serves all five writes and is disposed after the last one.
            using (IDBConfigRepository repository = GetDBConfigRepository())
            {
                SetValue(repository, "Minimum Password", minPassword);
                SetValue(repository, "Maximum Password", maxPassword);
                SetValue(repository, "Password Expiration", passwordExpire);
                SetValue(repository, "Consecutive Failure", consecutiveFail);
                SetValue(repository, "Combine AlphaNumeric", combineAlphaNum);
            }
        }

        private static void SetValue(IDBConfigRepository repository, string valueName, string value)
        {
            VelvovoConfig config = repository.GetConfig(PasswordSettings, valueName);
            // This is an upsert: a missing row is added with the value, and an existing row has
            // its value changed in place and is then saved with Update.
            if (config == null)
            {
                repository.AddNew(new VelvovoConfig { ConfigName = PasswordSettings, ValueName = valueName, StringValue = value });
            }
            else
            {
                config.StringValue = value;
                repository.Update(config);
            }
            // The doubled backslash is one literal backslash, so this logs, for example, "Password
            // Settings\Minimum Password set".
            Log.DebugFormat("{0}\\{1} set", PasswordSettings, valueName);
        }

        public override void Dispose()
        {
            // Only the factory is dropped, because each repository was already disposed by its
            // method's using block.
            GetDBConfigRepository = null;
        }
    }
}
