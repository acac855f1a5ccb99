using System;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public partial class JobDossierManager
    {
        /// <summary>
        /// How deep the folder lies below the repository folder, as the discovery counts it: a
        /// folder directly in the repository is level 1.
        /// </summary>
        private static int GetSearchingLevel(string repositoryPath, string folderPath)
        {
            var root = (repositoryPath ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
            var folder = (folderPath ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
            if (root.Length == 0 || !folder.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            return Math.Max(1, folder.Substring(root.Length + 1).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Count());
        }
    }
}
