using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.Xml.INodeExtension;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
	/// <summary>
	/// The Extension of Node
	/// </summary>
	public class NodeExtension : INodeExtension
    {
		/// <summary>
		/// Recursive Leaves
		/// </summary>
		private Lazy<IList<ILeafElement>> _recursiveLeaves;

		/// <summary>
		/// The Directory Service
		/// </summary>
		[Dependency]
		public Lazy<IDirectory> DirectoryService { get; set; }

		/// <summary>
		/// The Create Leaf Element
		/// </summary>
		[Dependency]
		public Func<IXmlElement, ILeafElement> CreateLeafElement { get; set; }

		/// <summary>
		/// The Create NodeExtension Instance
		/// </summary>
		[Dependency]
		public Func<IConfigurationSettings, IXmlElement, IFolder, INodeExtension> CreateNodeExtensionInstance { get; set; }

		/// <summary>
		/// The Logger
		/// </summary>
		private readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Get the name of node extension metadata name
		/// </summary>
		protected virtual string NodeExtensionMetadataName { get; } = "node-extension";

		/// <summary>
		/// The Configuration Setting
		/// </summary>
		protected IConfigurationSettings _settings = null;

		/// <summary>
		/// The XmlElement
		/// </summary>
		protected IXmlElement _element = null;

		/// <summary>
		/// The Root folder
		/// </summary>
		protected IFolder _rootFolder = null;

		/// <summary>
		/// The Node Extension Title
		/// </summary>
		protected string _title = null;

		/// <summary>
		/// The Node Extension Folder Name
		/// </summary>
		protected string _folderName = null;

		/// <summary>
		/// The Leaf Nodes
		/// </summary>
		protected IList<ILeafElement> _leaves = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeExtension"/> class.
		/// </summary>
		/// <param name="settings">The configuration settings</param>
		/// <param name="element">The xmlelement</param>
		public NodeExtension(IConfigurationSettings settings, IXmlElement element)
		{
			_settings = settings;
			_element = element;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeExtension"/> class.
		/// </summary>
		/// <param name="settings">The configuration settings</param>
		/// <param name="element">The xmlelement</param>
		/// <param name="rootFolder">The root folder</param>
		public NodeExtension(IConfigurationSettings settings, IXmlElement element, IFolder rootFolder)
		{
			_settings = settings;
			_element = element;
			_rootFolder = rootFolder;
		}

		/// <summary>
		/// Gets a value indicating whether the node extension is regional
		/// </summary>
		public virtual bool IsRegional
		{
			get
			{
				return _element.IsRegional;
			}
		}

		/// <summary>
		/// Gets the title
		/// </summary>
		public virtual string Title
		{
			get
			{
				if (_title == null)
				{
					_title = _element.GetTextValue("title");
				}

				return _title;
			}
		}

		/// <summary>
		/// Gets the folder of this node
		/// </summary>
		public virtual string FolderName
		{
			get
			{
				if (_folderName == null)
				{
					// Cached after the first read. An empty string means no matching sub-folder
					// was found, so later reads return it without asking the document store again.
					_folderName = IsSubFolderExists() ? ReFormatSubPath(Title.ToLower()) : string.Empty;
				}

				return _folderName;
			}
		}

		/// <summary>
		/// Gets the leaves
		/// </summary>
		public virtual IList<ILeafElement> Leaves
		{
			get
			{
				if (_leaves == null)
				{
					IEnumerable<IXmlElement> callBack = _element.SelectElements("leaf");
                    List<ILeafElement> temp = new List<ILeafElement>();

                    foreach (IXmlElement xmlElement in callBack)
                    {
                        temp.Add(CreateLeafElement(xmlElement));
                    }

                    _leaves = temp;
				}

				return _leaves;
			}
		}

		/// <summary>
		/// Gets the parent
		/// </summary>
		public virtual INode Parent
		{
			get
			{
				return _element.ParentElement;
			}
		}

		/// <summary>
		/// Gets the sort order.
		/// </summary>
		/// <value>The sort order that has a validated value after each time of sort. The value greater or equal to zero.</value>
		public double SortOrder
		{
			get
			{
				// The index is used as-is under a nested node-extension and shifted by one
				// elsewhere. For example, index 0 under any other parent gives sort order 1.
				return _element.ParentElement.Name == "node-extension" ? _element.Index : _element.Index + 1;
			}
		}

		/// <summary>
		/// Gets metadata value of node extension
		/// </summary>
		/// <param name="name">The metadata name</param>
		public virtual string GetMetadataValue(string name)
		{
			string subpath = null;
			switch (name)
			{
				case "Title":
					return this.Title;
				case "FolderName":
					return this.FolderName;
				case "LeafPath":
					{
						subpath = this.GetNodeExtensionSubPath();
						// If no sub-folder is found, only the root leaf path is returned. For
						// example, root "m1/us" and sub-path "labels" give "m1/us/labels".
						var nodeExtensionSubpath = this.GetRootFolderLeafPath() + (subpath == null ? string.Empty : $"/{subpath}");

						return nodeExtensionSubpath;
					}
				case "IsSubFolder":
					return this.IsSubFolderExists() ? "true" : string.Empty;
				case "Level":
					return this.GetNodeExtensionLevel().ToString();
				default:
					// Any failure while reading an unknown metadata name yields null instead of an
					// exception.
					try
					{
						return _element.GetTextValue(name);
					}
					catch
					{
						return null;
					}
			}
		}

		/// <summary>
		/// Get root folder leaf path
		/// </summary>
		protected virtual string GetRootFolderLeafPath()
		{
			if (this._rootFolder != null)
			{
				return this._rootFolder.Handle.LeafPath;
			}

			return null;
		}

		/// <summary>
		/// Get the level of the node extension
		/// </summary>
		public virtual int GetNodeExtensionLevel()
		{
			// A parent that is not an element gives level 0. Each enclosing node-extension adds
			// one, so an extension inside one other extension is level 1.
			if (!(this.Parent is IXmlElement xmlElement))
			{
				return 0;
			}

			int level = 0;
			if (xmlElement.Name == this.NodeExtensionMetadataName)
			{
				// Wraps the parent in a temporary instance so the level is counted up the chain.
				// Recursion depth equals the nesting depth.
				INodeExtension nodeExtension = this.CreateNodeExtensionInstance(this._settings, xmlElement, this._rootFolder);
				level = nodeExtension.GetNodeExtensionLevel() + 1;
			}

			return level;
		}

		/// <summary>
		/// This method can verify the existence of a directory in the current directory after calculating.
		/// </summary>
		protected virtual bool IsSubFolderExists()
		{
			string parentPath = this.GetParentSubPath();

			string subfolder = ReFormatSubPath(Title);

			if (!string.IsNullOrEmpty(parentPath))
			{
				subfolder = parentPath + "/" + subfolder;
			}

			// The document store is checked first. Leaf hrefs are used only as a fallback when the
			// folder is not found there.
			var isExists = this.FolderExists(subfolder);
			if (!isExists)
			{
				isExists = this.CheckFirstLeafContainsSubFolder(subfolder.ToLower());
			}

			return isExists;
		}

		/// <summary>
		/// Calculate subpath of current extended node
		/// </summary>
		public virtual string GetNodeExtensionSubPath()
		{
			// Unlike IsSubFolderExists, this does not prepend the parent's sub-path.
			var subfolder = ReFormatSubPath(this.Title);
            if (subfolder != null)
            {
                subfolder = new DmsDocumentHelper().FormatTitle(subfolder, subfolder.Length, false);
            }

            // Null here means "no sub-folder", and the LeafPath metadata then adds no suffix.
            return this.FolderExists(subfolder) ? subfolder : null;
		}

		/// <summary>
		/// Calculate subpath of parent node extension
		/// </summary>
		protected virtual string GetParentSubPath()
		{
			// Only an XmlElement parent named as a node-extension contributes a parent sub-path;
			// otherwise null is returned.
			if (!(this.Parent is XmlElement xmlElement))
			{
				return null;
			}

			string parentSubPath = null;
			if (xmlElement.Name == this.NodeExtensionMetadataName)
			{
				var parentNodeExtension = this.CreateNodeExtensionInstance(this._settings, xmlElement, this._rootFolder);
				parentSubPath = parentNodeExtension.GetNodeExtensionSubPath();
			}

			return parentSubPath;
		}

		/// <summary>
		/// This method formats the title as a sub path, replacing each character other than a lowercase letter or digit with a hyphen
		/// </summary>
		/// <param name="subPath">The subfolder title</param>
		protected virtual string ReFormatSubPath(string subPath)
		{
			if (StringHelper.IsNullOrEmpty(subPath, true))
			{
				return subPath;
			}

			// Each character that is not a lowercase letter or digit becomes one hyphen, with no
			// collapsing. For example, "Drug Labels (v2)" becomes "drug-labels--v2-".
			var regexTitle = new Regex("[^a-z0-9]");
			var regexStr = regexTitle.Replace(subPath.ToLower(), "-");
			return regexStr;
		}

		/// <summary>
		/// Verify sub foler by the leaf collection belonging to the node extension
		/// </summary>
		/// <param name="subPath">The sub path</param>
		protected virtual bool CheckFirstLeafContainsSubFolder(string subPath)
		{
			string subFolder = string.Empty;

            // Direct leaves only (not descendants) that are not deleted and have an href.
            List<ILeafElement> newAddLeaves = Leaves
				.Where(x => x.Operation != Operation.Delete && !string.IsNullOrEmpty(((ILeaf)x).HRef)).ToList();
			if (this.RecursiveLeaves == null || !this.RecursiveLeaves.Any())
			{
				return false;
			}

			// When every leaf below is deleted, the folder is taken from the href of the leaf they
			// modify in the earlier submission. The first non-empty href wins, and failures are
			// logged before trying the next leaf.
			if (this.RecursiveLeaves.All(x => x.Operation == Operation.Delete))
			{
				foreach (ILeafElement leafElement in RecursiveLeaves.Where(x => x.Operation == Operation.Delete))
				{
					try
					{
						// Get modified leaf's href when all leaves are Operation.Delete
						subFolder = this.GetModifiedLeafHrefFromLeafElement(leafElement);
						if (!string.IsNullOrEmpty(subFolder))
						{
							break;
						}
					}
					catch (Exception e)
					{
						this.Log.Error("There is error when getting modified leaf's href", e);
					}
				}
			}
			else
			{
				// Prefer a direct live leaf; fall back to any live descendant leaf with an href.
				var firstLeafElement = newAddLeaves.FirstOrDefault();

				if (firstLeafElement == null)
				{
					firstLeafElement = this.RecursiveLeaves.Where(x => x.Operation != Operation.Delete
						&& !string.IsNullOrEmpty(((ILeaf)x).HRef)).FirstOrDefault();
				}

				subFolder = firstLeafElement?.HRef;
			}
			if (StringHelper.IsNullOrEmpty(subFolder, true))
			{
				return false;
			}

			// Drop the file name. For example, "m1/us/labels/a.pdf" leaves "m1/us/labels".
			var temp = subFolder.Split('/');

			var arrayList = ArrayList.Adapter(temp);
			var arr = new string[arrayList.Count - 1];
			arrayList.CopyTo(0, arr, 0, arrayList.Count - 1);
			var str = string.Join("/", arr);

			var title = subPath;
			// This is a text suffix match, so "m1/us/labels" matches sub-path "labels" (index 6, 6
			// + 6 = 12).
			var index = str.LastIndexOf(title);
			bool isNodeExtension = false;
			// With no live direct leaves, any single folder segment equal to the sub-path also
			// counts.
			if (this.RecursiveLeaves.Any() && !newAddLeaves.Any())
			{
				isNodeExtension = arr.Contains(title);
			}

			return ((index + title.Length) == str.Length) || isNodeExtension;
		}

		/// <summary>
		/// Get modified leaf's href with a leaf element of node extension
		/// </summary>
		/// <param name="leafElement">The leaf element</param>
		protected virtual string GetModifiedLeafHrefFromLeafElement(ILeafElement leafElement)
		{
			string leafHref = string.Empty;

			// Without an auxiliary submission there is no earlier leaf to follow, so an empty href
			// is returned.
			if (leafElement.Submission.AuxiliarySubmission != null)
			{
				var submissionObject = leafElement.GetModifiedSubmission(leafElement.Submission.AuxiliarySubmission.Application);
				var leafObject = submissionObject?.SelectLeaf(leafElement.GetModifiedFileId(leafElement.Submission.AuxiliarySubmission.Application));

				if (leafObject != null)
				{
					leafHref = leafObject.HRef;
				}
			}

			return leafHref;
		}

		/// <summary>
		/// This method Check the folders exist or not
		/// </summary>
		/// <param name="subPath">The subfolder title</param>
		protected virtual bool FolderExists(string subPath)
		{
			try
			{
				// A missing root folder makes the Split below throw, and the catch turns that into
				// false.
				var rootSubPath = this.GetRootFolderLeafPath();
				var subfolder = subPath.Split('/');
				var rootLeaf = rootSubPath.Split('/');
				string nodeExtensionSubPath = string.Empty;

				if (this.GetRootFolderLeafPath() == null || this.GetRootFolderLeafPath() == string.Empty)
				{
					return false;
				}
				else
				{
					// Non-regional sub-paths are relative to the root leaf path.
					if (!this._element.IsRegional)
					{
						subPath = string.Format("{0}/{1}", rootSubPath, subPath);
					}
					else
					{
						// For regional nesting, the first two root segments are dropped before
						// appending. For example, root "m1/us/a" and sub-path "b/c" give "a/b/c".
						if (!rootSubPath.Contains(subfolder[0]) && rootLeaf.Length > 2)
						{
							// when node-extension is nested, only get root folder leaf path except first two leafs.
							subPath = string.Join("/", (rootLeaf.Skip(2).Concat(subfolder)).ToArray());
						}
					}

					// Resolved against the folder that holds this element's document in the store.
					return this.DirectoryService.Value.Exist(this._settings, this._element.Document.DmsPath.Parent.Combine(subPath));
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Create Node Extension
		/// </summary>
		/// <param name="parentFolder">Current/Parent folder object</param>
		/// <param name="isNodeExtensionSubfolder">True/False value to determine if Current/Parent folder object needs to be created as Server Subfolder</param>
		/// <param name="title">Title of Node-Extension, which is set as Folder Title in Server</param>
		/// <param name="folderName">Folder name of Current/Parent Folder Object</param>
		/// <param name="param">parameter</param>
		/// <param name="sortOrder">Sort order value to be set for the Node-Extension when creating a new one</param>
		/// <returns>The group node object</returns>
		public Common.Core.Interface.INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param, double sortOrder = -1)
		{
			throw new NotSupportedException("This method is not supported for XML node extension");
		}

		/// <summary>
		/// Gets all leaves under this node, recursively
		/// </summary>
		protected virtual IList<ILeafElement> RecursiveLeaves
		{
			get
			{
				if (this._recursiveLeaves == null)
				{
					// Built once per instance and reused. ".//leaf" includes leaves nested at any
					// depth.
					this._recursiveLeaves = new Lazy<IList<ILeafElement>>(() =>
					{
						var call = this._element.SelectElements(".//leaf");
						var rtn = new List<ILeafElement>();

						foreach (var element in call)
						{
							rtn.Add(this.CreateLeafElement(element));
						}

						return rtn;
					});
				}

				return this._recursiveLeaves.Value;
			}
		}
	}
}
