using System;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Admin.Plugin.Models;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Reads a granted object sent by the client as an ObjectModel, so the access logic can tell
    /// its entity type by TypeName.
    /// </summary>
    public class ObjectModelConverter : JsonCreationConverter<ObjectModel>
    {
        protected override ObjectModel Create(Type objectType, JObject jObject)
        {
            return new ObjectModel();
        }
    }
}
