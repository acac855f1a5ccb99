/*
 * Contract for a folder tree node with a name, absolute URI, parent and children; subfolders are
 * added as objects or by URL, and FindChild searches a given child list by name.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IFolder
    {
        string Name { get; }
        string AbsoluteUri { get; set; }
        IFolder Parent { get; set; }
        List<IFolder> Children { get; }
        bool AddSubFolder(IFolder subFolder);
        IFolder AddFolder(string folderUrl);
        void Clear();
        IFolder FindChild(List<IFolder> children, string name);
    }
}
