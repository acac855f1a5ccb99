using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;


namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Interface definition for object node group.
	/// </summary>
	public interface INodeGroup : IIdObject, IWCFObject<EctdNodegroup>, IUpdatable<INodeGroup>, IDisposable
	{
		#region properties
        /// <summary>
        /// Indicates if the node is used as a placeholder for a folder
        /// </summary>
        bool IsVirtual {get;set;}
        /// <summary>
        /// Sort order of the first child node group; it goes with LastChildSortOrder when placing a
        /// new child between existing ones.
        /// </summary>
        double FirstChildSortOrder { get; }
        /// <summary>
        /// Returns true or false if the node is a NodeExtension in RelayMD203 and False in all ICH DTDs.
        /// </summary>
        bool IsNodeExtension { get; }
        /// <summary>
        /// Indicates that a child node has been updated. The NodeGroup passed in the SimpleEventArgs is the child NodeGroup
        /// </summary>
        event EventHandler ChildNodeUpdated;
        /// <summary>
        /// Represents the nodegroup recursive properties of the node.
        /// </summary>
        IMetaData[] RecursiveProperties { get; set; }
		/// <summary>
		/// returns the set of children NodeGroups.
		/// </summary>
		CollectionBase NodeGroups	{ get ; set ; }
		/// <summary>
		/// returns the ECTDTemplate of the NodeGroup
		/// </summary>
		IEctdTemplate Template { get ; set ; }
		/// <summary>
		/// returns a collection of metaData for that NodeGroup
		/// </summary>
		CollectionBase Properties { get ; set ; }
		/// <summary>
		/// returns the nodegroup above this one. null if root node.
		/// </summary>
		INodeGroup ParentGroup { get ; set ; }
		/// <summary>
		/// returns leaves directly under this node group.
		/// </summary>
		ArrayList Leaves { get ; }
		/// <summary>
		/// returns the FolderObject of the root node group.
		/// </summary>
		IFolderObject RootFolder { get ; set ; }
		/// <summary>
		/// returns the submission containing this node group
		/// </summary>
		long PrimarySubmissionKey { get ; set ; }
		/// <summary>
		/// when set, this is the owner submission that contain's this node group, the propery PrimarySubmissionKey is also updated.
		/// </summary>
		ISubmission OwnerSubmission { get ; set ; }
		/// <summary>
		/// Position of this node group among its siblings; a double, so a value can be fitted
		/// between two existing orders.
		/// </summary>
		double SortOrder { get ; set ; }
        /// <summary>
        /// Sort order of the last child node group, a base for appending a new child after the
        /// existing ones.
        /// </summary>
        double LastChildSortOrder { get; }
		/// <summary>
		/// Template node id of the parent, given as a string id rather than a node group reference.
		/// </summary>
		string ParentTemplateNodeID { get ; set ; }
        /// <summary>
        /// Children listed in the sort order of their template titles, which need not match the
        /// order given by SortOrder.
        /// </summary>
        IEnumerable<INodeGroup> SortedByTemplateTitleSortOrder{get;}
        /// <summary>
        /// Count exposed by the node group as an int, read only.
        /// </summary>
        int IndexCount { get; }
		/// <summary>
		/// Marks whether this node group is the primary node group.
		/// </summary>
		bool IsPrimaryNodeGroup{get;set;}

		/// <summary>
		/// returns the set of children NodeGroups.
		/// </summary>
		INodeGroup[] Children	{ get ; }

		/// <summary>
		/// Count exposed as an int, read only.
		/// </summary>
		int ManuCount { get; }

		#endregion

		#region methods
        /// <summary>
        /// Returns child node groups found from the given node group.
        /// </summary>
        INodeGroup[] GetChildren(INodeGroup finding);
		/// <summary>
		/// If objects are updated in the database, call this method to reload the relationships.
		/// </summary>
		void RefreshRelation();
		/// <summary>
		/// Replaces the metadata values.
		/// </summary>
		/// <param name="s">String to do replacement</param>
		/// <returns>Updated string</returns>
		string ReplaceMetadata(string s);
		/// <summary>
		/// Replaces the metadata values.
		/// </summary>
		/// <param name="s">String to do replacement</param>
		/// <param name="escape">whether to do oracle char escape</param>
		/// <returns>Updated string</returns>
		string ReplaceMetadata(string s, bool escape);
		/// <summary>
		/// Replaces the metadata values.
		/// </summary>
		/// <param name="s">String to do replacement</param>
		/// <param name="escape">whether to do oracle char escape</param>
		/// <param name="trim">whether need to trim the value of metadata</param>
		/// <returns>Updated string</returns>
		string ReplaceMetadataDetail(string s, bool escape, bool trim);
        /// <summary>
        /// Overload with the same parameters as ReplaceMetadataDetail; escape and trim have the
        /// same meaning here.
        /// </summary>
        string ReplaceMetadata(string s, bool escape, bool trim);
		/// <summary>
		/// Replaces the tag ##title##1#..#sub1#..#sub2#..#sub3##2#..#sub4##3 with list of strings
		/// i.e {sub1,sub4,}, {sub2,}, {sub3,}
		/// In this example, there are 3 titles.
		/// each title replace any duplicate title use previous title.
		/// </summary>
		/// <param name="text">text containing the tag ##title## </param>
		/// <returns>Array of titles</returns>
		ArrayList SplitTitle(string text);
        /// <summary>
        /// Get the NodeGroups that have NodeGroupIDs in the array templateNodeIds.
        /// </summary>
        /// <param name="templateNodeIds">string[] containing the NodeGroupIDs</param>
        /// <returns>INodeGroup[]</returns>
        INodeGroup[] GetNodeGroups(string[] templateNodeIds);
        /// <summary>
        /// Get the NodeGroup
        /// </summary>
        /// <param name="templateNodeId">string containing the NodeGroupID</param>
        /// <returns>INodeGroup[]</returns>
        INodeGroup[] GetNodeGroups(string templateNodeId);

        /// <summary>
        /// Looks up a single node group by its numeric key, unlike the GetNodeGroups overloads,
        /// which take template node id strings.
        /// </summary>
        INodeGroup GetNodeGroup(long nodegroupid);

        /// <summary>
        /// Search for children 'leaves' that has the NodeIDs in the parentTemplateNodeIDs.
        /// </summary>
        /// <returns>A collection of INodeGroups found</returns>
        CollectionBase FindChildrenByTemplateNodeID( params string [] parentTemplateNodeIDs );

        /// <summary>
        /// Search and returns a set of NodeGroups that are folders
        /// </summary>
        /// <param name="templateNodeIds">string[] containing the NodeGroupIDs</param>
        /// <returns>IFolderObject[]</returns>
        IFolderObject[] FindFolders(string[] templateNodeIds);

        /// <summary>
        /// Get the related sequence NodeGroups that have NodeGroupIDs templateNodeId.
        /// </summary>
        /// <param name="templateNodeId">string containing the NodeGroupIDs</param>
        /// <returns>INodeGroup[]</returns>
        INodeGroup[] GetRelatedSequenceNodeGroups(string templateNodeId);

		/// <summary>
		/// set the folder to be compiled.
		/// </summary>
		void SetFolderCompiled();
		/// <summary>
		/// set the folder to be finalized.
		/// </summary>
		void SetFolderFinalized();	

		/// <summary>
		/// Searches all leaves of the same rendition.
		/// </summary>
		/// <param name="rendition">Rendition type to search on</param>
		/// <returns>An array of ILeaf objecs with the same rendition type</returns>
		ILeafObject [] FindLeaves ( IDmsRendition rendition ) ;

		/// <summary>
		/// Returns the frist leaf in the current element with the same given rendition.
		/// </summary>
		/// <param name="rendition">Rendition type to search on</param>
		/// <returns>The first Leaf found within the current element. null if none found.</returns>
		ILeafObject FindFirstLeaf(IDmsRendition rendition);

		/// <summary>
		/// Adds a property with the given name and value.
		/// </summary>
		/// <param name="name">Name of the property</param>
		/// <param name="value">Value of the property</param>
		void AddProperty(string name, string value);

		/// <summary>
		/// Adds the new node to the tree.
		/// </summary>
		/// <param name="templateNodeId">The template node id.</param>
		/// <param name="sortOrder">The sort order.</param>
		/// <returns>newly added nodegroup</returns>
        INodeGroup AddNewChildNode(string templateNodeId, double? sortOrder);

		/// <summary>
		/// Adds the new node to the tree.
		/// </summary>
		/// <param name="parentNodeGroup">parent node group if this node group is children node.</param>
		/// <param name="templateNodeId">The template node id.</param>
		/// <param name="sortOrder">The sort order.</param>
		/// <returns>newly added nodegroup</returns>
		INodeGroup AddNewNode( INodeGroup parentNodeGroup,  string templateNodeId, double? sortOrder);    

        /// <summary>
        /// Get the singular NodeGroup
        /// </summary>
        /// <param name="templateName">string containing the NodeGroupIDs</param>
        /// <returns>INodeGroup</returns>
        INodeGroup SelectSingleNodeGroup(string templateName);

		/// <summary>
		/// get the single metadata for the method name.
		/// </summary>
		/// <param name="propertyName">Property name to list</param>
		string SelectSinglePropertyValue(string propertyName);
        /// <summary>
        /// Recursively build the folder with regards to the leaves added.
        /// </summary>
        void BuildFolderTree();
        
        /// <summary>
        /// save the metadata value
        /// </summary>
        /// <param name="dataName">Property name to list</param>
        /// <param name="newValue">new Property Value</param>
        /// <param name="order">User given Order to save.</param>
        void SaveMetadataValue(string dataName, string newValue, long order);
        
        /// <summary>
        /// Retrieves a single node for a given leaf id
        /// </summary>
        /// <param name="leafId">Leaf id to search</param>
        /// <returns>found leaf object</returns>
        ILeafObject SelectLeaf(string leafId);

        /// <summary>
        /// Copies the metadata properties from another node group onto this one.
        /// </summary>
        void CopyPropertiesFrom(INodeGroup sourceNodeGroup);

		/// <summary>
		/// Factory members that make new node group, metadata, folder and template instances, so
		/// callers need not depend on concrete types.
		/// </summary>
		INodeGroup CreateNodeGroup( );
		IMetaData CreateMetaData( );
		IMetaData CreateMetaDataWith4Params( INodeGroup nodeGroup, string mdName, string mdValue, long sortOrder );		
		IFolderObject FolderObjectInstance();

        /// <summary>
        /// Templates filtered by category, type and version, the same three keys
        /// ResolveEctdTemplate uses on the generator.
        /// </summary>
        IEnumerable<IEctdTemplate> GetEctdTemplatesByCategory(string category, string type, string version);

        IEctdTemplate CreateEctdTemplate();

        /// <summary>
        /// Reloads this node group's state.
        /// </summary>
        void Refresh();
		#endregion
	} //end INodeGroup
} //end namespace VELTATIA.TRS.Common.Core.Interface
