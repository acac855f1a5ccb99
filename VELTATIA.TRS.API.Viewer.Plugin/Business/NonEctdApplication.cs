/*
 * Builds the tree of a non-eCTD dossier directly from its folders in the DMS.
 * LoadNonEctdApplication makes a root node for the dossier's archive location and fills in its
 * first level, and TreeViewNodeExpand lists one more level under a node's FolderPath. Both go
 * through ReadChildren, which reads the DMS folder, orders its entries and turns each one into a
 * NonEctdLeaf. Every node carries the dossier key and the repository key passed down from the
 * root. The manager business is resolved anew on each call, for the user given to the constructor
 * or for the current user when that is null.
 */
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctd.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The tree of a non-eCTD dossier: its archive folder as the root, and the folders and files
    /// under a node read from the DMS when the node is expanded (folders first, each by name).
    /// </summary>
    public class NonEctdApplication : ViewerBaseBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NonEctdApplication));
        private readonly TrsVwrUser _user;

        public NonEctdApplication(TrsVwrUser user)
        {
            _user = user;
        }

        private INonEctdManagerBusiness GetNonEctdManagerBusiness()
        {
            // The data access is resolved with the constructor argument false and handed to the
            // manager together with the user.
            var dossierDBAccess = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
            return DIContainerAccess.Instance.Resolve<INonEctdManagerBusiness>(new List<object> { dossierDBAccess, _user ?? CurrentUser });
        }

        /// <summary>
        /// The dossier's root node with its first level; empty when the dossier is unknown.
        /// </summary>
        public List<NonEctdLeaf> LoadNonEctdApplication(long dossierKey, string isChangeAppearance, bool isTitle)
        {
            var dossier = GetNonEctdManagerBusiness().GetInitialDossier(dossierKey);
            // A dossier that is not found or has no archive location gives an empty list, not a
            // root without a folder.
            if (dossier == null || string.IsNullOrEmpty(dossier.ArchiveLocation))
            {
                return new List<NonEctdLeaf>();
            }

            // The root's ids are the dossier key as text, and it starts expanded with its children
            // already attached.
            var root = new NonEctdLeaf
            {
                Id = dossierKey.ToString(),
                NodeId = dossierKey.ToString(),
                Name = dossier.Name,
                NodeName = dossier.Name,
                Text = dossier.Name,
                NodeType = "Folder",
                IsFolder = bool.TrueString,
                FolderPath = dossier.ArchiveLocation,
                RepositoryKey = dossier.Repository?.Key.ToString(),
                ObjectKey = dossierKey,
                IsExpand = true
            };
            // The repository key read for the root is passed down, so every child node carries it
            // too.
            var children = ReadChildren(dossier.ArchiveLocation, dossierKey, root.RepositoryKey, isChangeAppearance, isTitle);
            root.Children = children.Cast<LeafBase>().ToList();
            root.HasChildren = children.Count > 0;
            return new List<NonEctdLeaf> { root };
        }

        /// <summary>
        /// The folders and files directly under the node's folder.
        /// </summary>
        public List<NonEctdLeaf> TreeViewNodeExpand(long dossierKey, NonEctdLeaf currentNode, string isChangeAppearance, bool isTitle)
        {
            // Without a folder path there is nothing to read, so an empty list comes back.
            if (currentNode == null || string.IsNullOrEmpty(currentNode.FolderPath))
            {
                return new List<NonEctdLeaf>();
            }

            return ReadChildren(currentNode.FolderPath, dossierKey, currentNode.RepositoryKey, isChangeAppearance, isTitle);
        }

        /// <summary>
        /// With isTitle a file shows its name without the extension; with isChangeAppearance
        /// ("true") folders show as plain nodes, without the folder flag that lets them expand.
        /// </summary>
        private List<NonEctdLeaf> ReadChildren(string folderPath, long dossierKey, string repositoryKey, string isChangeAppearance, bool isTitle)
        {
            List<IDmsObject> contents;
            try
            {
                // A null folder content counts as empty. A DMS error is logged with the folder and
                // dossier key, then rethrown to the caller.
                contents = DmsAccessUtil.GetFolderContent(DmsCredential, folderPath) ?? new List<IDmsObject>();
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot read the non-eCTD folder {folderPath} of dossier {dossierKey}.", ex);
                throw;
            }

            // Only the text "true", in any case, makes folders plain.
            var plainFolders = string.Equals(isChangeAppearance, bool.TrueString, StringComparison.OrdinalIgnoreCase);
            // Folders sort before files, and each group sorts by name ignoring case. For example,
            // folders "b" and "A" with file "a.pdf" come out as A, b, a.pdf.
            return contents
                .OrderBy(c => c.DmsType == DmsObjectType.DmsFile ? 1 : 0)
                .ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                .Select(c =>
                {
                    var isFile = c.DmsType == DmsObjectType.DmsFile;
                    var file = c as DmsFile;
                    // With isTitle, a file named "report.pdf" shows as "report"; folders always
                    // show their full name.
                    var text = isFile && isTitle ? Path.GetFileNameWithoutExtension(c.Name) : c.Name;
                    // Ids are the DMS full path. A file keeps its parent folder as FolderPath and
                    // its own path as FileUncPath, while a folder's FolderPath is its own path,
                    // which is what TreeViewNodeExpand reads. IsFolder is the text "True" or
                    // "False", and a file's extension loses its dot, so "report.pdf" gives "pdf".
                    return new NonEctdLeaf
                    {
                        Id = c.FullPath,
                        NodeId = c.FullPath,
                        Name = c.Name,
                        NodeName = c.Name,
                        Text = text,
                        DocumentTitle = text,
                        ObjectName = c.Name,
                        NodeType = isFile ? "File" : "Folder",
                        Extension = isFile ? Path.GetExtension(c.Name).TrimStart('.') : null,
                        IsFolder = (!isFile && !plainFolders).ToString(),
                        IsLeaf = isFile,
                        HasChildren = !isFile && !plainFolders,
                        FolderPath = isFile ? folderPath : c.FullPath,
                        FileUncPath = isFile ? c.FullPath : null,
                        DmsObjectId = file?.DmsFileObjectId,
                        Version = file?.VersionLabel,
                        RepositoryKey = repositoryKey,
                        ObjectKey = dossierKey
                    };
                })
                .ToList();
        }
    }
}
