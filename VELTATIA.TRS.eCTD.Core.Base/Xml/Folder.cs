using System;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

using Unity;
using Unity;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>This class is the base class for WSUpload folder</summary>
    public class Folder : IFolder
    {
        /// <summary>The factory creating a leaf element from an xml element</summary>
        [Dependency()]
        public Func<IXmlElement, ILeafElement> CreateLeafElement { get; set; }
        /// <summary>The folder service used to open folders</summary>
        [Dependency()]
        public Lazy<IFolder> FolderService { get; set; }
        /// <summary>The factory creating a folder from an xml element</summary>
        [Dependency()]
        public Func<IXmlElement, IFolder> CreateFolder { get; set; }

        #region - protected -
        /// <summary>The element</summary>
        protected readonly IXmlElement _element = null;
        /// <summary>Whether the folder has elneren content</summary>
        protected byte _hasElneren = byte.MaxValue;
        /// <summary>The configuration settings for processing</summary>
        protected readonly IConfigurationSettings _settings = null;
        /// <summary>The cached array of leaf elements</summary>
        protected ILeafElement[] _leaves = null;
        /// <summary>The cached array of recursive leaf elements</summary>
        protected ILeafElement[] _recursiveLeaves = null;
        /// <summary>The folder's name</summary>
        protected string _name = null;
        /// <summary>The cached array of childfolders</summary>
        protected IFolder[] _childFolders = null;
        /// <summary>The cached schemaInfo</summary>
        private VELTATIA.TRS.Common.Core.Interface.ISchemaInfo _schemaInfo = null;
        /// <summary>The cached element's parent</summary>
        protected IFolder _parent = null;
        #endregion - protected -

        /// <summary>Create the folder with the xml element</summary>
        /// <param name="element">The xml element that the folder is corresponding to</param>
        public Folder(IXmlElement element)
        {
            // The element must not be null; the settings are read from it straight away.
            _element = element;
            _settings = _element.Settings;
        }

        /// <summary>Create a blank instance for DI</summary>
        [InjectionConstructor()]
        public Folder()
        {
        }

        /// <summary>Gets the schema info for this region. This uses the schema of the underlying xml document.</summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.ISchemaInfo SchemaInfo
        {
            get
            {
                // Built once from the owning document's schema and kept, so later changes to that
                // schema are not seen here.
                if (_schemaInfo == null)
                {
                    var schema = XmlElement.Document.Schema;
                    _schemaInfo = new VELTATIA.TRS.Common.Region.Core.Base.Logic.SchemaInfo(schema.Name, schema.Version);
                }
                return _schemaInfo;
            }
        }

        /// <summary>Gets the section type</summary>
        public virtual FolderType Type
        {
            get
            {
                // Only an element named node-extension counts as an extension; every other folder
                // is a web service folder.
                return StringHelper.Equals(Name, "node-extension", true, true, true) ? FolderType.Extension : FolderType.WebService;
            }
        }

        /// <summary>Gets the parent</summary>
        public virtual IFolder Parent
        {
            get
            {
                // A null parent is not cached, so a top-level folder asks again on each read.
                // Going through the folder service reuses the document's folder cache, so repeated
                // reads return the same parent instance.
                if (_parent == null)
                {
                    var parent = _element.ParentElement;
                    if (parent != null) _parent = FolderService.Value.Open(parent);
                }
                return _parent;
            }
        }

        /// <summary>Gets the leaf elements directly underneath this folder</summary>
        public virtual ILeafElement[] Leaves
        {
            get
            {
                // Scans every leaf in the document and keeps those whose parent is this element,
                // so the cost grows with the whole document, not the folder. The array is kept
                // after the first read. The insert, replace and remove methods below do not clear
                // it, so it keeps the leaves found on first access.
                if (_leaves == null)
                {
                    var list = new List<ILeafElement>();
                    var doc = _element.Document;
                    foreach (var leaf in doc.LeafElements)
                    {
                        var parent = leaf.Parent;
                        if (_element.Equals(parent)) list.Add(leaf);
                    }
                    _leaves = list.ToArray();
                }
                return _leaves;
            }
        }

        /// <summary>Gets the child folders directly underneath this folder</summary>
        public IFolder[] ChildFolders
        {
            get
            {
                if (_childFolders == null)
                {
                    var list = new List<IFolder>();
                    // Only children flagged as folders are opened. An element that Open turns into
                    // null is left out rather than stored as a null entry.
                    foreach (var element in _element.ChildElements)
                    {
                        if (element.IsFolder)
                        {
                            var folder = FolderService.Value.Open(element);
                            if (folder != null) list.Add(folder);
                        }
                    }
                    _childFolders = list.ToArray();
                }
                return _childFolders;
            }
        }

        /// <summary>Gets the leaf elements recursively under this folder</summary>
        public virtual ILeafElement[] RecursiveLeaves
        {
            get
            {
                // Order is this folder's own leaves first, then each child folder's leaves in
                // child order. This gives a depth-first listing in document order.
                if (_recursiveLeaves == null)
                {
                    var list = new List<ILeafElement>();
                    list.AddRange(Leaves);
                    foreach (var childFolder in ChildFolders)
                    {
                        var childLeaves = childFolder.RecursiveLeaves;
                        list.AddRange(childLeaves);
                    }
                    _recursiveLeaves = list.ToArray();
                }
                return _recursiveLeaves;
            }
        }

        /// <summary>Gets whether this section has elneren content</summary>
        public virtual bool HasElneren
        {
            get
            {
                // byte.MaxValue means "not yet computed", 1 means true and 0 means false. The scan
                // stops at the first elneren leaf, and the answer is cached either way.
                if (_hasElneren == byte.MaxValue)
                {
                    var leaves = RecursiveLeaves;
                    foreach (var leaf in leaves)
                    {
                        if (leaf.IsElneren)
                        {
                            _hasElneren = 1;
                            return true;
                        }
                    }
                    _hasElneren = 0;
                }
                return _hasElneren != 0;
            }
        }

        /// <summary>Open the folder based on the element</summary>
        /// <param name="element">The element that the folder is corresponding to</param>
        /// <returns>The resulting folder; null if there's no such folder according to the element</returns>
        public virtual IFolder Open(IXmlElement element)
        {
            // Folders are cached per document, so opening the same element twice returns the same
            // instance. A new folder is registered before it is returned so later opens find it.
            if (element == null) return null;

            var doc = element.Document;
            var folder = doc.GetFolder(element);
            if (folder == null)
            {
                folder = CreateFolder(element);
                doc.AddFolder(folder);
            }
            return folder;
        }

        /// <summary>Gets the xpath used to select leaves</summary>
        protected virtual string SelectLeafXPath
        {
            get
            {
                // The leading .// searches all descendants, so unlike Leaves this also finds
                // leaves nested in child folders. {0} is replaced by the id.
                return ".//leaf[@ID='{0}']";
            }
        }
        /// <summary>Given an id of a leaf, select the leaf element</summary>
        /// <param name="id">The id of the leaf element; this could be a file path but in some regional no</param>
        /// <returns>The leaf element</returns>
        public ILeafElement SelectLeaf(string id)
        {
            // A null or empty id gives null without querying the document.
            if (StringHelper.IsNullOrEmpty(id, true)) return null;

            var xpath = string.Format(SelectLeafXPath, id);
            var element = _element.SelectSingleElement(xpath);
            if (element == null) return null;

            // Each call wraps the found element in a new leaf object; the same instance is not
            // returned twice.
            return CreateLeafElement(element);
        }
        /// <summary>Replace the old leaf element with the new one in this folder</summary>
        /// <param name="newLeaf">The leaf to be added</param>
        /// <param name="refLeaf">The leaf to be replaced</param>
        public virtual void ReplaceLeaf(ILeafElement newLeaf, ILeafElement refLeaf)
        {
            // A null leaf on either side is passed on as a null element to ReplaceChild.
            IXmlElement newElement = newLeaf == null ? null : newLeaf.XmlElement;
            IXmlElement refElement = refLeaf == null ? null : refLeaf.XmlElement;
            _element.ReplaceChild(newElement, refElement);
        }
        /// <summary>Insert leaf after reference element</summary>
        /// <param name="newLeaf">The new leaf</param>
        /// <param name="refElement">The reference element</param>
        public virtual void InsertLeafAfter(ILeafElement newLeaf, IXmlElement refElement)
        {
            IXmlElement newElement = newLeaf == null ? null : newLeaf.XmlElement;
            _element.InsertAfter(newElement, refElement);
        }
        /// <summary>Remove the leaf element from this folder</summary>
        /// <param name="leaf">The leaf to be removed</param>
        public virtual void RemoveLeaf(ILeafElement leaf)
        {
            IXmlElement element = leaf == null ? null : leaf.XmlElement;
            // A null leaf, or a leaf without an element, leaves the folder unchanged.
            if (element != null) _element.RemoveChild(element);
        }

        /// <summary>Insert a new leaf at the appropriate location</summary>
        /// <param name="newLeaf">The leaf to be added</param>
        public virtual void InsertLeaf(ILeafElement newLeaf)
        {
            IXmlElement newElement = newLeaf == null ? null : newLeaf.XmlElement;
            var titleElement = _element.SelectSingleElement(InsertLeafXPath);
            // Prepending is used only when the folder has neither a title nor any leaves.
            // Otherwise the leaf goes straight after the title, ahead of the leaves already there.
            if (titleElement == null && LastElement == null)
            {
                _element.PrependChild(newElement);
            }
            else
            {
                _element.InsertAfter(newElement, titleElement);
            }
        }

        /// <summary>Handling deleted xml before new xml</summary> 
        /// <param name="newLeaf">The new leaf</param>
        /// <param name="refLeaf">The reference leaf</param>
        /// <param name="lastElement">The last element</param>
        /// <param name="isCurrent">ignored for eu region</param>
        public virtual void CreateDeleteLeaf(ILeafElement newLeaf, ILeafElement refLeaf, IXmlElement lastElement, bool isCurrent)
        {
            //save a "deleted" leaf
            //if the new leaf is the first leaf of this section, then the err leaf will be null, en insert after the title
            if (refLeaf == null)
            {
                // isCurrent is not used here. With no reference leaf, the new leaf goes after the
                // given last element. When that is null too, the normal title-based position is
                // used.
                if (lastElement == null)
                    this.InsertLeaf(newLeaf);//it's the only leaf
                else
                    this.InsertLeafAfter(newLeaf, lastElement);//there're leaf elements already under this leaf
            }//otherwise, insert after the old leaf
            else
                this.InsertLeafAfter(newLeaf, refLeaf.XmlElement);
        }

        /// <summary>
        /// Cumulative regions replace or drop the reference leaf; by default the deleted leaf is
        /// placed as <see cref="CreateDeleteLeaf"/> places it.
        /// </summary>
        public virtual void CreateDeleteLeafCumulative(ILeafElement newLeaf, ILeafElement refLeaf, IXmlElement lastElement, bool isCurrent)
        {
            CreateDeleteLeaf(newLeaf, refLeaf, lastElement, isCurrent);
        }

        /// <summary>Append a leaf element to this folder</summary>
        /// <param name="leaf">The new leaf</param>
        public virtual void AppendLeaf(ILeafElement leaf)
        {
            if (leaf != null) _element.AppendChild(leaf.XmlElement);
        }

        /// <summary>Gets the xpath used to locate the leaf to be inserted</summary>
        public virtual string InsertLeafXPath
        {
            get
            {
                return "title";
            }
        }

        /// <summary>Gets the last leaf element</summary>
        public virtual IXmlElement LastElement
        {
            get
            {
                // node-extension children count only when they contain a leaf at some depth. New
                // leaves therefore land after such extension blocks, but not after empty ones.
                var children = _element.SelectElements("(leaf|(node-extension[.//leaf]))");
                return children.Count() == 0 ? null : children.Last();
            }
        }

        /// <summary>Gets whether this folder is a descendant of one of the folders specified</summary>
        /// <param name="names">The names of the specified folders</param>
        public virtual bool Contained(string[] names)
        {
            // The folder's own name is checked as well as its ancestors' names. The recursion ends
            // at the top folder, whose Parent is null.
            string name = this.Name;
            foreach (var encompassing in names)
            {
                if (StringHelper.Equals(name, encompassing, true, true, true)) return true;
            }
            IFolder parent = this.Parent;
            if (parent != null) return parent.Contained(names);
            else return false;
        }

        /// <summary>Gets the file element</summary>
        public IXmlElement XmlElement
        {
            get
            {
                return _element;
            }
        }

        /// <summary>Gets the name of this element, just the name, not the path</summary>
        public virtual string Name
        {
            get
            {
                // Read from the element once and cached.
                if (_name == null) _name = _element.Name;
                return _name;
            }
        }

        #region - IFolderNode -
        /// <summary>Gets the parent folder</summary>
        VELTATIA.TRS.Common.Core.Interface.IFolderNode VELTATIA.TRS.Common.Core.Interface.IFolderNode.Parent
        {
            get
            {
                return this.Parent;
            }
        }
        /// <summary>Returns whether an element has a specified attribute</summary>
        /// <param name="name">The name of the attribute to look for</param>
        public virtual bool HasAttribute(string name)
        {
            return this.XmlElement.HasAttribute(name);
        }
        #endregion - IFolderNode -
    }

}
