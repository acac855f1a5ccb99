/*
 * Works out where a study tagging file leaf lands in the folder tree during import and exposes its
 * parsed content. The parsed element comes lazily from the injected GetElnerenElement factory, and
 * the content properties all read through it. Folder is computed once: it takes the selected
 * folder and, if the leaf's href runs through a special folder configured for that folder's
 * template node, opens or creates that special node extension. It then adds nested extensions for
 * the deeper path segments. Last, it descends through any enclosing node-extension XML elements,
 * outermost first. The injected Func properties must be set before Folder or DocContents is read.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Import;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INodeGroup = VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.Imports
{
    /// <summary>
    /// Study tagging file leaf: exposes the parsed ELNEREN content and places the leaf in the folder
    /// tree, descending into special folders and nested node extensions.
    /// </summary>
    public abstract class Elneren : Leaf, ELNEREN.Base.Interface.Import.IElneren
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IElnerenElement _elnerenElement;

        [Dependency]
        public Func<IXmlElement, IElnerenElement> GetElnerenElement { get; set; }

        [Dependency]
        public Func<IDocContentElement, IDocContentElement> CreateDocContentElement { get; set; }

        [Dependency]
        public Func<ISpecialFolderDefinition, ILeafElement, IFolder, ISpecialNodeExtension> CreateSpecialNodeExtension { get; set; }

        protected Elneren(IRegional regional, ILeafElement xmlLeaf)
            : base(regional, xmlLeaf)
        {
            // Kept so ElnerenElement can hand the leaf's XmlElement to the factory.
            _leafElement = xmlLeaf;

        }
        public virtual IElnerenElement ElnerenElement
        {
            get
            {
                // Lazily resolved; stays null when no factory was injected, so the properties
                // below that read ElnerenElement would then throw.
                if (_elnerenElement == null && GetElnerenElement != null)
                {
                    // The factory runs once; later reads return the cached element.
                    _elnerenElement = GetElnerenElement(_leafElement.XmlElement);
                }

                return _elnerenElement;
            }
        }
        public virtual IElnerenXmlDocument XmlDocument
        {
            get
            {
                return ElnerenElement.XmlDocument;
            }
        }

        public virtual string InnerTitle
        {
            get
            {
                return ElnerenElement.InnerTitle;
            }
        }

        public virtual string StudyId
        {
            get
            {
                return ElnerenElement.StudyId;
            }
        }

        public virtual IEnumerable<IElnerenCategory> Categories
        {
            get
            {
                return ElnerenElement.Categories;
            }
        }

        public virtual IEnumerable<IDocContentElement> DocContents
        {
            get
            {
                return GetDocContents();
            }
        }

        public virtual string Version
        {
            get
            {
                return ElnerenElement.Version;
            }
        }

        protected virtual IEnumerable<IDocContentElement> GetDocContents()
        {
            List<IDocContentElement> s = ElnerenElement.DocContentElements.ToList();
            // ToList snapshots the raw elements, but Select is deferred, so
            // CreateDocContentElement runs on each enumeration and builds new wrappers every time.
            return s.Select(rawDocContent => CreateDocContentElement(rawDocContent));
        }

        private Core.Interface.Import.IConfigurationSettings ImportSettings
        {
            get
            {
                // A plain cast, so a _settings object of any other type throws
                // InvalidCastException here.
                return (Core.Interface.Import.IConfigurationSettings)_settings;
            }
        }

        public override IFolder Folder
        {
            get
            {
                // The result is cached, so the placement work runs only once; it runs again only
                // while the cached value is still null.
                if (_folder == null)
                {
                    _folder = SelectFolder();

                    ISpecialFolderDefinition sf;
                    // The special folder step runs first, so any node-extension nesting below is
                    // built inside the special folder result.
                    if (IsBelongToSpecialFolder(_folder, out sf))
                    {
                        ISpecialNodeExtension se = CreateSpecialNodeExtension(sf, LeafElement, _folder);
                        // An existing group is opened before one is created, so several leaves
                        // under the same special folder share one group.
                        INodeGroup ng = _folder.OpenNodeExtension(se);
                        if (ng == null)
                            ng = _folder.CreateNodeExtension(se);
                        IFolder[] r = ng.Folder.SubFolders;
                        // The first subfolder of the group becomes the base for the deeper path
                        // segments found in the href.
                        _folder = CreateNodeExtensionInSpecialFolder(r[0]);
                    }
                    if (IsNodeExtension)
                    {
                        var prepareCreation = new List<IXmlElement>();

                        // Walks up the parents while each one is a node-extension element, and
                        // stops at the first parent with another name.
                        for (var xmlElement = LeafElement.XmlElement.ParentElement;
                             xmlElement.Name == NodeExtensionElementName;
                             xmlElement = xmlElement.ParentElement)
                        {
                            // Inserting at the front reverses the walk: for a leaf inside A, which
                            // sits inside B, the walk meets A then B, and the list becomes [B, A].
                            prepareCreation.Insert(0, xmlElement);
                        }

                        foreach (var xmlElement in prepareCreation)
                        {
                            var nodeExtension = CreateNodeExtensionInstance(_settings, xmlElement, _folder);
                            var nodeGroup = _folder.OpenNodeExtension(nodeExtension);
                            if (nodeGroup == null)
                                nodeGroup = _folder.CreateNodeExtension(nodeExtension);
                            var subFolders = nodeGroup.Folder.SubFolders;
                            // Each step descends into the new group's first subfolder, so the next
                            // extension nests inside the previous one.
                            _folder = subFolders[0];
                        }
                    }
                }

                return _folder;
            }
        }

        protected virtual bool IsBelongToSpecialFolder(IFolder folder, out ISpecialFolderDefinition specialFolderDefinition)
        {
            // Set up front so every false return leaves the out value null.
            specialFolderDefinition = null;
            if (folder != null && ImportSettings.SpecialFolderDefinitions != null && ImportSettings.SpecialFolderDefinitions.Any())
            {
                try
                {
                    // Only definitions whose ParentTemplateNodeId equals the folder's
                    // TemplateNodeId are candidates.
                    IEnumerable<ISpecialFolderDefinition> definitions = ImportSettings.SpecialFolderDefinitions.Where(x => x.ParentTemplateNodeId == folder.TemplateNodeId);
                    string href = String.Empty;
                    // A delete has no file of its own, so the href of the leaf it modifies is used
                    // instead. That leaf is found by LeafID in the submission that
                    // GetModifiedSubmission returns. If none is found, href stays empty and the
                    // method returns false.
                    if (LeafElement.Operation == Operation.Delete)
                    {
                        ISubmission s = LeafElement.GetModifiedSubmission(Submission.Application);
                        string modifiedLeafId = LeafElement.GetModifiedFileId(Submission.Application);
                        ILeafObject leafObject = s?.Leaves.Cast<ILeafObject>().FirstOrDefault(x => x.LeafID == modifiedLeafId);
                        if (leafObject != null)
                            href = leafObject.HRef;
                    }
                    else
                    {
                        href = LeafElement.HRef;
                    }
                    if (!string.IsNullOrEmpty(href))
                    {
                        foreach (ISpecialFolderDefinition definition in definitions)
                        {
                            // For example, LeafPath "m5/53/" and FolderName "study1" give the
                            // pattern "m5/53/study1", which may appear anywhere in the href. The
                            // first matching definition wins.
                            string patternInHref = folder.Handle.LeafPath.TrimEnd('/') + "/" + definition.FolderName;
                            if (href.IndexOf(patternInHref) > -1)
                            {
                                specialFolderDefinition = definition;
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the method returns false, so the leaf keeps the
                    // folder that SelectFolder chose.
                    Log.Error(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Creates one nested special node extension for each path segment between this folder and
        /// the file. It returns the deepest folder, or the input folder if no segments are found or
        /// anything fails.
        /// </summary>
        protected virtual IFolder CreateNodeExtensionInSpecialFolder(IFolder folder)
        {
            if (folder != null)
            {
                try
                {
                    string href = string.Empty;
                    string name = string.Empty;
                    if (LeafElement.Operation == Operation.Delete)
                    {
                        ISubmission s = LeafElement.GetModifiedSubmission(Submission.Application);
                        string modifiedLeafId = LeafElement.GetModifiedFileId(Submission.Application);
                        ILeafObject leafObject = s?.Leaves.Cast<ILeafObject>().FirstOrDefault(x => x.LeafID == modifiedLeafId);
                        if (leafObject != null)
                        {
                            href = leafObject.HRef;
                            // For a delete, the modified leaf's Name, with underscores turned to
                            // hyphens and lowercased, is what gets searched for in the href.
                            name = leafObject.Name.Replace('_', '-').ToLower();
                        }
                    }
                    else
                    {
                        href = LeafElement.HRef;
                        // For other operations, the file name without extension is searched for in
                        // the href.
                        name = LeafElement.FileNameWithoutExtension;
                    }
                    string[] folders = null;

                    if (!string.IsNullOrEmpty(href))
                    {
                        string patternInHref = folder.Handle.LeafPath.TrimEnd('/');
                        int pos = href.IndexOf(patternInHref);
                        if (pos > -1)
                        {
                            // Trace for LeafPath "m5/53/study1/", href
                            // "m5/53/study1/sub/a/report.pdf" and name "report". The pattern is
                            // "m5/53/study1", found at position 0, and "report" is found at
                            // position 19. Cutting before the slash gives "m5/53/study1/sub/a".
                            // Cutting at the last slash gives "m5/53/study1/sub". Removing the
                            // pattern and its slash leaves "sub", so folders is ["sub"]. The
                            // segment that holds the file itself is dropped.
                            string temp = href.Substring(pos);
                            pos = temp.IndexOf(name);
                            if (pos > -1)
                            {
                                temp = temp.Substring(0, pos - 1);
                                pos = temp.LastIndexOf('/');
                                if (pos > -1)
                                {
                                    temp = temp.Substring(0, pos);
                                    // If only one segment lies between the pattern and the file,
                                    // the cut string equals the pattern and no folders are
                                    // created.
                                    if (temp != patternInHref)
                                    {
                                        int startPos = patternInHref.Length;
                                        temp = temp.Substring(startPos + 1);
                                        folders = temp.Split('/');
                                    }
                                }
                            }
                        }
                    }

                    if (folders != null && folders.Length > 0)
                    {
                        for (int i = 0; i < folders.Length; i++)
                        {
                            // Counted on the current folder, which changes each iteration, so each
                            // new folder sorts after that folder's existing children.
                            int seq = folder.NodeGroup.Children.Length;

                            ISpecialFolderDefinition sf =
                                new Core.Base.SpecialFolderDefinition
                                {
                                    ParentTemplateNodeId = folder.TemplateNodeId,
                                    FolderName = folders[i],
                                    Title = folders[i],
                                    SortOrder = seq + 1
                                };

                            ISpecialNodeExtension se =
                               CreateSpecialNodeExtension(sf, LeafElement, folder);

                            // Reuses a matching extension if one already exists, so repeated
                            // leaves do not duplicate folders.
                            var nodeGroup = folder.OpenNodeExtension(se);
                            if (nodeGroup == null)
                                nodeGroup = folder.CreateNodeExtension(se);
                            IFolder[] results = nodeGroup.Folder.SubFolders;
                            // Descends so the next segment is created inside this one.
                            folder = results[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the folder reached so far is returned, which may be partway down
                    // the path.
                    Log.Error(ex);
                }
            }
            return folder;
        }
    }
}
