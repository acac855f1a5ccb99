using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Configuration
{
    /// <summary>
    /// The eCTD templates the viewer has (one folder a template under TemplatePath.EctdConfigsPath,
    /// one folder a version under that) and the version a template opens with: the viewer setting
    /// "DefaultTemplateVersion.&lt;template&gt;" when set, else its highest version folder.
    /// </summary>
    public sealed class DefaultTemplateVersion
    {
        private static readonly Lazy<DefaultTemplateVersion> _instance = new Lazy<DefaultTemplateVersion>(() => new DefaultTemplateVersion());

        private DefaultTemplateVersion()
        {
        }

        public static DefaultTemplateVersion Instance => _instance.Value;

        public IEnumerable<string> GetAllTemplates()
        {
            return Directory.Exists(TemplatePath.EctdConfigsPath)
                ? Directory.GetDirectories(TemplatePath.EctdConfigsPath).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();
        }

        /// <summary>Empty when the template is unknown and no version is set for it.</summary>
        public string GetDefaultTemplateVersion(string templateName)
        {
            if (string.IsNullOrWhiteSpace(templateName))
            {
                return string.Empty;
            }
            var configured = ViewerAppSettings.GetViewerConfigValue("DefaultTemplateVersion." + templateName.Trim(), string.Empty);
            if (!string.IsNullOrWhiteSpace(configured))
            {
                return configured.Trim();
            }
            var folder = Path.Combine(TemplatePath.EctdConfigsPath, templateName.Trim());
            if (!Directory.Exists(folder))
            {
                return string.Empty;
            }
            return Directory.GetDirectories(folder).Select(Path.GetFileName)
                .OrderByDescending(v => Version.TryParse(v, out var parsed) ? parsed : new Version(0, 0))
                .ThenByDescending(v => v, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault() ?? string.Empty;
        }
    }
}
