/*
 * Builds a folder tree from slash-separated paths. Every Folder instance shares one static list of
 * root folders, so AddFolder on any instance adds to the same set of roots. Child names are unique
 * within a parent, and names are compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class Folder : IFolder
    {
        /// <summary>
        /// This list is static, so it is shared across all instances. Clear replaces it for every
        /// Folder.
        /// </summary>
        private static List<IFolder> _rootFolders = new List<IFolder>();
        private List<IFolder> _children = new List<IFolder>();
        private string _name = null;
        private IFolder _parent = null;

        public Folder(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public List<IFolder> RootFolders
        {
            get { return _rootFolders; }
        }


        public string AbsoluteUri { get; set; }

        public IFolder Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public List<IFolder> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// If a sibling already has the same name (case-insensitive), nothing is added, Parent is
        /// left unchanged, and the method returns false.
        /// </summary>
        public bool AddSubFolder(IFolder subFolder)
        {
            var fd = FindChild(_children, subFolder.Name);
            if (fd != null) return false;
            _children.Add(subFolder);
            subFolder.Parent = this;
            return true;
        }

        /// <summary>
        /// The path is split on '/' and each segment is found or created in turn. For example,
        /// "m1/eu/10-cover" reuses or creates root "m1", then "eu" with AbsoluteUri "m1/eu", then
        /// "10-cover" with AbsoluteUri "m1/eu/10-cover", which is returned.
        /// </summary>
        public IFolder AddFolder(string folderUrl)
        {
            if (string.IsNullOrEmpty(folderUrl)) return null;

            // Empty segments from a leading, trailing or doubled '/' are kept and become folders
            // with empty names.
            var sub = folderUrl.Split(System.IO.Path.AltDirectorySeparatorChar);
            var folder = FindChild(_rootFolders, sub[0]);
            if (folder == null)
            {
                folder = new Folder(sub[0]);
                folder.AbsoluteUri = sub[0];
                _rootFolders.Add(folder);
            }

            IFolder parentFolder = folder;
            for (int i = 1; i < sub.Length; i++)
            {
                folder = FindChild(parentFolder.Children, sub[i]);
                if (folder == null)
                {
                    folder = new Folder(sub[i]);
                    // A new folder's AbsoluteUri is the path rebuilt from the first i+1 segments,
                    // not the full input path.
                    folderUrl = string.Join(System.IO.Path.AltDirectorySeparatorChar.ToString(), sub, 0, i + 1);
                    folder.AbsoluteUri = folderUrl;
                    parentFolder.AddSubFolder(folder);
                }
                parentFolder = folder;
            }
            return parentFolder;
        }

        /// <summary>
        /// A new list is assigned instead of clearing the old one, so any earlier reference
        /// obtained from RootFolders still holds the old roots.
        /// </summary>
        public void Clear()
        {
            _rootFolders = new List<IFolder>();
        }


        /// <summary>
        /// A null or empty list returns null, and otherwise the first child whose name matches
        /// case-insensitively is returned.
        /// </summary>
        public IFolder FindChild(List<IFolder> children, string name)
        {
            if (children == null || children.Count == 0) return null;
            return
                children.FirstOrDefault(
                    f =>
                        {
                         return string.Compare(f.Name, name, true) == 0;
                        });
        }
    }
}
