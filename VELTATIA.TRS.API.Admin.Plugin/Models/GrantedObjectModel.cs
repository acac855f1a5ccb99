using System.Collections.Generic;
using Newtonsoft.Json;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.DB.Interface.Tables;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// An object with the access privileges granted on it for one product. Object holds the
    /// entity, or an ObjectModel when it travels to or from the client; eCTD objects also carry
    /// their region, and submissions their application and sequence number.
    /// </summary>
    public class GrantedObjectModel
    {
        public long ProductID { get; set; }

        [JsonConverter(typeof(ObjectModelConverter))]
        public dynamic Object { get; set; }

        public ObjectType TargetObjectType { get; set; }
        public string Region { get; set; }
        public long ApplicationKey { get; set; }
        public int SequenceNumber { get; set; }
        public IList<PrivilegeModel> AccessPrivileges { get; set; }
    }
}
