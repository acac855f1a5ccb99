using System;

namespace VELTATIA.TRS.Viewer.Configuration
{
    /// <summary>
    /// The title a deleted leaf shows in the outline tree: the viewer setting
    /// "DeletedNodeTitle.&lt;region&gt;", else "DeletedNodeTitle"; empty when neither is set.
    /// </summary>
    public sealed class DeletedNodeTitleConfiguration
    {
        private static readonly Lazy<DeletedNodeTitleConfiguration> _instance = new Lazy<DeletedNodeTitleConfiguration>(() => new DeletedNodeTitleConfiguration());

        private DeletedNodeTitleConfiguration()
        {
        }

        public static DeletedNodeTitleConfiguration Instance => _instance.Value;

        public string GetDeletedNodeTitle(string region)
        {
            var title = string.IsNullOrWhiteSpace(region)
                ? string.Empty
                : ViewerAppSettings.GetViewerConfigValue("DeletedNodeTitle." + region.Trim().ToUpperInvariant(), string.Empty);
            return string.IsNullOrWhiteSpace(title) ? ViewerAppSettings.GetViewerConfigValue("DeletedNodeTitle", string.Empty) : title;
        }
    }
}
