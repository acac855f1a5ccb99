using System;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// A template read from XML; ICloneable lets callers take their own copy of it.
	/// </summary>
	public interface ITemplate : INamedObject, ICloneable
	{
		/// <summary>
		/// Gets the template category
		/// </summary>
		string Category { get; }
		/// <summary>
		/// Gets the template type
		/// </summary>
		string Type { get; }
		/// <summary>
		/// Gets the template version
		/// </summary>
		string Version { get; }
		/// <summary>
		/// Gets the DTD version
		/// </summary>
		string DTDVersion { get; }
		/// <summary>
		/// Gets the xml document of the template
		/// </summary>
		XmlDocument XmlDocument { get; }

		/// <summary>
		/// For node-extensions: Gets the id of the parent folder node in the main template
		/// </summary>
		string ParentTemplateNodeId { get; }

		/// <summary>
		/// For root node zero: Gets all node-extension templates
		/// </summary>
		ITemplate[] ChildTemplates { get; }

		/// <summary>
		/// Gets all root nodes in this template
		/// </summary>
		ITemplateNode[] RootNodes { get; }

		/// <summary>
		/// Find template node for folder node
		/// </summary>
		/// <param name="folderNode"></param>
		/// <returns></returns>
		ITemplateNode GetNode(IFolderNode folderNode);

		/// <summary>
		/// Gets a value indicating if this is a node extension template
		/// </summary>
		bool IsNodeExtension { get; }

		/// <summary>
		/// Gets the format version
		/// </summary>
		string FormatVersion { get; }
	}
}
