using System;
using System.IO;
using System.Xml;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    /// <summary>
    /// Resolves stylesheets, imports and documents only from local files inside one folder; any
    /// other address (a remote URL or a path outside the folder) is refused.
    /// </summary>
    public sealed class FolderXmlResolver : XmlUrlResolver
    {
        private readonly string _folder;

        public FolderXmlResolver(string folder)
        {
            _folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// True when the path is a local file inside the folder.
        /// </summary>
        public bool Holds(string path)
        {
            return Path.GetFullPath(path).StartsWith(_folder, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            if (absoluteUri == null || !absoluteUri.IsFile || !Holds(absoluteUri.LocalPath))
            {
                throw new XmlException("The address is outside the stylesheet folder: " + absoluteUri);
            }
            return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }
    }
}
