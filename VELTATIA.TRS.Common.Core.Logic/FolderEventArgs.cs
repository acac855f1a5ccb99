using System;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The folder an event is about.
    /// </summary>
    public class FolderEventArgs : EventArgs
    {
        public FolderEventArgs(IFolderObject folder)
        {
            Folder = folder;
        }

        public IFolderObject Folder { get; }
    }
}
