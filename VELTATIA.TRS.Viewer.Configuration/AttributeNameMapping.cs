using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Configuration
{
    /// <summary>
    /// The regional attribute names a dossier metadata name is stored under, from the viewer setting
    /// "AttributeNameMapping.&lt;region&gt;.&lt;metadata name&gt;": names separated by ';' or ','.
    /// A region without the setting maps the name to nothing.
    /// </summary>
    public sealed class AttributeNameMapping
    {
        private const string KeyPrefix = "AttributeNameMapping";
        private static readonly Lazy<AttributeNameMapping> _instance = new Lazy<AttributeNameMapping>(() => new AttributeNameMapping());

        private AttributeNameMapping()
        {
        }

        public static AttributeNameMapping Instance => _instance.Value;

        public IEnumerable<string> GetAttributeNames(string metadataName, string regionName)
        {
            if (string.IsNullOrWhiteSpace(metadataName) || string.IsNullOrWhiteSpace(regionName))
            {
                return Enumerable.Empty<string>();
            }
            var value = ViewerAppSettings.GetViewerConfigValue($"{KeyPrefix}.{regionName.Trim().ToUpperInvariant()}.{metadataName.Trim()}", string.Empty);
            return value.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(n => n.Trim())
                        .Where(n => n.Length > 0)
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
        }
    }
}
