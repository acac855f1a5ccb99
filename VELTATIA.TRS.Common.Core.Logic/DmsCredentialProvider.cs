using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The DMS credential of the logged-on user: the user's name and password, and the user's own
    /// DMS mappings as stored in velvovo_usermapping. A mapping's password is stored encrypted with
    /// the user's name; the DMS drivers read it encrypted with the mapped user name.
    /// </summary>
    public class DmsCredentialProvider : IDmsCredentialProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<ILoginService> GetLoginService { get; set; }

        [Dependency]
        public Func<IUserMapping> GetUserMapping { get; set; }

        public CryptographyAlgorithm EncryptionConfiguration
        {
            get
            {
                return Enum.TryParse(AppSetting.CryptographyDBAlgorithm, out CryptographyAlgorithm algorithm) ? algorithm : CryptographyAlgorithm.Sha512;
            }
        }

        /// <summary>
        /// Null while no user is logged on.
        /// </summary>
        public DmsCredential GetDmsCredential()
        {
            IUser user = GetLoginService().User;
            if (user == null) return null;

            var credential = new DmsCredential
            {
                UserName = user.DataModel.UserName,
                Password = user.DataModel.EncryptedPassword,
                DmsMappings = new List<DmsMapping>()
            };

            CryptographyProvider cryptographyProvider = CryptographyProvider.InitializeFactories();
            foreach (IUserMapping userMapping in GetUserMapping().GetUserMappingList(user))
            {
                var mapping = userMapping.DataModel;
                string password = userMapping.UserPassword?.DecryptValue ?? string.Empty;
                credential.DmsMappings.Add(new DmsMapping
                {
                    Dms = mapping.Dms,
                    Volume = mapping.Volume,
                    MappedUserName = mapping.MappedUserName,
                    EncryptedPassword = cryptographyProvider.ExecuteCreation(EncryptionConfiguration, password, false, mapping.MappedUserName).EncryptValue
                });
            }

            if (Log.IsDebugEnabled) Log.Debug($"GetDmsCredential: {credential.DmsMappings.Count} DMS mapping(s) of '{credential.UserName}'");
            return credential;
        }
    }
}
