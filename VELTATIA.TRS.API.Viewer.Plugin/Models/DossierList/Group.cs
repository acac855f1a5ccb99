using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList;

/// <summary>
/// A column grouping of the dossier list, as the client sends it; its fields are kept as given and stored back unchanged.
/// </summary>
public class Group
{
    [JsonExtensionData]
    public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
}
