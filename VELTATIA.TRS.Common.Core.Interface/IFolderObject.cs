using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Used to represent a folder node within the ecp data model.
    /// </summary>
    public interface IFolderObject : IFolderNode, INodeObject, INamedObject, IIdObject, IDisposable, IUpdatable<IFolderObject>, IWCFObject<EctdFoldernode>
    {
        /// <summary>
        /// Factories for a folder's child objects and its submission.
        /// </summary>
        IFolderObject CreateFolderObject();
        ILeafObject CreateLeafObject();
        ISubmission CreateSubmission();
        /// <summary>
        /// Retrieves or assigns a value corresponding to whether or not this folder node initializes leaf nodes.
        /// </summary>
        bool LeafNodeInitialized { get; set; }
        /// <summary>
        /// Retrieves the name of the element that corresponds to <see cref="TemplateNodeID"/>.
        /// </summary>
        string ElementName { get; }
        bool Visible { get; set; }
        bool IsTemplateHolder { get; }
        /// <summary>
        /// Hides the get-only IFolderNode.Name and adds a setter; through IFolderNode the name
        /// stays read-only.
        /// </summary>
        new string Name { get; set; }
        bool CanHaveLeaf { get; set; }
        bool CanHaveElneren { get; set; }
        bool CanHaveNodeExtension { get; set; }
        bool CanHaveCustomFolder { get; set; }
        bool CanHaveLabel { get; set; }
        bool CustomDraw { get; set; }
        string AutoRename { get; set; }
        bool IsZA32RNodeExtensionFolder { get; set; }
        string LeafPath { get; set; }
        /// <summary>
        /// Untyped: Leaves is an ArrayList and SubFolders an IList, so elements need casts.
        /// </summary>
        ArrayList Leaves { get; }
        IList SubFolders { get; }
        string Title { get; set; }
        string ExtendedTitle { get; set; }
        string SectionNumber { get; }
        string AutoTitle { get; set; }
        /// <summary>
        /// The key and the NodeGroup object are both settable; keep them describing the same group.
        /// </summary>
        long NodeGroupKey { get; set; }
        string FullTitle { get; }
        string TemplateNodeID { get; set; }
        INodeGroup NodeGroup { get; set; }
        ISubmission Submission { get; }
        Modules Module { get; set; }
        IFolderObject ParentFolder { get; }
        FolderType FolderType { get; set; }
        FolderStatus FolderNodeStatus { get; set; }
        string OriginalTitle { get; set; }
        bool IsPrimaryFolderNode { get; set; }
        /// <summary>
        /// Nullable: null when no primary folder node key is set.
        /// </summary>
        long? PrimaryFolderNodeKey { get; set; }
        bool EditLocked { get; set; }
        /// <summary>
        /// Enumerates all leaf nodes, including nested ones.
        /// </summary>
        /// <returns>a list of all leaf-nodes contained by the present folder</returns>
        ArrayList GetLeafNodes();
        /// <summary>
        /// true restricts the result to direct leaves; the parameterless overload includes nested
        /// ones.
        /// </summary>
        ArrayList GetLeafNodes(bool immediateLeafOnly);
        void RemoveLeaf(ILeafObject leaf);
        void SetCompiled();
        ILeafObject SelectLeaf(string leafId);
        /// <summary>
        /// FindLeaves returns every leaf using the rendition; FindFirstLeaf returns a single one.
        /// </summary>
        ILeafObject[] FindLeaves(IDmsRendition rendition);
        ILeafObject FindFirstLeaf(IDmsRendition rendition);
        IFolderObject[] FindFolders(string templateNodeId);
        IFolderObject[] FindFolders(string[] templateNodeIds);
        void SetFinalized();
        /// <summary>
        /// Updated covers this folder; ChildFolderUpdated covers its child folders.
        /// </summary>
        event EventHandler Updated;
        event EventHandler ChildFolderUpdated;
        string GetMetadataFolderName(string metadataTitle);
        void InsertLeaf(ILeafObject leaf);
        ICollection GetSortedChildren(bool immediateLeafOnly, ISubmission current);
        IFolderObject GetCurrentFolder(ISubmission submission);
        bool HasMetadataFolderName(string region, string regionDTDVersion);
        /// <summary>
        /// forNodeExtensions selects between ordinary folders and node-extension folders for the
        /// same template node ID.
        /// </summary>
        IFolderObject[] FindFolders(string templateNodeId, bool forNodeExtensions);

        /// <summary>
        /// Gets the value for the alternate title.
        /// </summary>
        string AlternateTitle { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the subfolders have been initialized.
        /// </summary>
        bool SubFolderInitialized { get; set; }
        /// <summary>
        /// Resets the property of the folder
        /// </summary>
        void RetsetProperties(XmlNode propertyNode);

        /// <summary>
        /// Get all Leaf Nodes between the application elneren and the submission module
        /// </summary>
        /// <param name="leaf">Leaf Object to Move</param>
        ArrayList GetLeafNodesOfElnerenFromRootFolder(ILeafObject leaf);

        /// <summary>
        /// Takes no arguments, so the whole leaf list is affected.
        /// </summary>
        void ClearLeafNodes();
        IFolderObject GetFolderObject(long folderid);

        bool DosageFormEquals(string dosageForm);
        /// <summary>
        /// The two-argument form also compares dosage strength.
        /// </summary>
        bool DosageFormEquals(string dosageForm, string dosageStrength);

        /// <summary>
        /// Return the the folder object by the node group key and template node id.
        /// </summary>
        IFolderObject GetFolderObjectFromNodeGroup(long nodegroupId, string templateNodeId);

        /// <summary>
        /// Returns raw DataSet rows; GetFolderObjects returns folder objects for the same
        /// submission key.
        /// </summary>
        DataSet GetFolders(long submissionKey);

        CollectionBase GetFolderObjects(long submissionKey);

        /// <summary>
        /// Redeclared together with Equals; keep both consistent, since folders are compared
        /// through them.
        /// </summary>
        int GetHashCode();
        
        /// <summary>
        /// Returns all leafs in life cycle order
        /// </summary>
        ArrayList GetLeafNodesInLifeCycleOrder();

        /// <summary>
        /// This method will check if FolderNode have in visible child or not.
        /// </summary>
        bool HaveInvisibleChild();

        /// <summary>
        /// Any object.Equals satisfies this member; override it alongside GetHashCode.
        /// </summary>
        bool Equals(object obj);

        bool KeepOldFileName();

        bool ShowNameInFolder();

        /// <summary>
        /// Get the special params
        /// Folder: m3rOrigin
        /// </summary>
        string GetSpecialParam();

        /// <summary>
        /// Decision: is it special param or not
        /// </summary>
        bool IsSpecialParam();

        /// <summary>
        /// Name as shown; a companion to LeafPath and the special-param methods.
        /// </summary>
        string GetLeafPathOrigin();
    }
}
