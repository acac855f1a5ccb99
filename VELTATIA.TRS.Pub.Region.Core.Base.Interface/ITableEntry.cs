using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
    using System.Xml;

    /// <summary>
    /// The ITableEntry interface is used to represent a generic entry in the table.
    /// </summary>
    public interface ITableEntry : INamedObject, IIdObject
    {
        /// <summary>
        /// Every table node in the publication, shared by all entries when they are initialised.
        /// </summary>
        ArrayList AllTableNodes { get; }

        CollectionBase Children { get; }

        bool ContainsNonFlaggedChildren();

        int DestinationPage { get; }

        int EndPage { get; }

        /// <summary>
        /// Flatten and FlattenChildren lift nested entries up to a single level.
        /// </summary>
        void Flatten();

        void FlattenChildren();

        object EntryObject { get; }

        bool HasChildren();

        /// <summary>
        /// False for entries that lie outside the page range chosen for the table.
        /// </summary>
        bool IsInPageRange();

        bool IndentTableEntries { get; set; }

        int Level { get; }

        bool MatchAddChildren { get; set; }

        bool MatchDoNotAddChildren { get; set; }

        ITableEntry NextEntry { get; }

        ITableEntry NextSiblingEntry { get; }

        /// <summary>
        /// Worked out from OmittedFlags; it is read-only.
        /// </summary>
        bool OmitFromTable { get; }

        IsOmittedFlags OmittedFlags { get; set; }

        CollectionBase Owner { get; }

        ITableNode OwnerTable { get; }

        // Returns the reference to the parent node of this table entry
        ITableEntry Parent { get; }

        // Returns the reference to the PubNode parent of this table entry
        IPubNode PubNodeParent { get; }

        long ReferenceObjectID { get; set; }

        /// <summary>
        /// RemoveOwner and SetOwner keep the Owner collection in step with the parent collection.
        /// </summary>
        void RemoveOwner();

        DataRow GetTableEntryRow();

        void SetOwner(CollectionBase owner);

        int StartPage { get; }

        long TableNodeID { get; }

        string Text { get; set; }

        /// <summary>
        /// Marks the entry for removal later, so it is not dropped while its collection is still
        /// being walked.
        /// </summary>
        bool ToBeRemoved { get; set; }

        TableEntryType Type { get; }

        ITableEntryCollectionState State { get; }

        DataSet TableEntriesDataSet { get; }

        /// <summary>
        /// Returns the XML representation of the entry.
        /// </summary>
        /// <param name="parentElem"> is the element this entry will be added to.</param>
        /// <param name="tabLead"></param>
        /// <param name="separator"></param>
        /// <param name="nodeTitleDelimiters"></param>
        /// <returns></returns>
        XmlElement GetXML(XmlElement parentElem, string tabLead, string separator, NameValueCollection nodeTitleDelimiters);

        /// <summary>
        /// Initialises an entry from a publication node; the number in the method name is its
        /// parameter count.
        /// </summary>
        void InitializeTableEntry4Params(ITableEntry parent, IPubNode node, ArrayList allTableNodes, ITableEntryCollectionState state);

        /// <summary>
        /// Initialises an entry from a bookmark; addChildren and doNotAddChildren decide whether
        /// child bookmarks are added.
        /// </summary>
        void InitializeTableEntry6Params(ITableEntry parent, IPubBookmark bookmark, ArrayList allTableNodes, bool addChildren, bool doNotAddChildren, ITableEntryCollectionState state);
    
        void InsertDb();

        void UpdateDb();

        void DeleteDb();
    }
}
