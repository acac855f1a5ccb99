/*
 * Works out which project folder an imported leaf lands in, creating node extensions along the
 * way. The Folder getter starts from the folder picked by SelectFolder. If import settings define
 * a special folder under that folder's template node and the leaf's href passes through it, the
 * special node is opened or created, and the href's deeper path segments become nested special
 * nodes. Leaves nested in node-extension XML elements then get one extension per ancestor,
 * outermost first. For modify operations the href comes from the leaf being modified. Errors
 * inside the two special-folder helpers are logged rather than thrown.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Unity;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.eCTD.Core.Base;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using log4net;
using LogManager = log4net.LogManager;
using ILeafObject = VELTATIA.TRS.Common.Core.Interface.ILeafObject;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Imports
{
    public class Leaf : Core.Base.Import.Leaf
    {
        public Leaf(IRegional regional, ILeafElement leafElement) : base(regional, leafElement)
        {
        }

        [Dependency]
        public Func<ISpecialFolderDefinition, ILeafElement, IFolder, ISpecialNodeExtension> CreateSpecialNodeExtension { get; set; }

        /// <summary>
        /// Views the inherited settings as import configuration; the cast throws if the settings
        /// object is of another type.
        /// </summary>
        private Core.Interface.Import.IConfigurationSettings ImportSettings
        {
            get
            {
                return (Core.Interface.Import.IConfigurationSettings)_settings;
            }
        }

        public override IFolder Folder
        {
            get
            {
                // The folder is resolved once per leaf. Later reads return the cached result,
                // including any extension folders created below.
                if (_folder == null)
                {
                    _folder = SelectFolder();

                    if (IsBelongToSpecialFolder(_folder, out var specialFolderDefinition))
                    {
                        // Opening before creating reuses a special node that an earlier leaf in
                        // the same folder already made, so siblings share one node instead of
                        // duplicating it.
                        var specialNodeExtension = CreateSpecialNodeExtension(specialFolderDefinition, LeafElement, _folder);
                        var specialCommonNode = _folder.OpenNodeExtension(specialNodeExtension);
                        if (specialCommonNode == null)
                            specialCommonNode = _folder.CreateNodeExtension(specialNodeExtension);
                        var specialSubFolders = specialCommonNode.Folder.SubFolders;
                        // The special node's first subfolder is the starting point. Any deeper
                        // href path segments are turned into nested special nodes from there.
                        _folder = CreateNodeExtensionInSpecialFolder(specialSubFolders[0]);
                    }

                    if (this.IsNodeExtension)
                    {
                        var nodeExtensionElements = new List<IXmlElement>();
                        var element = this.LeafElement.XmlElement.ParentElement;
                        // Walks up from the leaf's parent while ancestors are node-extension
                        // elements. Insert(0) puts the outermost first: for a leaf inside ne2
                        // inside ne1 the list is [ne1, ne2], so nesting is rebuilt top-down.
                        while (element.Name == this.NodeExtensionElementName)
                        {
                            nodeExtensionElements.Insert(0, element);
                            element = element.ParentElement;
                        }
                        foreach (var ne in nodeExtensionElements)
                        {
                            var nodeExtension = this.CreateNodeExtensionInstance(_settings, ne, _folder);
                            var commonNode = _folder.OpenNodeExtension(nodeExtension);
                            if (commonNode == null)
                            {
                                commonNode = _folder.CreateNodeExtension(nodeExtension);
                            }
                            var subFolders = commonNode.Folder.SubFolders;
                            // Each extension's first subfolder becomes the parent of the next one,
                            // and the last becomes the leaf's folder.
                            this._folder = subFolders[0];
                        }
                    }
                }
                return _folder;
            }
        }

        /// <summary>
        /// Returns true with the first definition whose parent template node matches the folder's
        /// and whose folder path occurs in the leaf's href. Otherwise returns false with a null
        /// definition: when the folder is null, settings define none, no href is found, nothing
        /// matches, or an exception is logged.
        /// </summary>
        protected virtual bool IsBelongToSpecialFolder(IFolder folder, out ISpecialFolderDefinition specialFolderDefinition)
        {
            specialFolderDefinition = null;
            if (folder != null && ImportSettings.SpecialFolderDefinitions != null && ImportSettings.SpecialFolderDefinitions.Any())
            {
                try
                {
                    var specialFolderDefinitions = ImportSettings.SpecialFolderDefinitions.Where(x => x.ParentTemplateNodeId == folder.TemplateNodeId);

                    var href = string.Empty;
                    // A modify leaf is matched by the href of the leaf it modifies, found by id in
                    // the submission it references. If that leaf is not found the href stays empty
                    // and no match is made.
                    if (this.LeafElement.Operation == Operation.Modify)
                    {
                        var modifiedSubmission = this.LeafElement.GetModifiedSubmission(this.Submission.Application);
                        var modifiedLeafId = this.LeafElement.GetModifiedFileId(this.Submission.Application);

                        var leaf = modifiedSubmission?.Leaves.Cast<ILeafObject>().FirstOrDefault(x => x.LeafID == modifiedLeafId);
                        if (leaf != null)
                            href = leaf.HRef;
                    }
                    else
                    {
                        href = LeafElement.HRef;
                    }

                    if (!string.IsNullOrEmpty(href))
                    {
                        foreach (var spcDef in specialFolderDefinitions)
                        {
                            // For folder path "m3/x/" and folder name "y", the string searched for
                            // is "m3/x/y/".
                            string folderpath = folder.Handle.LeafPath.TrimEnd(new char[] { '/' }) + "/" + spcDef.FolderName + "/";
                            // Plain substring test anywhere in the href, not anchored at its
                            // start.
                            if (href.IndexOf(folderpath) > -1)
                            {
                                specialFolderDefinition = spcDef;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the href path between the special folder and the file into nested special node
        /// extensions and returns the deepest folder. Example: LeafPath "m3/x/y/", href
        /// "m3/x/y/a/b/f.pdf", file name "f". The path cut before "f" is "m3/x/y/a/b"; stripping
        /// the special prefix and slash leaves "a/b"; nodes "a" then "b" are opened or created. On
        /// an exception the folder reached so far is returned.
        /// </summary>
        protected virtual IFolder CreateNodeExtensionInSpecialFolder(IFolder folder)
        {
            if (folder != null)
            {
                try
                {
                    var href = string.Empty;
                    var fileNameWithoutExtension = string.Empty;
                    var isElneren = false;
                    if (this.LeafElement.Operation == Operation.Modify)
                    {
                        var modifiedSubmission = this.LeafElement.GetModifiedSubmission(this.Submission.Application);
                        var modifiedLeafId = this.LeafElement.GetModifiedFileId(this.Submission.Application);

                        var leaf = modifiedSubmission?.Leaves.Cast<ILeafObject>().FirstOrDefault(x => x.LeafID == modifiedLeafId);
                        if (leaf != null)
                        {
                            href = leaf.HRef;
                            var i = href.LastIndexOf('/');
                            if (i > -1)
                            {
                                // For a modified leaf the whole last href segment, extension
                                // included, is used as the file name to locate.
                                fileNameWithoutExtension = href.Substring(i + 1);
                            }
                            isElneren = leaf.IsElneren;
                        }
                    }
                    else
                    {
                        href = LeafElement.HRef;
                        fileNameWithoutExtension = LeafElement.FileNameWithoutExtension;
                    }

                    string[] arrSpecialSubFolderNames = null;
                    if (!string.IsNullOrEmpty(href))
                    {
                        var specialNodePath = folder.Handle.LeafPath.TrimEnd(new char[] { '/' });
                        var index = href.IndexOf(specialNodePath);
                        if (index > -1)
                        {
                            var path = href.Substring(index);
                            // Searching from after the last slash keeps a folder whose name
                            // contains the file name from being taken for it.
                            index = path.IndexOf(fileNameWithoutExtension, path.LastIndexOf('/') + 1);
                            if (index > -1)
                            {
                                path = path.Substring(0, index - 1); //Remove the file name
                                if (isElneren)  //Remove the elneren folder name for the elneren
                                {
                                    index = path.LastIndexOf('/');
                                    if (index > -1)
                                    {
                                        path = path.Substring(0, index);
                                    }
                                }
                                // A file sitting directly in the special folder leaves the array
                                // null, so the folder is returned unchanged.
                                if (path != specialNodePath)
                                {
                                    var len = specialNodePath.Length;
                                    path = path.Substring(len + 1);
                                    arrSpecialSubFolderNames = path.Split(new char[] { '/' });
                                }
                            }
                        }
                    }

                    if (arrSpecialSubFolderNames != null && arrSpecialSubFolderNames.Length > 0)
                    {
                        for (int i = 0; i < arrSpecialSubFolderNames.Length; i++)
                        {
                            // Sort order is read from the current child count before each
                            // creation, so each new definition sorts after the existing children.
                            var sortOrder = folder.NodeGroup.Children.Length;
                            ISpecialFolderDefinition specialFolderDefinition = new VELTATIA.TRS.eCTD.Core.Base.SpecialFolderDefinition
                            {
                                ParentTemplateNodeId = folder.TemplateNodeId,
                                FolderName = arrSpecialSubFolderNames[i],
                                Title = arrSpecialSubFolderNames[i],
                                SortOrder = sortOrder + 1
                            };
                            var specialNodeExtension = CreateSpecialNodeExtension(specialFolderDefinition, LeafElement, folder);
                            var specialCommonNode = folder.OpenNodeExtension(specialNodeExtension);
                            if (specialCommonNode == null)
                                specialCommonNode = folder.CreateNodeExtension(specialNodeExtension);
                            var specialSubFolders = specialCommonNode.Folder.SubFolders;
                            // Each segment's folder becomes the parent of the next, so "a/b" nests
                            // b under a.
                            folder = specialSubFolders[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            return folder;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

}
