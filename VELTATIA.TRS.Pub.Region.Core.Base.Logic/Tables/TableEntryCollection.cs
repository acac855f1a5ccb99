/*
 * Builds the tree of entries for a generated table from publication nodes and their bookmarks,
 * prunes it, and renders the entries as XML rows. A top-level TableEntryCollection is set up with
 * InitializeTableEntryCollectionWithBool, which creates the ITableEntryCollectionState. Nested
 * collections use InitializeTableEntryCollectionWithState and are handed that state, a parent
 * entry and the same node list. Entries are added first, each with a ToBeRemoved flag chosen from
 * the node's bookmark options and the table's match rules; outside display mode, flagged entries
 * are removed only after the whole tree exists, and their children are moved up into their place.
 * TableEntryCollectionState holds the owning table, the display flag and a lazily fetched data
 * set, and the two WordML classes expose element tags and a cached margin child.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	using System;
	using System.Collections;
	using System.Xml;
	using global::Unity;
	using System.Collections.Specialized;
	using System.Globalization;
	using VELTATIA.TRS.Common.Core.Interface;
	using VELTATIA.TRS.Common.Core.Logic;
	using VELTATIA.TRS.Common.Data.Interface.Enums;
	using VELTATIA.TRS.Common.Utility.Helper;
	using VELTATIA.TRS.Job.Interface;
	using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
	using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Exceptions;
	using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Helpers;
	using VELTATIA.TRS.WCF.DB.Repository.Interface;
	using PDFData = VELTATIA.TRS.Common.Data.Interface;
	using DataDomain = VELTATIA.TRS.Common.Data.Interface;

	/// <summary>
	/// Typed list of ITableEntry for one level of the table tree; Add, AddRange and both Insert
	/// overloads set each entry's owner to this collection, while Remove and Clear release it, so
	/// ownership follows membership only when entries go through these methods.
	/// </summary>
	public class TableEntryCollection : CollectionBase
	{		
		#region Constructors		
		public TableEntryCollection()
		{			
		}
		#endregion Constructors
		#region Properties

		#region Private members
		/// <summary>
		/// Display flag given to the top-level initializer; other members read the value through
		/// State.DisplayMode.
		/// </summary>
		private bool _display;
		/// <summary>
		/// Cached generator, filled on the first read of TableGenerator.
		/// </summary>
		private TableGenerator _tableGenerator;
		/// <summary>
		/// Table node given to the top-level initializer; it is used only to create State.
		/// </summary>
		private ITableNode _table = null;
		#endregion Private members
		/// <summary>
		/// Called on a read of TableGenerator while the cached generator is still null; without it
		/// TableGenerator returns null.
		/// </summary>
		[Dependency]
		public Func<TableGenerator> GetTableGenerator { get; set; }

		/// <summary>
		/// LogWriter, UsingBookmarkLevels, BookmarkLevels, Job and LogStatus all read through this
		/// property, so they need the factory to be injected.
		/// </summary>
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
		/// Copied onto every entry just before it renders in GetAllTableXML.
		/// </summary>
		public bool IsIndentTableEntries
		{
			get; set;
		} = true;

		public ILogWriter LogWriter
		{
			get { return TableGenerator.LogWriter; }
		}

		/// <summary>
		/// Null until one of the initializers runs, so OwnerTable, DisplayMode, GoToLevel and every
		/// property built on OwnerTable can only be read after initialization.
		/// </summary>
		public ITableEntryCollectionState State 
		{
			get; 
			private set;
		} = null;

		/// <summary>
		/// Publication nodes selected for the table; a node's membership in this list decides
		/// whether it becomes an entry.
		/// </summary>
		public ArrayList AllTableNodes
		{
			get;set;
		}
		= null;

		/// <summary>
		/// Null for the top-level collection, which makes its Level equal 1.
		/// </summary>
		public ITableEntry Parent
		{
			get;set;
		} = null;

		/// <summary>
		/// Used only by the top-level initializer, with the table node and the display flag.
		/// </summary>
		[Dependency]
		public Func<ITableNode, bool, ITableEntryCollectionState> CreateTableEntryCollectionState  { get; set; }		

		[Dependency]
		public Func<ITableEntry> CreateTableEntry { get; set; }

		#endregion Properties

		#region Methods
		/// <summary>
		/// Sets up a nested collection that reuses the caller's state and node list. Parent must
		/// not be null, because its Type is always read. Bookmark children are added before node
		/// children, so bookmark entries come first in the list.
		/// </summary>
		public void InitializeTableEntryCollectionWithState(ITableEntry parent, ArrayList allTableNodes, ITableEntryCollectionState state)
		{
			State = state;
			AllTableNodes = allTableNodes;
			Parent = parent;

			// Bookmark entries are added only outside display mode, only when bookmark levels are
			// in use, and only when the parent's match did not forbid children.
			if (!DisplayMode && UsingBookmarkLevels && !Parent.MatchDoNotAddChildren)
			{ 
				AddBookmarkChildren(Parent);
			}

			// An entry for a bookmark gets only bookmark children, never publication nodes.
			if (Parent.Type != TableEntryType.Bookmark)
			{ 
				AddPubNodeChildren(AllTableNodes);
			}
		}

		private IPubNode PubNodeParent
		{			
			get
			{
				return Parent == null ? null : Parent.PubNodeParent;
			}
		}

		public bool UsingBookmarkLevels
		{
			get { return TableGenerator.UsingBookmarkLevels; }
		}

		/// <summary>
		/// Level strings that IsInBookmarkLevels compares with one-based bookmark depths or with
		/// the value all.
		/// </summary>
		public ArrayList BookmarkLevels
		{
			get{ return TableGenerator.BookLevels; }
		}
		public IJob Job
		{
			get{ return TableGenerator.CurrentJob; }
		}
		
		/// <summary>
		/// Deepest level kept after pruning; zero or less keeps every level.
		/// </summary>
		public int GoToLevel
		{
			get{ return OwnerTable.TableContent.GoToLevel; }
		}
		
		public TableContentType TableContentType
		{
			get{ return OwnerTable.ContentType; }
		}
		
		public TableType TableType
		{
			get{ return OwnerTable.TableType; }
		}

		public CollectionBase Rules
		{
			get { return OwnerTable.TableContent.MatchRules; }
		}

		/// <summary>
		/// One-based depth: a collection under an entry at level 2 is at level 3.
		/// </summary>
		public int Level
		{
			get
			{
				if (Parent != null)
					return Parent.Level + 1;
				else
					return 1;
			}
		}

		public ITableNode OwnerTable
		{
			get { return State.OwnerTable; }
		}

		public bool AddParentNode
		{
			get { return OwnerTable.TableContent.Table.AddParentNode; }
		}

		public bool DisplayMode
		{
			get { return State.DisplayMode; }
		}

		public System.Data.DataSet TableEntriesDataSet
		{
			get
			{
				return State.TableEntriesDataSet;
			}
		}

		#region Construction/Destruction
		/// <summary>
		/// State must be created before AddPubNodeChildren, because TableContentType, DisplayMode
		/// and OwnerTable all read through it. Pruning runs only after the whole tree has been
		/// added.
		/// </summary>
		public void InitializeTableEntryCollectionWithBool(ITableNode table, ArrayList allTableNodes, bool display)
		{
			AllTableNodes = allTableNodes;
			_table = table;
				
			_display = display;				
			State = CreateTableEntryCollectionState(_table, _display);

			AddPubNodeChildren(AllTableNodes);
							
			if (!DisplayMode)
			{ 
				// Example: with GoToLevel 2, every entry at level 3 or deeper is flagged.
				// RemoveFlaggedNodes prunes child collections before their own level, so by the
				// time a level-3 entry is removed, its flagged descendants are already gone.
				if (GoToLevel > 0)
                    SetAllRemovedBelowLevel(GoToLevel);

				RemoveFlaggedNodes();
			}
		}	
		/// <summary>
		/// Any entry object that is not an IPubBookmark is treated as a publication node.
		/// </summary>
		private void AddBookmarkChildren(ITableEntry parentObject)
		{			
			if (parentObject.EntryObject is IPubBookmark)
			{
				AddBookmarkChildrenForBookmark(parentObject.EntryObject as IPubBookmark);	
			}
			else
			{				
				AddBookmarkChildrenForPubNode(parentObject.EntryObject as IPubNode);					
			}
		}

		private void AddBookmarkChildrenForPubNode(IPubNode parent)
		{
			//we need to use GetBookmarks because of UseExpanders
			CollectionBase bookmarks;
			// Reconciliation is on, so IfBookmarks becomes CurrentLevelAndMerge when bookmarks
			// exist and Merge when none do. Bookmark entries are added only for CurrentLevel and
			// CurrentLevelAndMerge.
			BookmarkOptions option = GetBookmarkOptions(parent, true, out bookmarks);
			if (bookmarks != null && bookmarks.Count > 0
				&& (option == BookmarkOptions.CurrentLevel || option == BookmarkOptions.CurrentLevelAndMerge))
			{
				foreach (IPubBookmark currBookmark in bookmarks)
				{					
					AddBookmarkChild(currBookmark);
				}
			}
		}

		private void AddBookmarkChildrenForBookmark(IPubBookmark parent)
		{
			// A child collection of any other type is ignored.
			PubBookmarkCollection children = parent.ChildCollection as PubBookmarkCollection;
			if (children != null && children.Count > 0)
			{
				foreach (IPubBookmark currBookmark in children)
				{					
					AddBookmarkChild(currBookmark);
				}
			}		
		}

		/// <summary>
		/// Every bookmark gets an entry, even one that does not qualify. A non-qualifying entry is
		/// only flagged, which lets RemoveFlaggedNodes keep its children in its place.
		/// </summary>
		private void AddBookmarkChild(IPubBookmark bookmark)
		{
			bool addBookmark, addChildren, doNotAddChildren, doNotAddBookmark;
			GetTableMatch(bookmark, out addBookmark, out addChildren, out doNotAddBookmark, out doNotAddChildren);

			if (addBookmark)
			{
				LogStatus(String.Format("Processing bookmark {0}.",bookmark.Title), 
					PDFData.Enums.MessageSeverity.Detailed, true);
			}

			ITableEntry newEntry = CreateTableEntry();
			newEntry.InitializeTableEntry6Params(Parent, bookmark, AllTableNodes, addChildren, doNotAddChildren, State);
			
			Add(newEntry);

			//if this bookmark is a link and it is a range of pages then we should add it.
			bool keepEntry = bookmark.ActionType != PDFData.Enums.ActionType.Undefined || newEntry.IsInPageRange();

			// Example: a bookmark with Indent 1 has depth "2", so with BookmarkLevels holding only
			// "1" it is flagged. It is also flagged when it has no action and lies outside the
			// page range, when an Exclude rule matches it, or when it was never included.
			newEntry.ToBeRemoved = (!keepEntry || !IsInBookmarkLevels(bookmark)) || (doNotAddBookmark || !addBookmark);
		}
						
		/// <summary>
		/// Structured tables nest entries by node hierarchy. For other content types, nodes are
		/// added only in the top-level collection, so nested collections of those tables get no
		/// node children here.
		/// </summary>
		private void AddPubNodeChildren(ArrayList pubNodes)
		{
			if (pubNodes == null || pubNodes.Count == 0)
				return;

			//toc
			if (TableContentType == TableContentType.Structured)
			{
				if (Parent != null)
					AddPubNodeChildrenStructured(Parent.EntryObject as IPubNode);
				else
					AddTopLevelStructured();
			}
			//For listoftables we want to add only the currnode itself (and its children)			
			else if (Parent == null)
			{
				AddPubNodeChildrenFlat(pubNodes.ToArray(typeof(IPubNode)) as IPubNode[]);			
			}
		}

		/// <summary>
		/// A child in AllTableNodes becomes an entry here; a child not in it is skipped, but its
		/// descendants are still searched. Example: under A, if B is not selected but B's child C
		/// is, C becomes a direct entry under A's entry.
		/// </summary>
		private void AddPubNodeChildrenStructured(IPubNode parent)
		{
			if (parent == null || parent.ChildNodes == null || parent.ChildNodes.Count == 0)
				return;

			foreach (IPubNode child in parent.ChildNodes)
			{
				if (AllTableNodes.Contains(child))
				{
					AddPubNodeStructured(child);			
				}
				else
				{
					AddPubNodeChildrenStructured(child);
				}
			}
		}

		/// <summary>
		/// A node becomes a root entry only when no ancestor at any depth is selected. Example:
		/// with A and C selected and C under B under A, only A is added here.
		/// </summary>
		private void AddTopLevelStructured()
		{
			foreach (IPubNode pn in AllTableNodes)
			{
				if (pn.ParentNode != null)
				{
					IPubNode parent = pn.ParentNode;
					bool continueLoop = false;
					//check to see if this pn is part of the table and child of another in the table.
					while (parent != null)
					{
						if (AllTableNodes.Contains(parent))
						{
							continueLoop = true;
							break;
						}
						else	//prepare for next loop
						{
							parent = parent.ParentNode;
						}
					}

					if (continueLoop)	//pppNode will be added later
						continue;
				}

				AddPubNodeStructured(pn);
			}
		}

		/// <summary>
		/// Outside display mode, reconciliation is off, so IfBookmarks stays as it is and no
		/// bookmarks are fetched. CurrentLevel and Merge entries are kept, except in Document
		/// tables when AddParentNode is off. The two AndMerge options are always flagged.
		/// IfBookmarks is flagged when the entry has unflagged children. Any other option adds no
		/// entry. In display mode, every node is added unflagged.
		/// </summary>
		private void AddPubNodeStructured(IPubNode node)
		{
			BookmarkOptions bookmarkOption;
			ITableEntry te;

			//if _display is true then we're using this as a tree and we need to add them all
			if (!DisplayMode)
			{
				bookmarkOption = GetBookmarkOptions(node, false);
				te = CreateTableEntry();
				te.InitializeTableEntry4Params(Parent, node, AllTableNodes, State);
				switch (bookmarkOption)
				{
					case BookmarkOptions.CurrentLevel:
					case BookmarkOptions.Merge:	
						if (OwnerTable.TableType == TableType.Document)
						{
							te.ToBeRemoved = !AddParentNode;
						}

						Add(te);
						return;
					case BookmarkOptions.CurrentLevelAndMerge:
					case BookmarkOptions.MergeAndCurrentLevel:
						te.ToBeRemoved = true;
						Add(te);
						break;
					case BookmarkOptions.IfBookmarks:
						te.ToBeRemoved = te.ContainsNonFlaggedChildren();
						Add(te);
						break;
				}
			}
			else
			{
				te = CreateTableEntry();
				te.InitializeTableEntry4Params(Parent, node, AllTableNodes, State);
				Add(te);
			}
		}

		/// <summary>
		/// Outside display mode, only nodes whose reconciled option is CurrentLevel or
		/// CurrentLevelAndMerge get an entry. FlattenChildren runs after the entry has been added
		/// to this collection.
		/// </summary>
		private void AddPubNodeChildrenFlat(IPubNode[] pubNodes)
		{
			//For listoftables we want to add only the pubNodes array itself (and its children)			
			foreach (IPubNode child in pubNodes)
			{			
				if (!DisplayMode)
				{
					BookmarkOptions option = GetBookmarkOptions(child, true);
					if (option == BookmarkOptions.CurrentLevelAndMerge || option == BookmarkOptions.CurrentLevel)
					{
						ITableEntry newEntry = CreateTableEntry();
						newEntry.InitializeTableEntry4Params(Parent, child, AllTableNodes, State);
                        // Example: with AddParentNode on and unflagged children present,
                        // CurrentLevel gives ToBeRemoved false, while CurrentLevelAndMerge gives
                        // true. With AddParentNode off, the entry is always flagged.
                        newEntry.ToBeRemoved = !(AddParentNode && newEntry.ContainsNonFlaggedChildren()) || option == BookmarkOptions.CurrentLevelAndMerge;
                        Add(newEntry);
						newEntry.FlattenChildren();	
					}
				}
				else
				{
					ITableEntry newEntry = CreateTableEntry();
					newEntry.InitializeTableEntry4Params(Parent, child, AllTableNodes, State);
					Add(newEntry);
					newEntry.FlattenChildren();
				}
			}
		}

		/// <summary>
		/// Only flags entries, in this collection and in every nested one; RemoveFlaggedNodes does
		/// the removing later.
		/// </summary>
		private void SetAllRemovedBelowLevel(int goToLevel)
		{
			foreach (ITableEntry entry in this)
			{
				if (entry.Level > goToLevel)
					entry.ToBeRemoved = true;

				if (entry.HasChildren())
					(entry.Children as TableEntryCollection).SetAllRemovedBelowLevel(goToLevel);			
			}		
		}
		
		//Look for a child node that is not a bookmark.
		private bool HasChildPubNode(IPubNode node)
		{
			foreach (ITableEntry entry in this)
			{
				// Bookmark entries are skipped together with everything beneath them.
				if (entry.Type == TableEntryType.Bookmark)
				{
					continue;
				}

				IPubNode pubNode = entry.EntryObject as IPubNode;

				if (pubNode.ID == node.ID)
					return true;

				if (entry.HasChildren())
					if ((entry.Children as TableEntryCollection).HasChildPubNode(node))
						return true;
			}

			return false;
		}

		/// <summary>
		/// Works in two passes, because the list cannot change while it is being enumerated. The
		/// first pass collects flagged entries and recurses, so deeper levels are pruned first. The
		/// second pass removes each collected entry and may insert its children at its old index.
		/// In Document tables, children are always moved up. Elsewhere, an entry marked
		/// OmitFromTable keeps its children only if it is a Node entry; otherwise they are dropped
		/// with it.
		/// </summary>
		private void RemoveFlaggedNodes()
		{			
			ArrayList nodesToAdd = new ArrayList();

			foreach (ITableEntry te in this)
			{				
				// In Document tables, OmitFromTable alone never removes an entry.
				bool omitFromTable = te.OmitFromTable
									&& (OwnerTable.TableType != TableType.Document);

				if (te.ToBeRemoved || omitFromTable)
				{
					nodesToAdd.Add(te);
				}

				if (te.HasChildren())
				{
					TableEntryCollection children = te.Children as TableEntryCollection;
					if (children != null)
					{
						children.RemoveFlaggedNodes();
					}
				}
			}

			foreach (ITableEntry remItem in nodesToAdd)
			{
				// The index is looked up again for each item, because earlier removals and
				// insertions in this loop shift positions.
				int remIndex = this.IndexOf(remItem);
				ITableEntry[] teChildren = null;

				bool isMarkedForDel = remItem.OmitFromTable && remItem.Type == TableEntryType.Node;
				if (OwnerTable.TableType == TableType.Document)
					isMarkedForDel = true;

				if (!remItem.OmitFromTable || isMarkedForDel )
				{
					if (remItem.HasChildren())
					{
						TableEntryCollection children = remItem.Children as TableEntryCollection;
						if (children != null)
							teChildren = children.ToEntryArray();
					}
				}

				Remove( remItem );

				// Example: removing B, which has children X and Y, from [A, B, C] gives [A, X, Y,
				// C]. X and Y now belong to this collection and sit one level higher.
				if (teChildren != null && teChildren.Length > 0)
					this.Insert(remIndex, teChildren);
			}
		}

		/// <summary>
		/// Loops over a snapshot and looks up each entry's current index before calling Flatten, so
		/// the loop does not depend on the list staying unchanged.
		/// </summary>
		public void FlattenCollection()
		{
			ITableEntry[] tmpAr = ToEntryArray();

			foreach (ITableEntry te in tmpAr)
			{
				int placeInCollection = this.IndexOf(te);
				this[placeInCollection].Flatten();
			}
		}

		/// <summary>
		/// Returns the parent node's selected direct children in child order. The result is empty
		/// when none are selected and null when the node has no child list.
		/// </summary>
		private IPubNode[] GetThisLevelsChildren(ArrayList allTableNodes)
		{			
			IPubNode parent = Parent.EntryObject as IPubNode;

			ArrayList children = new ArrayList();

			if (parent.ChildNodes != null)
			{
				foreach (IPubNode node in parent.ChildNodes)
				{
					if (AllTableNodes.Contains(node))
						children.Add (node);
				}

				return children.ToArray(typeof(IPubNode)) as IPubNode[];
			}
			else
				return null;
		}		

		/// <summary>
		/// Defaults: under a bookmark parent, addChildren copies the parent's MatchAddChildren, and
		/// addBookmark is true for structured tables or when addChildren is true. Each rule whose
		/// regex matches the trimmed title is applied in order. Rules only set flags to true, so a
		/// later rule never clears an earlier one. Example: if both an Include rule and an Exclude
		/// rule match, addBookmark and doNotAddBookmark are both true, and AddBookmarkChild flags
		/// the entry.
		/// </summary>
		private void GetTableMatch(IPubBookmark bookmark,			
			out bool addBookmark, out bool addChildren, out bool doNotAddBookmark, out bool doNotAddChildren)
		{
			ITableEntry parent = GetParentIfBookmark();
			addChildren = parent != null? parent.MatchAddChildren : false;
			addBookmark = TableContentType == TableContentType.Structured || addChildren;
			doNotAddChildren = false;
			doNotAddBookmark = false;

			if (Rules != null)
			{
				foreach (ITableMatchRule oParam in Rules)
				{
					bool doMatch = oParam.Regex.IsMatch(bookmark.Title.Trim());
					if (doMatch)
					{
						if (oParam.MatchAction == PDFData.Enums.TableMatchAction.Include)
						{
							addBookmark = true;
						}
						else if (oParam.MatchAction == PDFData.Enums.TableMatchAction.IncludeChildren)
						{
							addChildren = true;
						}
						else if (oParam.MatchAction == PDFData.Enums.TableMatchAction.ExcludeIncludeChildren)
						{
							doNotAddBookmark = true;
						}
						else if (oParam.MatchAction == PDFData.Enums.TableMatchAction.Exclude)
						{
							doNotAddBookmark = true;
							doNotAddChildren = true;
						}
					}
				}
			}			
		}

		private bool IsInBookmarkLevels(IPubBookmark bookmark)
		{
			if (BookmarkLevels.Contains("all"))
				return true;

			// Example: Indent 0 gives "1" and Indent 2 gives "3".
			string bookmarkLevel = Convert.ToString(bookmark.Indent + 1, CultureInfo.InvariantCulture);

			return BookmarkLevels.Contains(bookmarkLevel.ToString());
		}
		
		private ITableEntry GetParentIfBookmark()
		{
			if (Parent == null || Parent.Type != TableEntryType.Bookmark)
			{
				return null;
			}
			else
				return Parent;
		}

		/// <summary>
		/// For a merged Section node, the bookmarks of each merged document node are appended to
		/// the node's own collection, but only when that collection is a PubBookmarkCollection. Any
		/// exception while fetching leaves bookmarks null and passes the choice to
		/// GetBookmarkOptionsOnError.
		/// </summary>
		private BookmarkOptions GetBookmarkOptions(IPubNode node, bool reconcileIfOption, out CollectionBase bookmarks)
		{
			BookmarkOptions bookmarkOption = node.GetBookmarkOptionsForTable();

			try
			{
				bookmarks = node.GetBookmarks(true, Job, LogWriter);
				if (node.IsMergedSection() && node.NodeType == PDFData.Enums.NodeType.Section)
				{
					foreach (IPubNode mergedNode in (node as IOutlineNode).GetMergedDocumentNodes())
					{
						PubBookmarkCollection bkmrkCollection = mergedNode.GetBookmarks(true, Job, LogWriter) as PubBookmarkCollection;
						if (bkmrkCollection == null)
							continue;
						foreach (IPubBookmark bookmark in bkmrkCollection)
						{
							if (bookmarks is PubBookmarkCollection)
								(bookmarks as PubBookmarkCollection).Add(bookmark);
						}
					}
				}
			}
			catch (Exception ex)
			{
				bookmarks = null;

				return GetBookmarkOptionsOnError(bookmarkOption, node,ex);
				
			}

			// IfBookmarks resolves to Merge when no bookmarks were found and to
			// CurrentLevelAndMerge otherwise.
			if (reconcileIfOption && bookmarkOption == BookmarkOptions.IfBookmarks)
			{				
				if (bookmarks == null || bookmarks.Count == 0)
					bookmarkOption = BookmarkOptions.Merge;
				else
					bookmarkOption = BookmarkOptions.CurrentLevelAndMerge;
			}

			return bookmarkOption;
		}

		/// <summary>
		/// Same reconciliation without handing back the bookmarks. Bookmarks are fetched only when
		/// reconciliation is needed, and a result that is not a PubBookmarkCollection counts as
		/// having none.
		/// </summary>
		private BookmarkOptions GetBookmarkOptions(IPubNode node, bool reconcileIfOption)
		{
			BookmarkOptions bookmarkOption = node.GetBookmarkOptionsForTable();

			if (reconcileIfOption && bookmarkOption == BookmarkOptions.IfBookmarks)
			{
				PubBookmarkCollection bookmarks = null;
				try
				{
					bookmarks = node.GetBookmarks(true, Job, LogWriter) as PubBookmarkCollection;
				}
				catch (Exception ex)
				{
					bookmarks = null;
					return GetBookmarkOptionsOnError(bookmarkOption, node,ex);
				}
				
				if (bookmarks == null || bookmarks.Count == 0)
				{
					bookmarkOption = BookmarkOptions.Merge;
				}
				else
				{
					bookmarkOption = BookmarkOptions.CurrentLevelAndMerge;										
				}
			}

			return bookmarkOption;
		}

		/// <summary>
		/// A Document table cannot be built without bookmarks, so the error is thrown again,
		/// wrapped. For other tables, the error is logged and a fallback option is returned.
		/// Neither fallback adds bookmark entries, and MergeAndCurrentLevel is flagged for removal
		/// in AddPubNodeStructured.
		/// </summary>
		private BookmarkOptions GetBookmarkOptionsOnError(BookmarkOptions option, IPubNode node, Exception ex)
		{
			string msg;
			if (OwnerTable.TableType == TableType.Document)
			{
				msg = "Document node {0} contains no bookmarks or there was an error while retrieving the document or the document bookmarks.  " + 
					"This can happen if a table is created on a document without a PDF rendition. " + 
					"Publisher has no bookmarks with which to create a Document table. Generation failed.";
				msg = string.Format(msg, node.Name);
				VELVOVOPublisherTableException piException = new VELVOVOPublisherTableException(msg, ex);
				throw piException;
			}

			msg = "Unable to retrieve bookmarks for document node {0}.  This document will contain no bookmark entries in the resulting table.";

			msg = string.Format(msg, node.Name);

			LogStatus(msg, PDFData.Enums.MessageSeverity.Error, true);

			if (option == BookmarkOptions.CurrentLevelAndMerge || option == BookmarkOptions.MergeAndCurrentLevel)
			{
				return BookmarkOptions.MergeAndCurrentLevel;    //make sure we don't include this node
			}
			else
			{
				return BookmarkOptions.Merge;
			}
		}

		private void LogStatus(string msg, PDFData.Enums.MessageSeverity severity, bool createTaskLog)
		{
            TableGenerator.UpdateStatusAndLog(msg, severity, true);
        }

		private bool IsOverGoToLevel()
		{
			return GoToLevel > 0 && Level > GoToLevel;
		}
		#endregion Construction/Destruction

		#region Public CollectionBase implementation
		public ITableEntry this[int index]
		{
			get { return (ITableEntry)List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// The owner is set before the entry enters the list; the new index is returned.
		/// </summary>
		public int Add(ITableEntry value)
		{
			value.SetOwner(this);
			return List.Add(value);
		}

		public void AddRange(ITableEntry[] value)
		{
			foreach (ITableEntry te in value)
			{
				te.SetOwner(this);
				List.Add(te);
			}
		}

		public int IndexOf(ITableEntry value)
		{
			return List.IndexOf(value);
		}

		public ITableEntry GetFirst()
		{
			if (base.Count > 0)
				return this[0];

			return null;
		}

		public ITableEntry GetLast()
		{
			if (base.Count > 0)
				return this[base.Count - 1];

			return null;
		}

		public void Insert(int index, ITableEntry value)
		{
			value.SetOwner(this);
			List.Insert(index, value);
		}

		/// <summary>
		/// Each entry is inserted after the previous one, keeping array order starting at index. A
		/// null or empty array changes nothing.
		/// </summary>
		public void Insert(int index, ITableEntry[] value)
		{
			if (value == null || value.Length == 0)
				return;

			foreach (ITableEntry te in value)
			{
				te.SetOwner(this);
				List.Insert(index, te);
				index++;
			}
		}

		public ITableEntry[] ToEntryArray()
		{
			ITableEntry[] tableEntryArr = new ITableEntry[this.Count];

			for (int i=0; i<this.Count; i++)
			{
				tableEntryArr[i] = this[i];				
			}

			return tableEntryArr;
		}

		public void Remove(ITableEntry value)
		{
			value.RemoveOwner();
			List.Remove(value);
		}

		/// <summary>
		/// Hides CollectionBase.Clear, so a call made through a CollectionBase reference runs the
		/// base method and does not release owners.
		/// </summary>
		public new void Clear()
		{
			foreach (ITableEntry te in this)
				te.RemoveOwner();

			List.Clear();
		}

		public bool Contains(ITableEntry value) 
		{
			return List.Contains(value);
		}

		/// <summary>
		/// A NodeNumberTitleSeparator of tab, in any case, becomes a tab character, a missing value
		/// becomes one space, and any other value is used as is. Entries are walked through
		/// NextEntry from the first one rather than by index, and each GetXML call returns the
		/// rowsNode used by the next.
		/// </summary>
		public XmlElement GetAllTableXML(XmlElement rowsNode, string tabLead)
		{			
			//Get the rest of the table 
			ConfigRetrievalHelper _config = new ConfigRetrievalHelper();
			string sep;
			sep = _config.GetStringConfig("NodeNumberTitleSeparator");
			
			if (sep != null)
			{
				if (String.Compare(sep, "tab", true) == 0) //case insensitive compare
					sep = "\t";
			}
			else
				sep = " "; //want to have at least one space

			NameValueCollection nvcDelim = _config.GetConfigCollection("NodeTitleDelimiters");

			for(ITableEntry current = GetFirst(); current != null; current = current.NextEntry)
			{
				current.IndentTableEntries = IsIndentTableEntries;
				rowsNode = current.GetXML(rowsNode, tabLead, sep, nvcDelim);
			}

			return rowsNode;
		}

		#endregion Public CollectionBase implementation
		#endregion Methods
	}

	/// <summary>
	/// Holds per-table data that a top-level collection passes to its nested collections.
	/// </summary>
	public class TableEntryCollectionState : ITableEntryCollectionState
	{
		[Dependency]
		public Func<IDBTableEntryNodesRepository> GetDbTableEntryNodesRepository { get; set; }
		#region Properties
		public ITableNode OwnerTable { get; } = null;
		public bool DisplayMode { get; } = false;
		#endregion Properties
		public TableEntryCollectionState(ITableNode ownerTable, bool display)
		{			
			OwnerTable = ownerTable;
			DisplayMode = display;
		}
		
		#region TableEntryCollection_methods_and_variables
		/// <summary>
		/// Set once the lookup has run, so an empty result stays null and is not queried again.
		/// </summary>
		private bool _retreived = false;
		private System.Data.DataSet _dsTableEntries = null;
		/// <summary>
		/// On the first read, loads the stored entries for OwnerTable.ID through the injected
		/// repository factory. A result with no tables, or with no rows in its first table, is kept
		/// as null.
		/// </summary>
		public System.Data.DataSet TableEntriesDataSet
		{
			get
			{
				if (!_retreived)
				{
					_dsTableEntries =
						GetDbTableEntryNodesRepository().GetTableEntryNodesByTableNode(OwnerTable.ID);

					if (_dsTableEntries != null && _dsTableEntries.Tables != null 
						&& _dsTableEntries.Tables.Count > 0 && _dsTableEntries.Tables[0].Rows != null 
						&& _dsTableEntries.Tables[0].Rows.Count > 0)
					{
					}
					else
						_dsTableEntries = null;

					_retreived = true; //set here to save from attempting to get datarow; get to be turn off instead of on
				}

				return _dsTableEntries;                
			}
		}
		#endregion TableEntryCollection_stuff //
	}

	/// <summary>
	/// Row property element whose tag is cantSplit; only the tag is defined here.
	/// </summary>
	public class WordMLCantSplitPropNode: WordMLNode
	{
		public WordMLCantSplitPropNode():base()
		{
		}
		static public string Tag
		{
			get {return "cantSplit";}
		}
	}

	/// <summary>
	/// Cell margin element whose tag is tcMar.
	/// </summary>
	public class WordMLCellMarginNode: WordMLNode
	{
		public WordMLCellMarginNode():base()
		{
		}

		public static string Tag
		{
			get {return "tcMar";}
		}

		private WordMLTableMarginLeftNode _left=null;
		public WordMLTableMarginLeftNode Left
		{
			get
			{
				// A null lookup result is not cached, so the search through the owner repeats on
				// each read until a child is found.
				if(_left==null)
				{
					_left=(WordMLTableMarginLeftNode) _owner.GetChildElementWithType(typeof(WordMLTableMarginLeftNode), _node);
				}
				return _left;
			}
		}	
	}
}
