/*
 * Links one leaf element of the imported XML to the database folder that will hold it. Folder
 * resolves this lazily. TemplateNodeId climbs the XML ancestors to the first one whose aliases
 * match folders in the submission. SelectFolder narrows those folders and lets FolderService
 * choose one. When the leaf sits under node-extension elements, each extension is then opened or
 * created in turn, outermost first, and the folder moves into the extension's first subfolder.
 * _templateNodeId and _folder cache their values once found, so later reads skip the search.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Base.Import
{
	public class Leaf : VELTATIA.TRS.eCTD.Core.Interface.Import.ILeaf
	{
		#region Static field(s).
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		#endregion

		#region Field(s).
		/// <summary>
		/// The constructor takes _submission and _settings from the regional; the other fields are
		/// caches filled on first use.
		/// </summary>
		protected ISubmissionBase _submission = null;
		protected ILeafElement _leafElement = null;
		protected VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings _settings = null;
		protected IRegional _regional = null;
		protected String _templateNodeId = null;
		protected IFolder _folder = null;

		#endregion

		#region Property(s).

		/// <summary>
		/// Lazy, so the folder service is resolved only when SelectFolder first needs it.
		/// </summary>
		[Dependency]
		public Lazy<IFolder> FolderService { get; set; }

		/// <summary>
		/// Called once for each node-extension ancestor while Folder resolves.
		/// </summary>
		[Dependency]
		public Func<VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings, IXmlElement, IFolder, VELTATIA.TRS.eCTD.Core.Interface.Xml.INodeExtension> CreateNodeExtensionInstance { get; set; }

		/// <summary>
		/// Element name that marks a node extension; IsNodeExtension and the ancestor walk in
		/// Folder both compare against it.
		/// </summary>
		protected virtual string NodeExtensionElementName { get; } = "node-extension";

		/// <summary>
		/// Creates a leaf for the specified regional and leaf element.
		/// </summary>
		public Leaf(IRegional regional, ILeafElement leafElement)
		{
			// regional is dereferenced at once, so it must not be null.
			_regional = regional;
			_submission = _regional.Submission;
			_settings = _submission.Settings;
			_leafElement = leafElement;
		}

		/// <summary>
		/// Original leaf element.
		/// </summary>
		public virtual ILeafElement LeafElement
		{
			get
			{
				return _leafElement;
			}
		}

		/// <summary>
		/// Resulted leaf element.
		/// </summary>
		public virtual ILeafElement ModifiedLeafElement
		{
			get
			{
				return LeafElement.ModifiedLeafElement;
			}
		}

		/// <summary>
		/// File name of leaf with extension.
		/// </summary>
		public virtual String FileName
		{
			get
			{
				return Path.GetFileName(LeafElement.HRef);
			}
		}

		/// <summary>
		/// Template node id of parent node.
		/// </summary>
		protected virtual String TemplateNodeId
		{
			get
			{
				if (_templateNodeId == null)
				{
					// Starts at the leaf's parent. The first ancestor with at least one matching
					// folder wins: if the parent matches none but the grandparent does, the
					// grandparent's TemplateNodeId is used.
					for (IXmlElement element = LeafElement.XmlElement.ParentElement; element != null; element = element.ParentElement)
					{
						if (_submission.Handle.FindFolders(element.Aliases).Length > 0)
						{
							_templateNodeId = element.TemplateNodeId;
							break;
						}
					}

					// No ancestor matched, so the error is logged and the exception names the
					// leaf's immediate parent element.
					if (_templateNodeId == null)
					{
						if (Log.IsErrorEnabled) Log.Error("TemplateNodeId throwing TemplateMappingNotFoundException for '" + LeafElement.XmlElement.ParentElement.Name + "'");
						throw new TemplateMappingNotFoundException(LeafElement.XmlElement.ParentElement.Name);
					}
				}
				return _templateNodeId;
			}
		}

		/// <summary>
		/// Gets whether the leaf is inside a node extension
		/// </summary>
		public virtual bool IsNodeExtension
			=> this.LeafElement.Parent.Name == NodeExtensionElementName;

		public bool CanConvertFromLeafElement
        {
			get
            {
				// A regional leaf can always be converted; any other leaf can be converted unless
				// its parent is the m1 administrative node.
				if (LeafElement.IsRegional)
					return true;

				return LeafElement.Parent.Name != "m1-administrative-information-and-prescribing-information";
			}
        }

		/// <summary>
		/// Folder where the leaf element is located.
		/// </summary>
		public virtual IFolder Folder
		{
			get
			{
				if (_folder == null)
				{
					_folder = SelectFolder();

					// The node-extension descent runs only when a base folder was found and the
					// leaf's direct parent is a node extension.
					if (_folder != null && IsNodeExtension)
					{
						var neElements = new List<IXmlElement>();
						// Climbs while the ancestor is a node extension and inserts each one at
						// the front, so the list runs outermost first. For example, a leaf in
						// extension B inside extension A inside a section gives [A, B].
						for (var n = LeafElement.XmlElement.ParentElement; n.Name == NodeExtensionElementName; n = n.ParentElement)
							neElements.Insert(0, n);

						foreach (var neElement in neElements)
                        {
							var ne = CreateNodeExtensionInstance(_settings, neElement, _folder);

							// An existing extension is reused and a missing one is created;
							// _folder then moves into its first subfolder, so the next, nested
							// extension is placed under it.
							var folders = _folder.OpenNodeExtension(ne);
							if (folders == null)
								folders = _folder.CreateNodeExtension(ne);

							_folder = folders.Folder.SubFolders[0];
						}
					}
				}
				return _folder;
			}
		}

		/// <summary>
		/// Submission to which leaf element belongs.
		/// </summary>
		protected virtual ISubmissionBase Submission
		{
			get
			{
				return _submission;
			}
		}

		/// <summary>
		/// Object created in database during execution.
		/// </summary>
		public ILeafObject ImportedLeaf { get; set; }
		#endregion

		#region Method(s).
		/// <summary>
		/// Validates the element.
		/// </summary>
		/// <returns><code>true</code> if the element is valid; otherwise <code>false</code>.</returns>
		public virtual Boolean Validate(ILogger logger)
		{
			return _leafElement.Validate(_regional, logger);
		}

		protected virtual IEnumerable<IFolderObject> Filter(IEnumerable<IFolderObject> folders)
		{
			// Keeps folders that can hold leaves, are not regional groups and are visible. If none
			// pass, the unfiltered input is returned so the selection still has candidates; for
			// example, three folders that are all hidden come back unchanged.
			var result = new List<IFolderObject>();

			foreach (var f in folders)
			{
				if (!f.CanHaveLeaf)
					continue;

				if (f.FolderType == TRS.Common.Data.Interface.Enums.FolderType.RegionalGroup)
				{
					continue;
				}

				if (!f.Visible)
				{
					continue;
				}

				result.Add(f);
			}

			return result.Count == 0 ? folders : result;
		}

		/// <summary>
		/// Open the folder associated with the leaf element.
		/// </summary>
		/// <returns></returns>
		protected virtual IFolder SelectFolder()
        {
            // Reading TemplateNodeId throws TemplateMappingNotFoundException when no ancestor maps
            // to a folder.
            var folders = _submission.Handle.FindFolders(TemplateNodeId).AsEnumerable();
            folders = Filter(folders);
            var element = LeafElement;
            var folder = FolderService.Value.Select(_settings, folders, element.XmlElement);
            // When Select finds nothing this returns null; Folder then stays uncached and searches
            // again on the next read.
            return folder == null ? null : FolderService.Value.CreateInstance(folder, Submission);
        }

		/// <summary>
		/// Clears the delegates and the element and regional references; _submission, _settings and
		/// _folder are kept.
		/// </summary>
		public virtual void Dispose()
		{
			FolderService = null;
			CreateNodeExtensionInstance = null;

			_leafElement = null;
			_regional = null;
		}
		#endregion
	}
}
