using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.API.Core.Business
{
    /// <summary>
    /// One member of a compound document with its own members: the files the compound holds
    /// (Children, each with the folder it sits in as Parent and that folder's depth as LocalLevel)
    /// and the folders holding them, listed under the folder (or the compound itself) above them.
    /// </summary>
    public class CompoundDocumentEntry
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IDmsMetaRepository> GetDmsMetaRepository { get; set; }

        [Dependency]
        public Func<DmsFile, CompoundDocumentEntry> CreateCompoundDocumentEntry { get; set; }

        public CompoundDocumentEntry(DmsFile dmsFile)
        {
            Tag = dmsFile;
            Children = new List<CompoundDocumentEntry>();
            ChildrenFolders = new Dictionary<DmsObject, IList<DmsObject>>();
        }

        public DmsFile Tag { get; }

        public DmsObject Parent { get; private set; }

        public int LocalLevel { get; private set; }

        public IList<CompoundDocumentEntry> Children { get; }

        public IDictionary<DmsObject, IList<DmsObject>> ChildrenFolders { get; }

        /// <summary>
        /// Reads the members and folders of a compound document from the DMS, members that are
        /// compound documents themselves down to their last level. A plain file has none.
        /// </summary>
        public void Populate()
        {
            Children.Clear();
            ChildrenFolders.Clear();
            if (!(Tag is DmsCompound))
            {
                return;
            }

            var repo = GetDmsMetaRepository();
            var files = repo.FileGetCompoundChildren(Tag) ?? new List<DmsFile>();
            var parents = files.ToDictionary(f => f, f => repo.ObjectGetParent(f) as DmsFolder);
            // The compound's folders are those that hold its members.
            var folderById = parents.Values.Where(f => f != null).GroupBy(f => f.NativeObjectID).ToDictionary(g => g.Key, g => (DmsObject)g.First());
            var parentOf = new Dictionary<string, DmsObject>();
            foreach (var folder in folderById.Values)
            {
                var parent = repo.ObjectGetParent(folder);
                DmsObject key = parent != null && folderById.TryGetValue(parent.NativeObjectID ?? string.Empty, out var inCompound) ? inCompound : Tag;
                parentOf[folder.NativeObjectID] = key;
                if (!ChildrenFolders.TryGetValue(key, out var list))
                {
                    ChildrenFolders[key] = list = new List<DmsObject>();
                }
                list.Add(folder);
            }

            foreach (var file in files)
            {
                var child = CreateCompoundDocumentEntry(file);
                var parent = parents[file];
                if (parent != null && folderById.TryGetValue(parent.NativeObjectID ?? string.Empty, out var folder))
                {
                    child.Parent = folder;
                    child.LocalLevel = Depth(folder, parentOf);
                }
                if (Log.IsDebugEnabled)
                    Log.Debug($"Compound {Tag.Name}: member {file.Name} at level {child.LocalLevel}");
                child.Populate();
                Children.Add(child);
            }
        }

        private int Depth(DmsObject folder, Dictionary<string, DmsObject> parentOf)
        {
            var depth = 1;
            while (parentOf.TryGetValue(folder.NativeObjectID, out var parent) && !ReferenceEquals(parent, Tag) && depth <= parentOf.Count)
            {
                folder = parent;
                depth++;
            }
            return depth;
        }
    }
}
