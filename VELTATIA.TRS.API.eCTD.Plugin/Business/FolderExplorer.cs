using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using Unity;
using VELTATIA.TRS.Common.Win.Interface;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Collections.Generic;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;


namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class FolderExplorer : BaseLogic, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private enum LeafView
        {
            File_Name,
            Title,
            Application_Explorer
        }

        private enum PathType
        {
            Folders,
            Sequence,
            Href,
            File,
            Module
        }
        private enum AuditTrailOperation
        {
            Create,
            Delete
        }

        #region Dependency injections

        [Dependency]
        public Func<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> GetTrsApplication { get; set; }
        [Dependency]
        public Func<EctdDragDrop> CreateEctdDragDrop { get; set; }
        [Dependency]
        public Func<LeafPropertiesLogic> LeafPropertiesLogic { get; set; }
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerLogic { get; set; }

        #endregion

        /// <summary>
        /// Gives "File Name", "Title" and "Application Explorer" in declaration order. BuildTree
        /// turns spaces back into underscores to parse them.
        /// </summary>
        public Task<String[]> LoadLeafViewFilter()
        {
            Array enumValArray = Enum.GetValues(typeof(LeafView));
            var enumValues = new String[enumValArray.Length];

            for (int i = 0; i < enumValArray.Length; i++)
            {
                enumValues[i] = enumValArray.GetValue(i).ToString().Replace("_", " ");
            }

            return Task.FromResult(enumValues);
        }
        /// <summary>
        /// With no version given, the first DTD info not marked outdated is used. Null comes back
        /// when the package lookup fails.
        /// </summary>
        protected FrameworkCommon ICHFrameworkCommonLogic(string ichDtdVersion)
        {
            if (string.IsNullOrEmpty(ichDtdVersion))
            {
                ichDtdVersion = GetTrsApplication().IchDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.IchDTDVersion;
            }
            return (((GetTrsApplication().FindIchMefPackage(ichDtdVersion) as IClientMefPackage)?.EctdIchDtd as ClientIchDtd)?.ICHFrameworkCommonLogic);
        }
        /// <summary>
        /// Returns null rather than a task when auto-load is off for the user and no refresh is
        /// forced, when ectdApp is null, or when the sequence is not found. bool.Parse throws on a
        /// stored property that is not "True" or "False". "&lt;&lt;ALL&gt;&gt;" selects every
        /// submission.
        /// </summary>
        public Task<RefreshTreeModel> RefreshTree(string selectedSequence, IEctdApplication ectdApp, bool forceRefresh, string selectedLeafView)
        {
            if (!forceRefresh && !bool.Parse(ServiceHelper.PropertyService.GetProperty(
                    "ECTDTree.AutoLoad." + ServiceHelper.LoginService.User.Name, "True")))
            {
                return null;
            }

            var treeFolderModel = new FolderExplorerNode();
            if (ectdApp == null)
            {
                return null;
            }
            var subs = new SubmissionCollection();
            if (StringHelper.Equals(selectedSequence, (string)"<<ALL>>", true, true, true))
            {
                foreach (ISubmission sub in ectdApp.Submissions)
                {
                    subs.Add(sub);
                }
            }
            else
            {
                var selSub = ((SubmissionCollection)ectdApp.Submissions)[selectedSequence];
                if (selSub == null)
                {
                    return null;
                }
                subs.Add(selSub);
            }

            FolderExplorerNode subNode = null;
            var htNoEditFolders = new List<string>();
            foreach (ISubmission sub in subs)
            {
                subNode = new FolderExplorerNode();
                subNode.Name = sub.Name;
                subNode.Key = sub.Name;
                // The "S_" and "L_" id prefixes are parsed elsewhere and must stay as they are.
                subNode.Id = "S_" + sub.ID;
                subNode.ParentId = "0";
                subNode.Visible = true;
                subNode.Tag = "submission";
                treeFolderModel.Children.Add(subNode);

                IDictionary slNodePath = new System.Collections.Generic.Dictionary<string, object>();
                RecGetLeafs(sub.RootNodeGroup.RootFolder, slNodePath, htNoEditFolders);
                BuildTree(treeFolderModel, subNode, slNodePath, selectedLeafView);

            }

            // Only the direct children of each submission node are sorted by name; deeper levels
            // keep insertion order.
            if (treeFolderModel.Children != null && treeFolderModel.Children.Count() > 0)
            {
                foreach (FolderExplorerNode module in treeFolderModel.Children)
                {
                    if (module != null && module.Children != null)
                    {
                        module.Children = module.Children.OrderBy(module => module.Name).ToList();
                    }
                }
            }
            var treeModel = new RefreshTreeModel
            {
                TreeFolder = treeFolderModel,
                HtNoEditFolders = htNoEditFolders
            };

            return Task.FromResult(treeModel);
        }

        public Task<FolderExplorerPrivilege> GetPrivilege(IEctdApplication ectdApp)
        {
            var privilege = new FolderExplorerPrivilege();
            privilege.HasReadPriv = ectdApp.Privileges.GetPrivilege(AccessPrivileges.Read);
            privilege.HasWritePriv = ectdApp.Privileges.GetPrivilege(AccessPrivileges.Write);
            privilege.HasDeletePriv = ectdApp.Privileges.GetPrivilege(AccessPrivileges.Delete);

            return Task.FromResult(privilege);
        }

        /// <summary>
        /// Folder keys are canonical paths that start with the sequence name, such as "0001/m1/eu".
        /// A folder known only from a leaf href is first stored as "TEMP:" plus its path. After the
        /// walk, each TEMP entry is dropped if a real folder holds the same path, or renamed to the
        /// plain path otherwise. The copy is needed because removing keys from the dictionary while
        /// enumerating it throws.
        /// </summary>
        private void RecGetLeafs(IFolderObject rootFolder, IDictionary slNodePath, List<string> htNoEditFolders)
        {
            IDictionary slLeafPath = new System.Collections.Generic.Dictionary<string, object>();
            RecGetFolders(rootFolder, slNodePath, slLeafPath, htNoEditFolders);

            // Remove unnecessary keys in Hashtable that is saved for Tree building
            var slNodePathCopy = new System.Collections.Generic.Dictionary<string, object>(slNodePath as System.Collections.Generic.Dictionary<string, object>);
            foreach (string key in slNodePathCopy.Keys)
            {
                if (key.StartsWith("TEMP:"))
                {
                    // Substring(5) strips the five-character "TEMP:" marker.
                    var keyOrg = key.Substring(5);
                    if ((slNodePath as System.Collections.Generic.Dictionary<string, object>).ContainsKey(keyOrg))
                    {
                        slNodePath.Remove(key);
                    }
                    else
                    {
                        slNodePath.Remove(key);
                        slNodePath.Add(keyOrg, new LeafObjectCollection());
                    }
                }
            }

            // Every leaf path received either a real or a TEMP key during the walk, so each leaf
            // collection finds its key here. Only values of existing keys are replaced; no keys
            // are added.
            System.Threading.Tasks.Parallel.ForEach(slLeafPath.Keys.Cast<string>(), key =>
            {
                if (slNodePath.Contains(key))
                {
                    slNodePath[key] = slLeafPath[key];
                }

            });
        }

        /// <summary>
        /// Depth-first walk. Deleted and Annotation leaves are left out. A leaf's folder key is the
        /// sequence name plus the directory of its href. Folder keys are trimmed of slashes at both
        /// ends.
        /// </summary>
        private void RecGetFolders(IFolderObject folder, IDictionary slNodePath, IDictionary slLeafPath, List<string> htNoEditFolders)
        {
            var sequnceName = folder.Submission.Name;
            // Load leaf objects of this folder;
            foreach (ILeafObject leaf in folder.GetLeafNodes())
            {
                if (leaf.Operation != Operation.Delete && leaf.LeafType != LeafType.Annotation)
                {
                    var path = leaf.Submission.Name + "/" + GetPath(leaf.xlinkHref, PathType.Folders);
                    path = new PathHelper().Canonicalize(path, true);
                    LeafObjectCollection leafList2;
                    if (!slLeafPath.Contains(path))
                    {
                        leafList2 = new LeafObjectCollection();
                        slLeafPath.Add(path, leafList2);
                    }
                    else
                    {
                        leafList2 = slLeafPath[path] as LeafObjectCollection;
                    }
                    leafList2.Add(leaf);

                    if (!slNodePath.Contains(path) && !slNodePath.Contains("TEMP:" + path))
                    {
                        slNodePath.Add("TEMP:" + path, new LeafObjectCollection());
                    }
                }
            }

            FrameworkCommon frameworkCommonLogic = ICHFrameworkCommonLogic(folder.Submission?.IchVersion);
            // Load child folders of this folder;
            foreach (IFolderObject subFolder in folder.SubFolders)
            {
                // Folders with an empty LeafPath or containing '$' get no node of their own, but
                // their subfolders are still walked. Module 3 folders use the product path when it
                // is non-empty.
                if (subFolder.LeafPath != "" && subFolder.LeafPath.IndexOf("$") == -1)
                {
                    var leafPath = subFolder.LeafPath;
                    if (subFolder.Module == Modules.Module3)
                    {
                        var path = frameworkCommonLogic.ResetFolderPathForProducts(subFolder);
                        leafPath = path == string.Empty ? leafPath : path;
                    }
                    var path1 = subFolder.Submission.Name + "/" + leafPath;
                    path1 = new PathHelper().Canonicalize(path1, true);
                    path1 = path1.Trim('/');

                    if (!slNodePath.Contains(path1))
                    {
                        slNodePath.Add(path1, new LeafObjectCollection());
                    }

                    // Holds each template folder path once, across all submissions shown.
                    if (!htNoEditFolders.Contains(path1))
                    {
                        htNoEditFolders.Add(path1);
                    }
                }
                RecGetFolders(subFolder, slNodePath, slLeafPath, htNoEditFolders);
            }
        }

        /// <summary>
        /// Given "0001/m1/eu/a.pdf": Folders gives "0001/m1/eu", Sequence "0001", Href
        /// "m1/eu/a.pdf", File "a.pdf" and Module "M1". With no slash, Folders and Sequence throw
        /// inside the try, so the input comes back unchanged. Href and File return the whole
        /// string, because -1 + 1 = 0.
        /// </summary>
        private string GetPath(string path, PathType pathType)
        {

            try
            {
                switch (pathType)
                {
                    case PathType.Folders:
                        return path.Substring(0, path.LastIndexOf("/"));
                    case PathType.Sequence:
                        return path.Substring(0, path.IndexOf("/"));
                    case PathType.Href:
                        return path.Substring(path.IndexOf("/") + 1);
                    case PathType.File:
                        return path.Substring(path.LastIndexOf("/") + 1);
                    case PathType.Module:
                        return path.Substring(path.IndexOf("/") + 1, 2).ToUpper();    // 2 represents number of charaters representing module e.g. m5, m2 etc
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetPath throw an error", ex);
            }
            return path;
        }

        /// <summary>
        /// Folder nodes give null. Leaf ids such as "L_123" give 123.
        /// </summary>
        private ILeafObject FolderExplorerNode2LeafObject(FolderExplorerNode node, IEctdApplication app)
        {
            ILeafObject leaf = null;
            if (node.IsLeaf)
            {
                long leafId = Convert.ToInt64(node.Id.Replace("L_", ""));
                leaf = app.GetLeaf(leafId);
            }

            return leaf;
        }

        /// <summary>
        /// Throws when the path has no slash.
        /// </summary>
        private String GetParentPath(string childPath)
        {
            return childPath.Substring(0, childPath.LastIndexOf("/"));
        }

        /// <summary>
        /// Returns null for a missing or leaf node, a key starting with "S_", or an empty tag. The
        /// new folder's Key and Tag extend the parent's Tag, and it goes to the top of the list
        /// without an Id.
        /// </summary>
        private FolderExplorerNode CreateNewFolder(FolderExplorerNode currentNode, string newName)
        {
            if (currentNode == null || currentNode.IsLeaf || currentNode.Key.StartsWith("S_") || currentNode.Tag.ToString() == "")
            {
                return null;
            }
            var folderModel = new FolderExplorerNode();
            folderModel.Name = newName;
            folderModel.Tag = currentNode.Tag + "/" + newName;
            folderModel.Key = currentNode.Tag + "/" + newName;
            currentNode.Children.Insert(0, folderModel);

            return folderModel;
        }

        /// <summary>
        /// Walks cumulative keys "0001", then "0001/m1", and so on, adding folders that do not
        /// exist yet. SingleOrDefault throws if two children share a key.
        /// </summary>
        private FolderExplorerNode GetTargetNode(FolderExplorerNode treeNode, string targetNodeKey)
        {
            if (treeNode.Key == targetNodeKey)
                return treeNode;

            var targetKey = targetNodeKey.Split('/');
            if (targetKey == null || targetKey.Length == 0)
            {
                return null;
            }
            FolderExplorerNode previous = treeNode;
            String keyTemp = "";

            foreach (var subKey in targetKey)
            {
                keyTemp += subKey;
                FolderExplorerNode newNode = previous.Children.SingleOrDefault(n => n.Key == keyTemp);
                if (newNode != null)
                {
                    previous = newNode;
                }
                else
                {
                    previous = CreateNewFolder(previous, subKey);
                }

                keyTemp += "/";
            }
            return previous;
        }

        /// <summary>
        /// Rebuilds the tree with forceRefresh, so a drop works even when auto-load is off for the
        /// user. The result pairs a message type with a resource key and its argument. A default
        /// pair (null key) is returned on success and for Reference leaves, which are never moved.
        /// </summary>
        public async Task<KeyValuePair<string, string[]>> DragDrop(string selectedSequence, string selNodeKey, string targetNodeKey, bool isConfirm, IEctdApplication ectdApp)
        {
            var treeTask = await RefreshTree(selectedSequence, ectdApp, true, "File Name");
            KeyValuePair<string, string[]> result = new KeyValuePair<string, string[]>();
            var treeFolder = treeTask.TreeFolder;
            string oldLeafPath = "";
            var leafLogic = LeafPropertiesLogic();
            FolderExplorerNode selNode = treeFolder.GetNodeFromKey(selNodeKey);
            FolderExplorerNode targetNode = GetTargetNode(treeFolder, targetNodeKey);
            if (selNode == null)
            {
                // Maybe, leaf was deleted that time
                // Try to find leaf out of Dictionary found
                try
                {
                    // Leaf keys end in "_<id>", e.g. "0001/m1/a.pdf_42" gives 42. A non-numeric
                    // tail throws and falls through to the RemovedLeaf warning.
                    long leafId = Convert.ToInt64(selNodeKey.Substring(selNodeKey.LastIndexOf("_") + 1));
                    ILeafObject leaf = ectdApp.GetLeaf(leafId);
                    if (leaf == null)
                    {
                        result = new KeyValuePair<string, string[]>(MessageType.Warning.ToString(), new string[] { "FolderExplorer.RemovedLeaf", selNodeKey });
                        return await Task.FromResult(result);
                    }
                    if (leaf != null)
                    {
                        var fileName = GetPath(leaf.HRef, PathType.File);
                        FolderExplorerNode newlyCreated = new FolderExplorerNode();
                        newlyCreated.Name = fileName;
                        newlyCreated.Key = leaf.Submission.Name + "/" + GetPath(leaf.xlinkHref, PathType.Folders) + "/" + fileName + "_" + leaf.ID;
                        newlyCreated.FileTypeImage = ApplicationExplorerLogic().GetFileTypeImage(leaf);
                        newlyCreated.Visible = true;
                        newlyCreated.Tag = "leaf";
                        newlyCreated.IsLeaf = true;
                        newlyCreated.Id = "L_" + leaf.ID;
                        newlyCreated.Href = leaf.HRef;
                        newlyCreated.LeafNodeStatus = leaf.LeafNodeStatus.ToString();
                        newlyCreated.LeafType = leaf.LeafType.ToString();
                        newlyCreated.Children = null;
                        selNode = newlyCreated;
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("DragDrop threw an exeptions: ", ex);
                    }
                }

                if (selNode == null)
                {
                    result = new KeyValuePair<string, string[]>(MessageType.Warning.ToString(), new string[] { "FolderExplorer.RemovedLeaf", selNodeKey });
                    return await Task.FromResult(result);
                }
            }

            // save selNode to be moved into another folder
            var targetFolder = new FolderExplorerNode
            {
                Children = selNode.Children,
                FileTypeImage = selNode.FileTypeImage,
                Href = selNode.Href,
                Id = selNode.Id,
                IsEditable = selNode.IsEditable,
                IsLeaf = selNode.IsLeaf,
                Visible = selNode.Visible,
                Key = selNode.Key,
                LeafNodeStatus = selNode.LeafNodeStatus,
                LeafType = selNode.LeafType,
                Name = selNode.Name,
                Tag = selNode.Tag
            };
            targetFolder.Key = selNode.Key;

            // if dragging node is type Leaf
            var selectedLeaf = FolderExplorerNode2LeafObject(selNode, ectdApp);
            // Taken from the key before the href changes; the audit entries below need the old
            // location.
            string oldParentPath = GetParentPath(selNode.Key);
            if (selectedLeaf.LeafType == LeafType.Reference)
            {
                return await Task.FromResult(result);
            }

            var selectedLeafHref = selectedLeaf.HRef;
            var filePath = GetFilePath(selectedLeaf, out result);
            if (string.IsNullOrEmpty(filePath)) {  return await Task.FromResult(result); }
            leafLogic.SelectedSubmission = selectedLeaf.Submission;
            int maxHrefLength = leafLogic.GetMaxHrefLength(selectedLeaf.Submission);

            // Update leaf href
            if (FolderExplorerNode2LeafObject(targetNode, ectdApp) == null)
            {
                // Tag minus its sequence segment plus the file name. For example, "0001/m1/eu"
                // with "x/a.pdf" gives "m1/eu/a.pdf". isConfirm can override an invalid href only
                // in this folder branch; the leaf branch below always rejects.
                var href = GetPath(targetNode.Tag.ToString(), PathType.Href) + "/" + GetPath(selectedLeaf.HRef, PathType.File);
                if (!selectedLeaf.IsValidHref(href, maxHrefLength) && !isConfirm)
                {
                    result = new KeyValuePair<string, string[]>(MessageType.Validation.ToString(), new string[] { "FolderExplorer.InvalidHref", selectedLeaf.HRef });
                    return await Task.FromResult(result);
                }

                oldLeafPath = targetNode.Tag.ToString();
                if (!IsValidToCopy(selectedLeaf, filePath, oldLeafPath))
                {
                    var fullPath = filePath + selectedLeaf.HRef;
                    fullPath = fullPath.Replace('/', '\\').ToUpper();
                    result = new KeyValuePair<string, string[]>(MessageType.Fatal.ToString(), new string[] { "FolderExplorer.InvalidPath", fullPath });
                    return await Task.FromResult(result);
                }
                selectedLeaf.HRef = href;

                targetNode.Children.Insert(0, targetFolder);
                // Folder creation is audited only when the inserted node is the target's sole
                // child, meaning the folder was empty before.
                if (targetNode.Children.Count <= 1)
                {
                    AuditTrailFolderAction(treeFolder, targetNode, selectedLeaf, AuditTrailOperation.Create, ectdApp);
                }
            }
            else // Dropping node is allowded to put new node
            {
                var newLeafPath = GetPath(targetNode.Key.ToString(), PathType.Folders);

                var href = GetPath(newLeafPath, PathType.Href) + "/" + GetPath(selectedLeaf.HRef, PathType.File);
                if (!selectedLeaf.IsValidHref(href, maxHrefLength))
                {
                    result = new KeyValuePair<string, string[]>(MessageType.Validation.ToString(), new string[] { "FolderExplorer.InvalidHref", selectedLeaf.HRef });
                    return await Task.FromResult(result);
                }

                oldLeafPath = GetParentPath(targetNode.Key);
                if (!IsValidToCopy(selectedLeaf, filePath, oldLeafPath))
                {
                    var fullPath = filePath + selectedLeaf.HRef;
                    fullPath = fullPath.Replace('/', '\\').ToUpper();
                    result = new KeyValuePair<string, string[]>(MessageType.Fatal.ToString(), new string[] { "FolderExplorer.InvalidPath", fullPath });
                    return await Task.FromResult(result);
                }
                selectedLeaf.HRef = href;

                targetFolder.Key = newLeafPath + "/" + GetPath(selectedLeaf.HRef, PathType.File);
                var parent = treeFolder.GetNodeFromKey(GetParentPath(targetNode.Key));
                parent.Children.Insert(parent.Children.IndexOf(targetNode) + 1, targetFolder);
            }

            if (selectedLeaf.FileObject != null)
            {
                selectedLeaf.FileObject.InitialID.ToLower();
                long oldRenditionKey = selectedLeaf.DmsRenditionKey;

                // move file on the file system
                EctdDragDrop dragDrop = CreateEctdDragDrop();

                // selectedLeafHref still holds the old href while the leaf already carries the new
                // one. The files are moved before the database rows are written.
                dragDrop.MoveFileToHref(selectedLeaf, selectedLeafHref);
                dragDrop.MoveCompiledFileToHref(selectedLeaf, selectedLeafHref);

                selectedLeaf.UpdateDb();
                selectedLeaf.FileObject.UpdateDb();
                selectedLeaf.UpdateHrefOfReferenceLeafs();

                // Update rendition accordingly then If renditionKey has changed
                if (oldRenditionKey != 0 && oldRenditionKey != selectedLeaf.DmsRenditionKey)
                {
                    leafLogic.UpdateVlmForRenditionChange(selectedLeaf,
                                                       oldRenditionKey);
                }

                // To avoid problems later we make all DMS parts uppercase or lowercase.
                // The only exception being the compiled file
                try
                {
                    selectedLeaf.FileObject.Dms.ToLower();
                    selectedLeaf.FileObject.Volume.ToLower();
                    selectedLeaf.FileObject.InitialID.ToLower();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            // Update changed column to EctdLeafNode
            if (selectedLeaf.LeafType == LeafType.Compiled)
            {
                selectedLeaf.UpdateDb();
            }
            // Write trace about this leaf to autdittrail table
            if (oldLeafPath.IndexOf(oldParentPath) != -1)
            {
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        selectedLeaf.ID, (int)AuditTrailType.LeafMoved, "AuditTrail.Leaf.MovedToSubfolder.3",
                        new[] { selectedLeaf.Name, oldParentPath, oldLeafPath }));
            }
            else
            {
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        selectedLeaf.ID, (int)AuditTrailType.LeafMoved, "AuditTrail.Leaf.Moved.5",
                        new[] { oldParentPath, oldLeafPath, selectedLeaf.Name,
                                                               selectedLeaf.LeafID, Path.GetFileName(selectedLeaf.HRef)}));
            }

            // Update tree view afterwards
            var parentOfNode = treeFolder.GetNodeFromKey(GetParentPath(selNode.Key));
            parentOfNode.Children.Remove(selNode);


            // The Delete folder audit runs only when the source folder has at most one child at
            // this point.
            if (parentOfNode.Children.Count <= 1)
            {
                AuditTrailFolderAction(treeFolder, parentOfNode, selectedLeaf, AuditTrailOperation.Delete, ectdApp);
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Compiled leaves skip the check. Otherwise the volume-rooted path plus the target folder
        /// plus the file name must be strictly shorter than the host's limit. For example, 100 + 40
        /// + 20 = 160 against a limit of 160 fails.
        /// </summary>
        private bool IsValidToCopy(ILeafObject leaf, string filePath, String targetFolderPath)
        {
            if (leaf.LeafType == LeafType.Compiled)
                return true;

            string hostName = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                int maxPathLength = repo.MaxPathLength(hostName);
                if ((filePath + targetFolderPath + Path.GetFileName(leaf.HRef)).Length >= maxPathLength)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the volume plus the part of InitialID that precedes the href, in upper case with
        /// backslashes. Example: Volume "V1", InitialID "ROOT\M1\A.PDF" and href "m1/a.pdf" (8
        /// chars) give "root/m1/a.pdf" (13 chars), then "root/", then "V1ROOT\". Only lengths are
        /// compared, so InitialID is assumed to end with the href. An empty return means stop:
        /// result is set to an Error when the volume is unknown, and left default after an
        /// exception.
        /// </summary>
        private string GetFilePath(ILeafObject leaf, out KeyValuePair<string, string[]> result)
        {
            string filePath = string.Empty;
            result = new KeyValuePair<string, string[]>();
            try
            {
                string hostName = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                using (var timer = LogTimerFactory.DMSTimer(Log, "GetFilePath"))
                    using (var repo = ServiceHelper.GetDmsMetaRepository())
                {
                    var volume = repo.GetVolume(hostName, leaf.FileObject.Volume);
                     if (volume == null)
                     {
                         result = new KeyValuePair<string, string[]>(MessageType.Error.ToString(),
                          new string[] { "FolderExplorer.VolumeNotAvailable", leaf.FileObject.Volume });
                     return filePath;
                     }              
                }
                filePath = leaf.FileObject.InitialID;
                filePath = filePath.ToLower().Replace('\\', '/');
                filePath = filePath.Substring(0, filePath.Length - leaf.HRef.Length);
                filePath = filePath.ToUpper().Replace('/', '\\');

                filePath = leaf.FileObject.Volume + filePath;
            }
            catch (Exception ex)
            {
                Log.Error("GetFilePath throw an error", ex);
                return filePath;
            }

            return filePath;
        }

        /// <summary>
        /// The module comes from the first path segment after the sequence. For example, tag
        /// "0001/m3/32-body" gives parentPath "m3/32-body", then "m3", then "M3". Enum.Parse throws
        /// if no Modules member matches those two letters ignoring case. A tag without a second
        /// slash also throws at the Substring.
        /// </summary>
        private void AuditTrailFolderAction(FolderExplorerNode treeFolder, FolderExplorerNode parentNode, ILeafObject sourceLeaf, AuditTrailOperation operation, IEctdApplication app)
        {

            var targetFolderNode = parentNode;
            var selectedFolder = new FolderObjectCollection();
            if (selectedFolder == null || selectedFolder.Count <= 0)
            {
                selectedFolder = (FolderObjectCollection)sourceLeaf.CreateFolderObject().GetFolderObjects(sourceLeaf.Submission.ID);
            }
            string targetTag = targetFolderNode.Tag;
            if (StringHelper.IsNullOrEmpty(targetTag, true))
            {
                return;
            }
            var parentPath = targetTag.Substring(targetTag.IndexOf('/') + 1);
            var module = GetModuleParentFolder(sourceLeaf.ParentFolder);
            var parentModule = parentPath.Substring(0, parentPath.IndexOf('/'));
            parentModule = parentModule.Substring(0, 2).ToUpper();
            var module1 = (Modules)Enum.Parse(typeof(Modules), parentModule, true);
            var moduleFolders = GetModuleFolders(module1, selectedFolder);
            var moduleFolderPath = new ArrayList();

            // Collects leaf paths of template folders in the same sequence that are prefixes of
            // parentPath and contain a slash after their first character. Duplicates are skipped.
            foreach (IFolderObject folderItem in moduleFolders)
            {
                if (StringHelper.IsNullOrEmpty(folderItem.TemplateNodeID, true))
                {
                    continue;
                }
                IFolderObject[] folderArray = sourceLeaf.Submission.FindFolders(folderItem.TemplateNodeID);
                if (folderArray.Length == 0)
                {
                    continue;
                }
                foreach (IFolderObject folder in folderArray)
                {
                    if (folder.Submission.SequenceNumber != sourceLeaf.Submission.SequenceNumber || StringHelper.IsNullOrEmpty(folder.LeafPath, true))
                    {
                        continue;
                    }
                    var leafPath = folder.LeafPath;
                    if (module1 == Modules.Module3)
                    {
                        FrameworkCommon frameworkCommonLogic = ICHFrameworkCommonLogic(folder.Submission?.IchVersion);
                        var path = frameworkCommonLogic.ResetFolderPathForProducts(folder);
                        if (!StringHelper.IsNullOrEmpty(path, true))
                        {
                            leafPath = path;
                        }
                    }

                    if (leafPath.IndexOf('/') <= 0 || !parentPath.StartsWith(leafPath) || moduleFolderPath.Contains(leafPath))
                    {
                        continue;
                    }
                    moduleFolderPath.Add(leafPath);
                }
            }
            // After sorting and reversing, a longer prefix such as "m1/eu/x" precedes "m1/eu", so
            // the nearest template ancestor is handled first.
            moduleFolderPath.Sort();
            moduleFolderPath.Reverse();
            foreach (string path in moduleFolderPath)
            {
                // parentPath is itself a template folder, so no user folder was created or
                // removed.
                if (StringHelper.Equals(parentPath, path, true, true, true))
                {
                    return;
                }

                if (path.IndexOf('/') <= 0 || !parentPath.StartsWith(path))
                {
                    continue;
                }
                // The part below the template folder. For example, "m1/eu/a/b" under "m1/eu" gives
                // "/a/b", which splits to ["", "a", "b"]. The leading empty entry is skipped
                // through i = 1.
                var childSubFolder = parentPath.Substring(path.Length, parentPath.Length - path.Length);
                var folderArray = childSubFolder.Split('/');
                var folderTag = targetFolderNode.Tag;
                if (operation == AuditTrailOperation.Delete)
                {

                    // Walks from the deepest folder upward, trimming one segment off folderTag
                    // each step. Removal is logged only when the first leaf found under that node
                    // is the moved leaf.
                    int i = 0;
                    if (StringHelper.IsNullOrEmpty(folderArray[0].ToString(), true))
                    {
                        i = 1;
                    }

                    for (int j = folderArray.Length; j > i; j--)
                    {
                        FolderExplorerNode subTreeFolder = treeFolder.GetNodeFromKey(folderTag);
                        var folderName = folderArray[j - 1].ToString();
                        folderTag = folderTag.Substring(0, folderTag.LastIndexOf('/'));

                        var leafId = HasLeafObject(subTreeFolder);
                        ILeafObject comparedLeaf = null;
                        if (leafId != -1)
                        {
                            comparedLeaf = app.GetLeaf(leafId);
                        }

                        if (comparedLeaf != null && comparedLeaf.ID == sourceLeaf.ID)
                        {
                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(module.ID, (int)AuditTrailType.FolderAction, "AuditTrail.Folder.Removed.2", new[]
                            {
                                    folderName,
                                    folderTag
                                }));
                        }
                    }

                    return;
                }

                if (operation != AuditTrailOperation.Create)
                {
                    break;
                }
                {
                    var i = 0;
                    if (StringHelper.IsNullOrEmpty(folderArray[0].ToString(), true))
                    {
                        i = 1;
                    }
                    // Cuts the subfolder part off the tag, leaving the template folder's tag, e.g.
                    // "0001/m1/eu".
                    folderTag = folderTag.Substring(0, folderTag.Length - childSubFolder.Length);
                    for (int j = i; j < folderArray.Length; j++)
                    {
                        var subTreeFolder = treeFolder.GetNodeFromKey(folderTag);
                        var folderName = folderArray[j].ToString();
                        ILeafObject comparedLeaf = null;
                        if (subTreeFolder != null)
                        {
                            var leafId = HasLeafObject(subTreeFolder);
                            if (leafId != -1)
                            {
                                comparedLeaf = app.GetLeaf(leafId);
                            }
                        }

                        // Creation is logged for folders missing from the tree or whose first leaf
                        // is the source leaf.
                        if (subTreeFolder == null || (comparedLeaf != null && comparedLeaf.ID == sourceLeaf.ID))
                        {
                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(module.ID, (int)AuditTrailType.FolderAction, "AuditTrail.Folder.Created.2", new[]
                            {
                                folderName,
                                folderTag
                            }));
                        }

                        folderTag = $"{folderTag}/{folderName}";
                    }

                    return;
                }
            }
        }

        private FolderObjectCollection GetModuleFolders(Modules module, FolderObjectCollection folderCollection)
        {
            var moduleCollection = new FolderObjectCollection();
            foreach (IFolderObject folder in folderCollection)
            {
                if (folder.Module == module)
                {
                    moduleCollection.Add(folder);
                }
            }

            return moduleCollection;
        }

        /// <summary>
        /// Returns -1 when no leaf lies below the node. A direct leaf child wins immediately;
        /// otherwise the value from the last subfolder searched is kept.
        /// </summary>
        private long HasLeafObject(FolderExplorerNode targetNode)
        {
            long leafId = -1;
            foreach (FolderExplorerNode node in targetNode.Children)
            {
                if (node.IsLeaf)
                {
                    return Convert.ToInt64(node.Id.Replace("L_", ""));
                }

                leafId = HasLeafObject(node);
            }
            return leafId;
        }

        /// <summary>
        /// For each key, creates any missing ancestors from its slash segments. Folder ids are
        /// "F_&lt;submission id&gt;_&lt;n&gt;", with n counting from 1 in each call. Leaves get
        /// "L_&lt;id&gt;", which FolderExplorerNode2LeafObject and HasLeafObject strip back to a
        /// number.
        /// </summary>
        private void BuildTree(FolderExplorerNode treeFolder, FolderExplorerNode subNode, IDictionary slNodePath, string selectedLeafView)
        {

            int id = 1;
            foreach (string key in slNodePath.Keys.OfType<string>())
            {
                var node = treeFolder.GetNodeFromKey(key);

                var existingNode = subNode;

                string[] tagParts = key.Split('/');
                var keyTemp = "";
                foreach (var tag in tagParts)
                {
                    keyTemp += tag;
                    node = treeFolder.GetNodeFromKey(keyTemp);
                    if (node == null)
                    {
                        node = new FolderExplorerNode();
                        node.Name = tag;
                        node.Key = keyTemp;
                        node.Id = "F_" + subNode.Id.Replace("S_", "") + "_" + (id++);
                        node.ParentId = existingNode.Id;
                        node.Visible = true;
                        node.Tag = keyTemp;

                        existingNode.Children.Add(node);
                    }

                    existingNode = node; keyTemp += "/";
                }

                var objectCollection = slNodePath[key] as LeafObjectCollection;

                if (objectCollection != null)
                {
                    // The view name must match a LeafView name once spaces become underscores,
                    // ignoring case; otherwise Enum.Parse throws. Application Explorer keeps the
                    // collection's own order.
                    var selected = selectedLeafView.ToString().Replace(" ", "_");
                    var leafOption = (LeafView)Enum.Parse(typeof(LeafView), selected, true);

                    switch (leafOption)
                    {
                        case LeafView.File_Name:
                            objectCollection.Sort(new LeafFileNameComparer());
                            break;

                        case LeafView.Title:
                            objectCollection.Sort(new LeafCaseComparer());
                            break;

                        case LeafView.Application_Explorer:
                            break;

                    }

                    foreach (ILeafObject leaf in objectCollection)
                    {
                        var fileName = GetPath(leaf.HRef, PathType.File);

                        FolderExplorerNode newlyCreated = new FolderExplorerNode();
                        newlyCreated.Name = fileName;
                        newlyCreated.Key = key + "/" + fileName + "_" + leaf.ID;
                        newlyCreated.FileTypeImage = ApplicationExplorerLogic().GetFileTypeImage(leaf);
                        newlyCreated.Visible = true;
                        newlyCreated.Tag = "leaf";
                        newlyCreated.IsLeaf = true;
                        newlyCreated.Id = "L_" + leaf.ID;
                        newlyCreated.ParentId = existingNode.Id;
                        newlyCreated.Href = leaf.HRef;
                        newlyCreated.LeafNodeStatus = leaf.LeafNodeStatus.ToString();
                        newlyCreated.LeafType = leaf.LeafType.ToString();
                        newlyCreated.Children = null;

                        existingNode.Children.Add(newlyCreated);
                    }
                }
            }
        }

        /// <summary>
        /// newHref carries the sequence prefix, which is stripped before storing. The length check
        /// uses the full newHref and must be strictly below the maximum. Returns true only after
        /// the file has moved and the rows have been updated.
        /// </summary>
        public Task<bool> UpdateLeafHref(ILeafObject leaf, string newHref)
        {
            String oldLeafHref = leaf.HRef;
            LeafPropertiesLogic leafLogic = LeafPropertiesLogic();
            leafLogic.SelectedSubmission = leaf.Submission;
            int maxHrefLength = leafLogic.GetMaxHrefLength(leaf.Submission);
            if ((leaf.FileObject != null) && maxHrefLength > newHref.Length)
            {
                leaf.HRef = GetPath(newHref, PathType.Href);
                leaf.FileObject.InitialID.ToLower();
                long oldRenditionKey = leaf.DmsRenditionKey;
                // move file on the file system
                EctdDragDrop dragDrop = CreateEctdDragDrop();

                dragDrop.MoveFileToHref(leaf, oldLeafHref);
                dragDrop.MoveCompiledFileToHref(leaf, oldLeafHref);

                leaf.UpdateDb();
                leaf.FileObject.UpdateDb();
                leaf.UpdateHrefOfReferenceLeafs();

                // Update rendition accordingly then If renditionKey has changed
                if (oldRenditionKey != 0 && oldRenditionKey != leaf.DmsRenditionKey)
                {
                    leafLogic.UpdateVlmForRenditionChange(leaf,
                                                       oldRenditionKey);
                }

                // To avoid problems later we make all DMS parts uppercase or lowercase.
                // The only exception being the compiled file
                try
                {
                    leaf.FileObject.Dms.ToLower();
                    leaf.FileObject.Volume.ToLower();
                    leaf.FileObject.InitialID.ToLower();
                    return Task.FromResult(true);
                }
                catch (Exception ex)
                {
                    Log.Error("UpdateLeafHref throw an error: ", ex);
                }
            }
            return Task.FromResult(false);
        }

        public Task<bool> SaveAudit(ILeafObject leaf, string prevTitle, String newTitle, string parentPath)
        {

            var module = GetModuleParentFolder(leaf.ParentFolder);
            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                    module.ID, (int)AuditTrailType.FolderAction, "AuditTrail.Folder.Modified.3",
                    new[] { prevTitle, newTitle, parentPath }));
            return Task.FromResult(true);
        }

        /// <summary>
        /// The name must match a Modules member exactly, including case; otherwise false is
        /// returned. Any parsed module not listed falls back to Write_M1.
        /// </summary>
        public Task<bool> CheckUpdatePriv(ISubmission sub, string moduleName)
        {
            Modules module;
            AccessPrivileges privilege;
            try
            {
                module = (Modules)Enum.Parse(typeof(Modules), moduleName);
            }
            catch (Exception ex)
            {
                Log.Error("CheckUpdatePriv throw an error: ", ex);
                return Task.FromResult(false);
            }

            privilege = AccessPrivileges.Write_M1;
            switch (module)
            {
                case Modules.Module1:
                    privilege = AccessPrivileges.Write_M1;
                    break;
                case Modules.Module2:
                    privilege = AccessPrivileges.Write_M2;
                    break;
                case Modules.Module3:
                    privilege = AccessPrivileges.Write_M3;
                    break;
                case Modules.Module4:
                    privilege = AccessPrivileges.Write_M4;
                    break;
                case Modules.Module5:
                    privilege = AccessPrivileges.Write_M5;
                    break;
            }

            if (!sub.Privileges.GetPrivilege(privilege))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Follows ParentFolder to the top; recursion depth equals folder depth.
        /// </summary>
        private IFolderObject GetModuleParentFolder(IFolderObject folder)
        {
            var moduleFolder = folder;
            if (moduleFolder.ParentFolder != null)
            {
                moduleFolder = GetModuleParentFolder(moduleFolder.ParentFolder);
            }
            return moduleFolder;
        }

        /// <summary>
        /// Keyed by submission name, so duplicate names throw ArgumentException. Items that are not
        /// ISubmission throw at sub.Name.
        /// </summary>
        public Task<Dictionary<string, Dictionary<string, bool>>> GetSubPriv(CollectionBase subs)
        {
            var subPrivDic = new Dictionary<string, Dictionary<string, bool>>();
            foreach (object listItem in subs)
            {
                var sub = listItem as ISubmission;
                var privilegeDic = new Dictionary<string, bool>();
                subPrivDic.Add(sub.Name, privilegeDic);
                privilegeDic.Add("M1", sub.Privileges.GetPrivilege(AccessPrivileges.Write_M1));
                privilegeDic.Add("M2", sub.Privileges.GetPrivilege(AccessPrivileges.Write_M2));
                privilegeDic.Add("M3", sub.Privileges.GetPrivilege(AccessPrivileges.Write_M3));
                privilegeDic.Add("M4", sub.Privileges.GetPrivilege(AccessPrivileges.Write_M4));
                privilegeDic.Add("M5", sub.Privileges.GetPrivilege(AccessPrivileges.Write_M5));
            }

            return Task.FromResult(subPrivDic);
        }

        #region IDisposable Support

        /// <summary>
        /// After this, any method using the injected factories throws.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            ApplicationExplorerLogic = null;
            LeafPropertiesLogic = null;
            CreateEctdDragDrop = null;
            GetTrsApplication = null;
        }

        #endregion
    }

    
}
