using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList;

/// <summary>
/// The search the dossier list was left with, as the client sends it; its fields are kept as given and stored back unchanged.
/// </summary>
public class Search
{
    [JsonExtensionData]
    public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
}
