/*
 * Represents one row of a generated table, such as a table of contents, built for either a
 * publication node or a bookmark, and links it into a tree of parent, owner collection and child
 * collection. An initialize method must run first: it creates the persisted record, attaches the
 * shared collection state, loads any matching row from the state's data set and creates an empty
 * child collection through an injected factory. Navigation properties walk the tree in document
 * order, and level, page and omission values are derived from the tree and from the node's
 * document. GetXML then writes the entry as a row element with text, destination, indent and font
 * attributes, and the Db methods store the record through a lazily resolved repository.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
    /// <summary>
    /// Table headings and entry data classes
    /// </summary>
    public class TableEntry : NameObject, ITableEntry
    {
        /// <summary>
        /// Resolved on first use through the injected factory and kept for the life of the entry.
        /// </summary>
        private IDBTableEntryNodesRepository _dbTableEntryNodesRepository;
        private TableGenerator _tableGenerator;


        #region Properties

        /// <summary>
        /// Handed unchanged to the child collection so every level of the tree shares the same node
        /// list.
        /// </summary>
        public ArrayList AllTableNodes { get; set; } = null;
        private ITableEntryCollectionState _state = null;
        private ITableEntry _parent = null;
        /// <summary>
        /// Cached destination page; -1 means not yet computed, and once DestinationPage sets it the
        /// value is reused on later reads.
        /// </summary>
        private int _destPage = -1;

        public CollectionBase Owner { get; private set; } = null;
        public bool ToBeRemoved { get; set; } = false;

        /// <summary>
        /// Stored from the bookmark initializer; only the bookmark path sets these flags in the
        /// code shown here.
        /// </summary>
        public bool MatchAddChildren { get; set; } = false;
        public bool MatchDoNotAddChildren { get; set; } = false;

        /// <summary>
        /// Fallback for IndentTableEntries, which a configuration value overrides whenever one is
        /// present.
        /// </summary>
        private bool _IndentTableEntries = true;

        public object EntryObject { get; set; } = null;
        public CollectionBase Children { get; private set; } = null;

        /// <summary>
        /// Cached nearest non-bookmark ancestor node for bookmark entries, set from the parent at
        /// creation or found by walking up the tree.
        /// </summary>
        private IPubNode _pubNodeParent = null;
        private IsOmittedFlags _isOmitted = IsOmittedFlags.NotOmitted;

        #endregion

        #region Public Methods
        public TableEntry() : base()
        {

        }

        /// <summary>
        /// A placeholder record must exist before State is assigned, because the State setter
        /// writes the owning table ID into DataModel. Type and ReferenceObjectID are set next
        /// because GetTableEntryRow filters on both. If a row matches, Data2Object replaces the
        /// placeholder with the stored values; otherwise the placeholder stays.
        /// CreateTableEntryCollection must have been injected before this call, since it builds the
        /// child collection.
        /// </summary>
        public void InitializeTableEntry4Params(ITableEntry parent, IPubNode node, ArrayList allTableNodes, ITableEntryCollectionState state)
        {
            DataModel = new IpubTableentrynode()
            {
                Text = string.Empty
            };

            State = state;
            _parent = parent;
            AllTableNodes = allTableNodes;
            EntryObject = node;
            ReferenceObjectID = node.ID;
            OmittedFlags = IsOmittedFlags.NotOmitted;


            // Node types without their own entry type are treated as activity nodes.
            switch (node.NodeType)
            {
                case NodeType.ActivityNode:
                    Type = TableEntryType.ActivityNode;
                    break;
                case NodeType.LinkNode:
                    Type = TableEntryType.LinkNode;
                    break;
                case NodeType.XRefNode:
                    Type = TableEntryType.XRefNode;
                    break;
                default:
                    Type = TableEntryType.ActivityNode;
                    break;
            }

            Data2Object(GetTableEntryRow());

            TableEntryCollection tableEntryCollection = CreateTableEntryCollection();
            tableEntryCollection.InitializeTableEntryCollectionWithState(this, AllTableNodes, State);
            Children = tableEntryCollection;
        }

        /// <summary>
        /// Creates a new pubTableEntry for the bookmark.
        /// </summary>
        /// <param name="parent">the parent pubTable</param>
        /// <param name="bookmark">the pubBookmark to add</param>
        /// <param name="allTableNodes"></param>
        /// <param name="addChildren"></param>
        /// <param name="doNotAddChildren"></param>
        /// <param name="state"></param>
        public void InitializeTableEntry6Params(ITableEntry parent, IPubBookmark bookmark, ArrayList allTableNodes,
                                bool addChildren, bool doNotAddChildren, ITableEntryCollectionState state)
        {
            DataModel = new IpubTableentrynode()
            {
                Text = string.Empty
            };

            State = state;
            _parent = parent;
            AllTableNodes = allTableNodes;
            EntryObject = bookmark;
            ReferenceObjectID = bookmark.ID;
            Type = TableEntryType.Bookmark;
            MatchAddChildren = addChildren;
            MatchDoNotAddChildren = doNotAddChildren;

            _pubNodeParent = parent.PubNodeParent; // Set upon creation and stored

            Data2Object(GetTableEntryRow());

            TableEntryCollection tableEntryCollection = CreateTableEntryCollection();
            tableEntryCollection.InitializeTableEntryCollectionWithState(this, AllTableNodes, State);
            Children = tableEntryCollection;
        }

        /// <summary>
        /// Convert.ToInt32 throws an OverflowException for keys outside the Int32 range, so only
        /// int-sized keys can be stored.
        /// </summary>
        public override long ID
        {
            get { return DataModel.TableEntryNodeKey; }
            set { DataModel.TableEntryNodeKey = Convert.ToInt32(value); }
        }

        /// <summary>
        /// The value must be non-null with an owner table, because its ID is copied into the record
        /// on assignment.
        /// </summary>
        public ITableEntryCollectionState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                DataModel.TableNodeId = value.OwnerTable.ID;
            }
        }

        /// <summary>
        /// Returns the entry after this one in a depth-first walk: the first child if there is one,
        /// otherwise the next sibling of this entry or of the nearest ancestor that has one.
        /// Example: for A with children B and C, B yields C, and C yields A's next sibling, or null
        /// when A is last at every level.
        /// </summary>
        public ITableEntry NextEntry
        {
            get
            {
                // check for the first child
                if (HasChildren())
                {
                    TableEntryCollection childEntries = Children as TableEntryCollection;
                    if (childEntries != null) return childEntries[0];
                }

                // check for siblings
                ITableEntry checkParent = this;
                while (checkParent != null)
                {
                    ITableEntry sibling = checkParent.NextSiblingEntry;
                    if (sibling != null) return sibling;
                    checkParent = checkParent.Parent;
                }

                // there are no siblings to the level in which it is nested
                return null;
            }
        }

        private ListDictionary FontLevels => TableGenerator.FontLevels;

        /// <summary>
        /// Looks this entry up in its owner collection and returns the following item, or null when
        /// there is no owner or this is the last item.
        /// </summary>
        public ITableEntry NextSiblingEntry
        {
            get
            {
                if (Owner == null) return null;

                TableEntryCollection siblingEntries = Owner as TableEntryCollection;
                if (siblingEntries != null)
                {
                    int index = siblingEntries.IndexOf(this);
                    if (index < Owner.Count - 1) return siblingEntries[index + 1];
                }
                return null; // there are no siblings (last entry of parent children)
            }
        }

        /// <summary>
        /// Bookmarks use the target page number clamped to zero or above; nodes use their
        /// document's start page clamped to one or above, or 1 when there is no document. Example:
        /// a document whose StartPage is 0 gives 1. The result is cached in _destPage.
        /// </summary>
        public int DestinationPage
        {
            get
            {
                if (_destPage > -1) return _destPage;

                if (Type == TableEntryType.Bookmark)
                {
                    IPubBookmark bookmark = EntryObject as IPubBookmark;
                    _destPage = (int)Math.Max(bookmark.Action.TargetPageNumber, 0L);
                    return _destPage;
                }
                // don't just look at parent's StartPage, because it may start on page 0
                IPubNode node = EntryObject as IPubNode;
                IDocument doc = node.GetDocument();
                _destPage = (doc == null) ? 1 : Math.Max(doc.StartPage, 1);
                return _destPage;
            }
        }

        /// <summary>
        /// An explicitly stored parent wins; otherwise the parent is read from the owning
        /// collection, if it is a TableEntryCollection.
        /// </summary>
        public ITableEntry Parent
        {
            get
            {
                if (_parent != null) return _parent;

                if (Owner != null)
                {
                    TableEntryCollection tec = Owner as TableEntryCollection;
                    if (tec != null) return tec.Parent;
                }
                return null;
            }
        }

        /// <summary>
        /// If the owner is not a TableEntryCollection, any stored parent is left as it was.
        /// </summary>
        public void SetOwner(CollectionBase owner)
        {
            Owner = owner;

            // Always set the 'parent' when the 'owner' is set
            TableEntryCollection tec = owner as TableEntryCollection;
            if (tec != null) _parent = tec.Parent;
        }

        public void RemoveOwner()
        {
            Owner = null;
            _parent = null;
        }

        /// <summary>
        /// Counts this entry and each ancestor that is not flagged ToBeRemoved. Example: root (1),
        /// a flagged child (0) and its child (1) put the grandchild at level 2; a flagged
        /// root-level entry gets level 0.
        /// </summary>
        public int Level
        {
            get
            {
                int nodeLevel = (ToBeRemoved ? 0 : 1);
                if (Parent != null) return Parent.Level + nodeLevel;

                return nodeLevel;
            }
        }

        // indent based on the initial tree hierarchy...could be negative (if remove child with children)
        public bool IndentTableEntries
        {
            // The configuration is read on every get, and a present value replaces whatever was
            // assigned through the setter.
            get
            {
                ConfigRetrievalHelper configRetrievalHelper = new ConfigRetrievalHelper();
                object indentTableEntries = configRetrievalHelper.GetConfig("IndentTableEntries");
                if (indentTableEntries != null)
                {
                    _IndentTableEntries = Convert.ToBoolean(indentTableEntries);
                }
                return _IndentTableEntries;
            }
            set { _IndentTableEntries = value; }
        }

        public ITableNode OwnerTable => State.OwnerTable;

        /// <summary>
        /// Unlike DestinationPage, a node's document start page is returned unclamped, and 0 when
        /// the node has no document.
        /// </summary>
        public int StartPage
        {
            get
            {
                if (Type == TableEntryType.Bookmark) return DestinationPage;
                IPubNode node = EntryObject as IPubNode;
                IDocument doc = node.GetDocument();
                if (doc != null)
                {
                    return doc.StartPage;
                }
                return 0;
            }
        }

        public int EndPage
        {
            get
            {
                if (Type == TableEntryType.Bookmark) return DestinationPage;
                IPubNode node = EntryObject as IPubNode;
                IDocument doc = node.GetDocument();
                if (doc != null)
                {
                    return doc.EndPage;
                }
                return 0;
            }
        }


        /// <summary>
        /// Only bookmarks can pass. The destination page is compared with the parent node's
        /// document range shifted down by one, so for document pages 5 to 7, destinations 4 to 6
        /// pass. A document with both pages at 0 or below accepts any destination. The bookmark
        /// must have a parent node with a document.
        /// </summary>
        public bool IsInPageRange()
        {
            if (Type != TableEntryType.Bookmark) return false;

            IPubNode pubNode = (this as TableEntry).PubNodeParent;
            IDocument doc = pubNode.GetDocument();

            return ((DestinationPage >= doc.StartPage - 1 && DestinationPage <= doc.EndPage - 1) ||
                // if both pages are set to 0 then bypass the check
                    (doc.StartPage <= 0 && doc.EndPage <= 0));
        }

        public TableEntryType Type
        {
            get { return (TableEntryType)DataModel.TableEntryType; }
            private set { DataModel.TableEntryType = Convert.ToInt32(value); }
        }

        /// <summary>
        /// For bookmarks, the first non-bookmark ancestor is cached once found; when none exists,
        /// the null result is not cached and the walk repeats on the next read.
        /// </summary>
        public IPubNode PubNodeParent
        {
            get
            {
                // 1. This entry is a node
                // 2. look up the hierarchy
                // note that this can be null on a default table type of 'Pub Links' if PubDocList exists

                if (Type != TableEntryType.Bookmark)
                {
                    return EntryObject as IPubNode;
                }

                if (_pubNodeParent == null)
                {
                    ITableEntry parent = Parent;
                    while (parent != null)
                    {
                        if (parent.Type != TableEntryType.Bookmark)
                        {
                            _pubNodeParent = parent.EntryObject as IPubNode;
                            break;
                        }
                        parent = parent.Parent;
                    }
                }

                return _pubNodeParent;
            }
        }

        public bool OmitFromTable => OmittedFlags == IsOmittedFlags.OmittedWithoutChildren ||
                                  OmittedFlags == IsOmittedFlags.OmittedWithChildren;

        /// <summary>
        /// Kept in a field and mirrored into the record, so the persisted IsOmitted value always
        /// matches.
        /// </summary>
        public IsOmittedFlags OmittedFlags
        {
            get { return _isOmitted; }
            set
            {
                _isOmitted = value;
                DataModel.IsOmitted = Convert.ToInt32(value);
            }
        }

        public long TableNodeID => State.OwnerTable.ID;

        public long ReferenceObjectID
        {
            get { return DataModel.ReferenceObjectId; }
            set { DataModel.ReferenceObjectId = value; }
        }

        public string Text
        {
            get { return DataModel.Text; }
            set { DataModel.Text = value; }
        }

        public DataSet TableEntriesDataSet => State.TableEntriesDataSet;

        /// <summary>
        /// This getter finds the dataset row related to this TableEntry.
        /// </summary>
        public DataRow GetTableEntryRow()
        {
            DataRow[] rows = null;

            if (TableEntriesDataSet != null)
            {
                string expression = null;

                if (Type == TableEntryType.Bookmark)
                {
                    expression = string.Format("{0}={1} AND {2}={3}", "TableEntryType", ((int)TableEntryType.Bookmark).ToString(),
                                               "ReferenceObjectID", ReferenceObjectID.ToString());
                }
                else
                {
                    expression = string.Format("{0}<>{1} AND {2}={3}", "TableEntryType", ((int)TableEntryType.Bookmark).ToString(),
                        "ReferenceObjectID", ReferenceObjectID.ToString());
                }
                rows = TableEntriesDataSet.Tables[0].Select(expression);
            }

            if (rows != null && rows.Length > 0)
            {
                return rows[0];
            }

            return null;
        }

        public bool HasChildren()
        {
            return Children != null && Children.Count > 0;
        }

        /// <summary>
        /// Searches depth-first and returns true for the first child anywhere below that is not
        /// flagged ToBeRemoved, even when its own parent is flagged.
        /// </summary>
        public bool ContainsNonFlaggedChildren()
        {
            if (!HasChildren()) return false;

            foreach (TableEntry entry in Children)
            {
                if (entry.ToBeRemoved == false) return true;             // found at least one child that isn't flagged
                bool hasChildren = entry.ContainsNonFlaggedChildren();   // check and see if the child has children unflagged
                if (hasChildren) return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the message and severity to the table generator's status log.
        /// </summary>
        private void LogStatus(string msg, MessageSeverity severity, bool createTaskLog)
        {
            // Track status
            TableGenerator.UpdateStatusAndLog(msg, severity, true);
        }

        /// <summary>
        /// Pushes all children contained in collection onto owner's collection directly following
        /// position of parent.  Note that the pusing function may recurse down the tree.
        /// </summary>
        public void Flatten()
        {
            if (Owner != null)
            {
                // Only flatten if the tree contains children. THis is to account for a 
                // child-less hierarchy where the user is deleting children in the method
                // that call Flatten (Forms.TableEntry.Delete)
                if (HasChildren())
                {
                    ITableEntry[] childEntries = null;

                    // Recurse (do all child children first
                    TableEntryCollection children = Children as TableEntryCollection;
                    if (children != null)
                    {
                        children.FlattenCollection();
                        childEntries = children.ToEntryArray();
                    }

                    // Clear the children
                    Children.Clear();

                    TableEntryCollection parentSiblings = Owner as TableEntryCollection;
                    if (parentSiblings != null) parentSiblings.Insert(parentSiblings.IndexOf(this) + 1, childEntries);
                }
            }
        }

        /// <summary>
        /// Unlike Flatten, this leaves the children in this entry's own collection and only asks
        /// that collection to flatten itself.
        /// </summary>
        public void FlattenChildren()
        {
            if (!HasChildren()) return;

            TableEntryCollection children = Children as TableEntryCollection;
            if (children != null) children.FlattenCollection();
        }

        public XmlElement GetXML(XmlElement parentElem, string tabLead, string separator,
                                 NameValueCollection nodeTitleDelimiters)
        {
            if (Type == TableEntryType.Bookmark) return GetBookmarkXML(parentElem, tabLead, separator);
            else return GetPubNodeXML(parentElem, tabLead, separator, nodeTitleDelimiters);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a row for a bookmark entry. Its text is the bookmark title plus tabLead, prefixed
        /// with the parent node's number and the separator when the table uses node numbers; for
        /// example number "2.1", separator " ", title "Intro" gives "2.1 Intro" followed by
        /// tabLead. The destination attributes are written only when the bookmark has an action.
        /// Any exception is logged and the row is skipped; because the row is appended only at the
        /// end, no partial row is added.
        /// </summary>
        private XmlElement GetBookmarkXML(XmlElement rowsNode, string tabLead, string separator)
        {
            IPubBookmark bookmark = EntryObject as IPubBookmark;
            IPubNode node = PubNodeParent;

            try
            {
                string rowText = bookmark.Title + tabLead;
                if (OwnerTable.UseNodeNumber && !StringHelper.IsNullOrEmpty(node.NodeNumber, false))
                {
                    rowText = String.Join(separator, node.NodeNumber, rowText);
                }

                XmlElement rowElem = rowsNode.OwnerDocument.CreateElement(TableGenerator.XmlAttrRow);

                XmlAttribute rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrNodeId);
                // Rows for bookmarks carry the ID of the bookmark's owning node rather than an ID
                // of their own.
                rowAttr.Value = Convert.ToString(bookmark.OwnerNode.ID, CultureInfo.InvariantCulture);
                rowElem.Attributes.Append(rowAttr);

                if (bookmark.ActionType != ActionType.None)
                {

                    rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrDestDefinition);

                    if (bookmark.ActionType == ActionType.WebURI)
                    {
                        rowAttr.Value = bookmark.WebURI;
                    }
                    else if (bookmark.ActionType == ActionType.FullRenditionName)
                    {
                        rowAttr.Value = String.Empty;
                    }
                    else if (bookmark.IsVirtual)
                    {
                        rowAttr.Value = Convert.ToString(bookmark.TargetRenditionKey, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        rowAttr.Value = bookmark.TargetRenditionName;
                    }
                    rowElem.Attributes.Append(rowAttr);

                    rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrDestIsVirtual);
                    rowAttr.Value = Convert.ToString(bookmark.IsVirtual, CultureInfo.InvariantCulture);
                    rowElem.Attributes.Append(rowAttr);

                    rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrDestType);
                    rowAttr.Value = Convert.ToString(bookmark.ActionType, CultureInfo.InvariantCulture);
                    rowElem.Attributes.Append(rowAttr);
                }

                rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrRowText);
                rowAttr.Value = rowText;
                rowElem.Attributes.Append(rowAttr);

                rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrDestinationPage);
                // The bookmark destination page is written as is, while node rows write one less.
                rowAttr.Value = Convert.ToString(DestinationPage, CultureInfo.InvariantCulture);
                rowElem.Attributes.Append(rowAttr);

                int curLevel = Level;

                // Add indenting
                int indentLevel = IndentTableEntries ? curLevel : 1;

                rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrLeftPadding);
                rowAttr.Value = Convert.ToString((float)(10 * (indentLevel - 1)), CultureInfo.InvariantCulture);
                rowElem.Attributes.Append(rowAttr);

                // Create an XmlAttribute and set its value based on primary font parameters
                // These attributes will assist when formatting the XHTML for web presentation
                object key = FontLevels.Contains(curLevel) ? curLevel : "default";
                foreach (DictionaryEntry d in (ListDictionary)FontLevels[key])
                {
                    rowAttr = rowsNode.OwnerDocument.CreateAttribute(Convert.ToString(d.Key, CultureInfo.InvariantCulture));
                    rowAttr.Value = Convert.ToString(d.Value, CultureInfo.InvariantCulture);
                    rowElem.Attributes.Append(rowAttr);
                }

                rowsNode.AppendChild(rowElem);
            }
            catch (Exception ex)
            {
                string msg = "An exception occurred while trying to create the destination for bookmark {0}. ";
                msg += "Skipping this bookmark.\n\nException:{1}";
                msg = string.Format(msg, bookmark.Title, ex.ToString());
                LogStatus(msg, MessageSeverity.Error, true);
            }

            return rowsNode;
        }


        /// <summary>
        /// Stored entry text takes precedence over the node's titles. Otherwise, when delimiters
        /// are given, the node name is split after the first delimiter that is neither the first
        /// nor the last character, and the separator mapped to that delimiter is inserted with "/t"
        /// turned into a tab. Example: delimiter ":" mapped to "/t" turns "Part 1: Scope" into
        /// "Part 1:", a tab, then " Scope". The short title replaces the name when the table asks
        /// for it and one is set. Unlike the bookmark row, this row is appended before its
        /// attributes are set, and there is no exception handling.
        /// </summary>
        private XmlElement GetPubNodeXML(XmlElement rowsNode, string tabLead, string separator,
                                        NameValueCollection nodeTitleDelimiters)
        {
            IPubNode node = EntryObject as IPubNode;
            string rowText = null;

            if (!StringHelper.IsNullOrEmpty(Text, false))
            {
                rowText = Text + tabLead;
            }
            else
            {
                string nodeName = node.Name;
                if (nodeTitleDelimiters != null && nodeTitleDelimiters.Count > 0)
                {
                    // Every delimiter key becomes one character inside a regular expression
                    // character class.
                    string regEx = "[" + string.Concat(nodeTitleDelimiters.AllKeys) + "]";
                    Match m = Regex.Match(nodeName, regEx);
                    int pos1 = m.Index;
                    // A delimiter at the very start of the name is skipped in favour of the next
                    // match; when there is no match the index is 0 and the name is left unchanged.
                    if (pos1 == 0) m = m.NextMatch();
                    if (m.Index > 0 && m.Index < nodeName.Length - 1)
                    {
                        if (nodeTitleDelimiters[m.Value] != null)
                        {
                            string lineSeparator = nodeTitleDelimiters[m.Value].Replace("/t", "\t");
                            int len = m.Index + 1;
                            nodeName = String.Join(lineSeparator, nodeName.Substring(0, len),
                                                   nodeName.Substring(len));
                        }
                    }
                }
                rowText = (OwnerTable.UseShortNodeTitle && !StringHelper.IsNullOrEmpty(node.ShortTitle, true)) ?
                    node.ShortTitle + tabLead : nodeName + tabLead;
            }

            if (OwnerTable.UseNodeNumber && !StringHelper.IsNullOrEmpty(node.NodeNumber, false))
            {
                rowText = String.Join(separator, node.NodeNumber, rowText);
            }

            XmlElement rowElem = rowsNode.OwnerDocument.CreateElement(TableGenerator.XmlAttrRow);
            rowsNode.AppendChild(rowElem);

            XmlAttribute rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrNodeId);
            rowAttr.Value = Convert.ToString(node.ID, CultureInfo.InvariantCulture);
            rowElem.Attributes.Append(rowAttr);

            rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrRowText);
            rowAttr.Value = rowText;
            rowElem.Attributes.Append(rowAttr);

            rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrDestinationPage);
            // The node page is written one lower than DestinationPage; for example a document
            // starting on page 3 is written as 2.
            rowAttr.Value = Convert.ToString((DestinationPage - 1), CultureInfo.InvariantCulture);
            rowElem.Attributes.Append(rowAttr);

            int curLevel = Level;

            // Add indenting
            int indentLevel = IndentTableEntries ? curLevel : 1;

            rowAttr = rowsNode.OwnerDocument.CreateAttribute(TableGenerator.XmlAttrLeftPadding);
            rowAttr.Value = Convert.ToString((float)(10 * (indentLevel - 1)), CultureInfo.InvariantCulture);
            rowElem.Attributes.Append(rowAttr);

            // Create an XmlAttribute and set its value based on primary font parameters
            // These attributes will assist when formatting the XHTML for web presentation
            object key = FontLevels.Contains(curLevel) ? curLevel : "default";
            foreach (DictionaryEntry d in (ListDictionary)FontLevels[key])
            {
                rowAttr = rowsNode.OwnerDocument.CreateAttribute(Convert.ToString(d.Key, CultureInfo.InvariantCulture));
                rowAttr.Value = Convert.ToString(d.Value, CultureInfo.InvariantCulture);
                rowElem.Attributes.Append(rowAttr);
            }
            return rowsNode;
        }

        #endregion

        #region NEW Properites

        /// <summary>
        /// Unity property injection supplies the factory; the repository is created on first use
        /// and cached, and stays null if no factory was injected.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IDBTableEntryNodesRepository> GetDBTableEntryNodesRepository { get; set; }
        protected IDBTableEntryNodesRepository DBTableEntryNodesRepository
        {
            get
            {
                if (_dbTableEntryNodesRepository == null && GetDBTableEntryNodesRepository != null)
                {
                    _dbTableEntryNodesRepository = GetDBTableEntryNodesRepository();
                }
                return _dbTableEntryNodesRepository;
            }
        }

        /// <summary>
        /// Resolved lazily like the repository; the generator supplies the font settings, the XML
        /// names and the status logging used by this entry.
        /// </summary>
        [global::Unity.Dependency]
        public Func<TableGenerator> GetTableGenerator { get; set; }
        protected TableGenerator TableGenerator
        {
            get
            {
                if (_tableGenerator == null && GetTableGenerator != null)
                {
                    _tableGenerator = GetTableGenerator();
                }
                return _tableGenerator;
            }
        }


        /// <summary>
        /// Called once by each initializer to create this entry's child collection.
        /// </summary>
        [Dependency]
        public Func<TableEntryCollection> CreateTableEntryCollection { get; set; }
        #endregion

        #region NEW Methods

        /// <summary>
        /// The persisted record behind ID, Type, Text, ReferenceObjectID, OmittedFlags and the
        /// owning table ID.
        /// </summary>
        public IpubTableentrynode DataModel { get; set; }

        /// <summary>
        /// The repository returns the new key, which is stored in the record so ID reflects the
        /// inserted row.
        /// </summary>
        public void InsertDb()
        {
            DataModel.TableEntryNodeKey = Convert.ToInt32(DBTableEntryNodesRepository.AddNew(DataModel));
        }

        public void DeleteDb()
        {
            DBTableEntryNodesRepository.Delete(DataModel.TableEntryNodeKey);
        }

        public void UpdateDb()
        {
            DBTableEntryNodesRepository.Update(DataModel);
        }


        /// <summary>
        /// A null row gives back a new empty record without replacing DataModel, so the caller's
        /// placeholder stays in use. Otherwise the columns are copied into a new record that
        /// replaces DataModel, including the stored owning table ID, and a DBNull text becomes
        /// null. OmittedFlags is then read back from the record so the cached field matches it.
        /// </summary>
        public IpubTableentrynode Data2Object(DataRow row)
        {
            if (row == null)
            {
                return new IpubTableentrynode();
            }

            IpubTableentrynode instance = new IpubTableentrynode()
            {
                TableEntryNodeKey = Convert.ToInt32(row["TableEntryNodeKey"]),
                ReferenceObjectId = Convert.ToInt32(row["ReferenceObjectID"]),
                Text = row["Text"] == DBNull.Value ? null : row["Text"].ToString(),
                IsOmitted = Convert.ToInt32(row["IsOmitted"]),
                TableEntryType = Convert.ToInt32(row["TableEntryType"]),
                TableNodeId = Convert.ToInt64(row["TableNodeID"]),
            };

            DataModel = instance;

            OmittedFlags = (IsOmittedFlags)DataModel.IsOmitted;

            return instance;
        }

        #endregion

    }
}
