using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A DMS credential of a user or group: the DMS volume it opens, the DMS account and its
    /// password, DES-encrypted with the DMS account (MappedUserName) as key when sent, and with the
    /// owner's user name as key as stored and listed. isWarning marks a credential that failed
    /// verification.
    /// </summary>
    public class DmsCredentialModel
    {
        public long UserMappingKey { get; set; }
        public long UserKey { get; set; }
        public string UserName { get; set; }
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string MappedUserName { get; set; }
        public string EncryptedPassword { get; set; }
        public bool isWarning { get; set; }

        public DmsCredentialModel Data2Model(IUserMapping userMapping)
        {
            return new DmsCredentialModel
            {
                UserMappingKey = userMapping.ID,
                UserKey = userMapping.DataModel.UserKey,
                UserName = userMapping.User?.Name,
                Dms = userMapping.DataModel.Dms,
                Volume = userMapping.DataModel.Volume,
                MappedUserName = userMapping.DataModel.MappedUserName,
                EncryptedPassword = userMapping.DataModel.EncryptedPassword
            };
        }
    }
}
