using System.Collections.Generic;
using System.Linq;
using System;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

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
