/*
 * Wraps a special folder definition, a leaf element and a parent folder as an
 * ISpecialNodeExtension, answering metadata and display values from them rather than from XML. All
 * three constructor arguments are required.
 */
namespace VELTATIA.TRS.eCTD.Core.Base.Import
{
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.eCTD.Core.Interface;
	using VELTATIA.TRS.eCTD.Core.Interface.Import;
	using VELTATIA.TRS.eCTD.Core.Interface.Xml;
	using System;
	using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
	using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

	public class SpecialNodeExtension : ISpecialNodeExtension
	{
		public SpecialNodeExtension(ISpecialFolderDefinition specialFolderInfo, ILeafElement leaf, IFolder parentFolder)
		{
            if (specialFolderInfo == null)
                throw new ArgumentNullException(nameof(specialFolderInfo));

			if (leaf == null)
				throw new ArgumentNullException(nameof(leaf));

			if (parentFolder == null)
				throw new ArgumentNullException(nameof(parentFolder));

            SpecialFolderDefinition = specialFolderInfo;
            LeafElement = leaf;
            ParentFolder = parentFolder;
        }

        public string FolderName => SpecialFolderDefinition.FolderName;
        public bool IsRegional => LeafElement.IsRegional;
        public INode Parent => LeafElement.Parent;
        public double SortOrder => SpecialFolderDefinition.SortOrder;
        public ISpecialFolderDefinition SpecialFolderDefinition { get; }
        protected ILeafElement LeafElement { get; }
        protected virtual IFolder ParentFolder { get; }
        public string Title => SpecialFolderDefinition.Title;

		/// <summary>
		/// Creating nested extensions is not supported, so every call throws.
		/// </summary>
		public INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param, double sortOrder = -1)
			=> throw new NotSupportedException("This method is not supported for Special node extension");

		public string GetMetadataValue(string name)
		{
			switch(name)
			{
				case "Title":
					return Title;

				case "FolderName":
					return FolderName;

				case "LeafPath":
					// Trailing slashes and backslashes are stripped before appending, so "a/b/"
					// and folder "c" give "a/b/c".
					return ParentFolder.Handle.LeafPath.TrimEnd(new[] { '/', '\\' }) + '/' + FolderName;

				// Fixed values: always reported as a first-level subfolder.
				case "IsSubFolder":
					return "true";

				case "Level":
					return "1";

				default:
					// Any other metadata name gives null.
					return null;
			}
		}
	}
}
