/*
 * Models a generated table, such as a table of contents or a list of illustrations, as a leaf node
 * of a publication tree, and creates, places, replaces and removes such nodes. Most settings are
 * read through TableContent.Table, the table definition that each node's content record points to.
 * Every creation method takes a node from the injected factory, sets its Table and
 * ReferenceObjectKey, and inserts the content record. It then sets the node's volume and a sort
 * order that falls between existing nodes, adds it to an in-memory sibling collection, and inserts
 * the node last. The batch methods call VolumeCollection.Compress once all their nodes are added.
 * CopyFiles and GetContentType upload a local file into a DMS folder as a new file or a new minor
 * version.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
   public abstract partial class TableNode : PubNode, ITableNode
   {
      #region Constructor

      /// <summary>
      /// The base receives NodeType.Table, and the NodeType override below also returns Table.
      /// </summary>
      public TableNode() : base(NodeType.Table) { }

      #endregion

      /// <summary>
      /// Logger for the declaring type; the DMS helpers and the error-tolerant creation overloads
      /// write their failures here.
      /// </summary>
      private readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

      #region Dependencies

      /// <summary>
      /// Unity fills these factory delegates. Clone and the creation methods call
      /// GetTableNodeService to get a new node, and each new node's Initialize calls
      /// GetTableContentService for its own content object.
      /// </summary>
      [Dependency]
      public Func<ITableNode> GetTableNodeService { get; set; }
      [Dependency]
      public Func<ITableContent> GetTableContentService { get; set; }
      [Dependency]
      public Func<IModule> GetModuleService { get; set; }
      [Dependency]
      public Func<IDmsRendition> GetDmsRendition { get; set; }

      #endregion

      #region Additional Table Properties

      /// <summary>
      /// Data2Object falls back to None when the stored bookmark value can't be converted.
      /// </summary>
      public BookmarkOptions BookmarkOptions { get; set; } = BookmarkOptions.None;
      #endregion

      #region Common Properties

      /// <summary>
      /// Unity runs injection methods after it sets the dependency properties, so
      /// GetTableContentService is already assigned here. Each node starts with its own empty
      /// TableContent, whose Table the creation methods fill in afterwards.
      /// </summary>
      [InjectionMethod]
      public void Initialize()
      {
         this.TableContent = GetTableContentService();
      }

      /// <summary>
      /// Unlike DmsRendition, this has no fallback to the Word document.
      /// </summary>
      public override IDmsRendition PDFDmsRendition
      {
         get { return TableContent.PdfDocument; }
      }

      /// <summary>
      /// Overall and Volume are the two types built in bulk by CreateAllOverallTableNodes and
      /// CreateVolumeTableNodes.
      /// </summary>
      public bool IsAutoTable
      {
         get { return (this.TableType == TableType.Overall || this.TableType == TableType.Volume); }
      }

      public ITableContent TableContent { get; set; }

      public virtual TableContentType ContentType
      {
         // TableContent.Table can be null after CreateTableNode finds no matching table; reading
         // this or the other Table-backed properties then throws NullReferenceException.
         get { return TableContent.Table.TableContentType; }
      }

      public TableType TableType
      {
         get { return TableContent.Table.TableType; }
      }

      public override SortedList ChildNodes
      {
         get
         {
            // table is a leaf node, no child nodes
            return null;
         }
      }

      /// <summary>
      /// These flags pass straight through to the table definition; IsValidTableContent reads some
      /// of them directly from TableContent.Table.
      /// </summary>
      public bool UseNodeNumber
      {
         get { return TableContent.Table.UseNodeNumber; }
      }

      public bool AddParentNode
      {
         get { return TableContent.Table.AddParentNode; }
      }

      public bool IncludeTableNodes
      {
         get { return TableContent.Table.IncludeTableNodes; }
      }

      public bool IgnoreEmptyOutlineNodes
      {
         get { return TableContent.Table.IgnoreEmptyOutlineNodes; }
      }

      public bool UseShortNodeTitle
      {
         get { return TableContent.Table.UseShortNodeTitle; }
      }

      public bool DoNotLinkExtraColumns
      {
         get { return TableContent.Table.DoNotLinkExtraColumns; }
      }

      public override NodeType NodeType
      {
         get { return NodeType.Table; }
      }

      /// <summary>
      /// Table pages count only when the publication option CountTablePage is on and a PDF exists;
      /// the PDF rendition's page count is then converted to int.
      /// </summary>
      public override int PageCount
      {
         get
         {
            if (!Publication.PubOptions.CountTablePage)
               return 0;

            if (TableContent.PdfDocument == null)
               return 0;
            return Convert.ToInt32(TableContent.PdfDocument.Version.PdfDmsRendition.PageCount);
         }
      }

      /// <summary>
      /// A PDF takes priority over a Word document; null means the content has neither yet.
      /// </summary>
      public override IDmsRendition DmsRendition
      {
         get
         {
            if (TableContent.PdfDocument != null)
            {
               return (TableContent.PdfDocument);
            }
            else if (TableContent.WordDocument != null)
            {
               return (TableContent.WordDocument);
            }
            return (null);
         }
      }

      /// <summary>
      /// So that SDL-TRIM will show the correct PDF when Publishing - Post Processing - PluginEditor - To open file
      /// </summary>
      public override long ReferenceObjectKey
      {
         // Returns the content record's own ID, not TableContent.ReferenceObjectKey.
         get { return TableContent.ID; }
      }
      #endregion

      #region Method
      /// <summary>
      /// Clone a PubNode
      /// </summary>
      /// <returns></returns>
      public override IPubNode Clone()
      {
         // The copy is neither inserted into the database nor added to any sibling collection.
         // Volume is not copied, and Tag holds the source node's ID.
         ITableNode pubNode = GetTableNodeService();
         pubNode.Tag = this.ID;
         pubNode.Name = this.Name;
         pubNode.NodeNumber = this.NodeNumber;
         pubNode.ShortTitle = this.ShortTitle;
         pubNode.OutputMapping = this.OutputMapping;
         pubNode.SortOrder = this.SortOrder;
         pubNode.IsScaleDown = this.IsScaleDown;
         pubNode.IsStartOfVolume = this.IsStartOfVolume;
         pubNode.OmitFromTable = this.OmitFromTable;
         // The content is cloned rather than shared, so edits to the clone's content don't reach
         // this node; the as cast yields null if Clone returns another type.
         pubNode.TableContent = this.TableContent.Clone() as ITableContent;
         return pubNode;
      }

      /// <summary>
      /// Decides whether a node gets an entry in this table. Outline and document nodes are kept
      /// unless OmitFromTable is set and keepOmittedNodes is false. Table nodes count only when
      /// this is a Table_Of_Contents table, and any other node type is rejected. For example, a
      /// volume table of contents with IncludeTableNodes off rejects every table node, even one
      /// that isn't omitted.
      /// </summary>
      protected bool IsValidTableContent(IPubNode pubNode, bool keepOmittedNodes)
      {
         if (pubNode is IOutlineNode)
         {
            IOutlineNode outlineNode = pubNode as IOutlineNode;
            if (TableContent.Table.IgnoreEmptyOutlineNodes)
            {
               // With IgnoreEmptyOutlineNodes on, an outline for which this lookup finds no
               // document child is left out whatever its omit flag says.
               IPubNode node = outlineNode.GetFirstDocumentChildNodeInVol(false, false, null);
               if (node == null)
                  return false;
            }
            if (keepOmittedNodes)
               return true;
            else
               return !outlineNode.OmitFromTable;
         }
         else if (pubNode is IDocumentNode)
         {
            IDocumentNode document = pubNode as IDocumentNode;
            // Cross_Reference tables list every document and ignore OmitFromTable.
            if (TableContent.Table.TableType == TableType.Cross_Reference)
               return true;
            else if (keepOmittedNodes)
               return true;
            else
               return !document.OmitFromTable;
         }
         else if (pubNode is ITableNode && ContentType == TableContentType.Table_Of_Contents)
         {
            ITableNode tableNode = pubNode as ITableNode;
            // An overall table, when the publication's NeesOverallTOC option is set, lists other
            // table nodes even if its own IncludeTableNodes flag is off.
            if (this.Publication.PubOptions.NeesOverallTOC && TableType == TableType.Overall)
            {
               if (keepOmittedNodes)
                  return true;
               else
                  return !tableNode.OmitFromTable;
            }
            else if (TableContent.Table.IncludeTableNodes)
            {
               if (keepOmittedNodes)
                  return true;
               else
                  return !tableNode.OmitFromTable;
            }
            else
            {
               return false;
            }
         }
         else
            return false;
      }

      /// <summary>
      /// Wraps the file with its own content type and resolves the rendition through a fresh
      /// IDmsRendition from the factory.
      /// </summary>
      public IDmsRendition CreateDmsObject(DmsFile dmsFile)
      {
         return GetDmsRendition().GetByDmsContent(new DmsContent(dmsFile, dmsFile.ContentType));
      }

      /// <summary>
      /// Uploads localPath into dmsFolder and returns the resulting DmsFile, or null when dmsFolder
      /// is null. An existing file with the same name and content type gets a new minor version;
      /// otherwise a file labelled "1.0" is created and filled without a version change. Any
      /// exception is logged and rethrown.
      /// </summary>
      protected DmsFile CopyFiles(string localPath, DmsFolder dmsFolder)
      {
         // Only the new-file branch uses the extensionless name; the lookup below uses the full
         // file name.
         string contentName = Path.GetFileNameWithoutExtension(localPath);
         if (dmsFolder != null)
         {
            try
            {
               using (LogTimerFactory.DMSTimer(Log, "CopyFiles"))
               {
                  using (IDmsMetaRepository DmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                  {
                     DmsVolume dmsVolume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dmsFolder.FullPath);
                     // The content type depends on the target volume's extension mapping and is
                     // null for a file without an extension.
                     string contentType = GetContentType(localPath, dmsVolume);
                     DmsFile dmsFile = DmsMetaRepository.FolderGetDmsFileFromPath(dmsFolder, Path.GetFileName(localPath), contentType);
                     if (dmsFile != null)
                     {
                        // existing docuement in DMS
                        try
                        {
                           // If the check-out throws, an undo check-out is attempted, and the
                           // check-in below still runs.
                           DmsMetaRepository.FileCheckOut(dmsFile);
                        }
                        catch (System.Exception)
                        {
                           DmsMetaRepository.FileUndoCheckOut(dmsFile);
                        }
                        DmsMetaRepository.FileCheckInWithPath(dmsFile, localPath, contentType, NextVersion.MinorVersion);
                     }
                     else
                     {
                        // new DMS document
                        dmsFile = DmsMetaRepository.FolderCreateFile(dmsFolder, contentName, contentType, null, "1.0");
                        // A newly created file is checked out before the check-in that attaches
                        // the local content.
                        DmsMetaRepository.FileCheckOut(dmsFile);
                        DmsMetaRepository.FileCheckInWithPath(dmsFile, localPath, contentType, NextVersion.NoVersionChange);
                        // Re-reads the file by initial ID and version label so the caller gets the
                        // object as stored after check-in; the as cast gives null for any other
                        // object type.
                        dmsFile = DmsMetaRepository.VolumeGetDmsObjectFromLabel(dmsFile.Volume, dmsFile.InitialID, dmsFile.VersionLabel) as DmsFile;
                     }
                     return dmsFile;
                  }
               }
            }
            catch (System.Exception ex)
            {
               if (Log.IsErrorEnabled)
                  Log.Error("CopyFiles threw exception: ", ex);
               throw;
            }
         }
         return null;
      }

      /// <summary>
      /// Maps a file extension to a DMS content type for the given volume. For example,
      /// "report.PDF" gives ".PDF", then "pdf", and the last content type mapped to "pdf" is
      /// returned. Null is returned for no extension or no mapping, and repository errors are
      /// logged and rethrown.
      /// </summary>
      protected string GetContentType(string localPath, DmsVolume volume)
      {
         string ext = Path.GetExtension(localPath);
         if (String.IsNullOrEmpty(ext))
         {
            return null;
         }
         else
         {
            try
            {
               using (LogTimerFactory.DMSTimer(Log, "GetContentType"))
               {
                  using (IDmsMetaRepository DmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                  {
                     string dosExt = ext.Substring(1).ToLower();
                     IList<string> contentTypes = DmsMetaRepository.VolumeDosExt2ContentType(volume, dosExt);
                     if (contentTypes == null || !contentTypes.Any())
                     {
                        return null;
                     }
                     // When several content types share an extension, the final entry in the list
                     // wins.
                     return (contentTypes[contentTypes.Count - 1]);
                  }
               }
            }
            catch (System.Exception ex)
            {
               if (Log.IsErrorEnabled)
                  Log.Error("GetContentType threw exception: ", ex);
               throw;
            }
         }
      }
      #endregion

      #region ITableNode Overrides
      /// <summary>
      /// Maps a data row onto the record from the base mapping. OmitFromToc becomes null for DBNull
      /// and is otherwise parsed as a long, with no catch around it. Any exception while reading or
      /// converting BookmarkOptions, including a missing column, resets it to None. The record is
      /// then kept in DataModel.
      /// </summary>
      public override IpubNode Data2Object(DataRow row)
      {
         IpubNode pubNode = base.Data2Object(row);
         pubNode.OmitFromToc = row["OmitFromToc"] == DBNull.Value ? (long?)null : long.Parse(row["OmitFromToc"].ToString());

         try
         {
            string strBookmarkOptions = row["BookmarkOptions"].ToString();
            // A value that StringHelper reports as empty leaves BookMarkOptions as the base
            // mapping set it.
            if (!StringHelper.IsNullOrEmpty(strBookmarkOptions, true))
               pubNode.BookMarkOptions = Convert.ToInt64(strBookmarkOptions);
         }
         catch (Exception)
         {
            pubNode.BookMarkOptions = Convert.ToInt64(BookmarkOptions.None);
         }

         DataModel = pubNode;

         return pubNode;
      }

      /// <summary>
      /// Creates a table of the given type and content type for selectedNode and places it directly
      /// before that node. If the publication has no single matching table, Table stays null and
      /// the name is not set, but the content and node are still inserted.
      /// </summary>
      public ITableNode CreateTableNode(IPubNode selectedNode, TableType tableType, TableContentType conType)
      {
         ITableNode tableNode = GetTableNodeService();
         ITable table = null;
         TableCollection tableCollection = selectedNode.Publication.Tables as TableCollection;
         if (tableCollection != null)
            table = tableCollection.GetSingleTableWithTypes(tableType, conType);
         tableNode.TableContent.Table = table;
         if (table != null)
         {
            // For example, an Illustration table for a node named "Chapter 1" gets the name
            // "Illustration <content type string> - Chapter 1".
            tableNode.Name = tableType.ToString() + " " + table.GetTableContentTypeString + " - " + selectedNode.Name;
            if (tableType == TableType.Illustration && selectedNode.ShortTitle != string.Empty)
               tableNode.ShortTitle = tableType.ToString() + " " + table.GetTableContentTypeString + " - " + selectedNode.ShortTitle;
            tableNode.TableContent.ReferenceObjectKey = selectedNode.ID;
            // Every table gets bookmark levels "all" except a table of contents that is not a
            // cross reference.
            if (tableType == TableType.Cross_Reference || table.TableContentType != TableContentType.Table_Of_Contents)
            {
               tableNode.TableContent.BookmarkLevels = "all";
            }
         }
         // The content record is inserted before the node; the node's own insert waits until its
         // volume and sort order are set.
         tableNode.TableContent.InsertDb();

         double sortOrder;
         // Sort order is the midpoint below the selected node: previous sibling 4 and selected 6
         // give 5; with no previous sibling, selected 6 gives 3.
         if (selectedNode.PreviousSibling == null)
         {
            sortOrder = (double)selectedNode.SortOrder / 2;
         }
         else
         {
            sortOrder = ((double)selectedNode.PreviousSibling.SortOrder + (double)selectedNode.SortOrder) / 2;
         }
         tableNode.Volume = selectedNode.Volume;
         tableNode.SortOrder = sortOrder;
         PubNodeCollection siblings = selectedNode.Siblings as PubNodeCollection;
         // If Siblings is not a PubNodeCollection, the node is still inserted into the database
         // but not added to the in-memory tree.
         if (siblings != null)
            (selectedNode.Siblings as PubNodeCollection).Add(tableNode);
         tableNode.InsertDb();
         return tableNode;
      }

      /// <summary>
      /// Same placement as CreateTableNode, but for TableType.All. The content refers to the whole
      /// publication rather than to the selected node, and bookmark levels are always "all".
      /// </summary>
      public ITableNode CreateAllPurposeTableNode(IPubNode selectedNode, TableContentType conType)
      {
         ITableNode tableNode = GetTableNodeService();
         ITable table = null;
         TableCollection tableCollection = selectedNode.Publication.Tables as TableCollection;
         if (tableCollection != null)
            table = tableCollection.GetSingleTableWithTypes(TableType.All, conType);
         tableNode.TableContent.Table = table;
         if (table != null)
            tableNode.Name = "All Purpose " + table.GetTableContentTypeString + " - " + selectedNode.Name;
         tableNode.TableContent.ReferenceObjectKey = selectedNode.Publication.ID;
         tableNode.TableContent.BookmarkLevels = "all";
         tableNode.TableContent.InsertDb();

         double sortOrder;
         if (selectedNode.PreviousSibling == null)
         {
            sortOrder = (double)selectedNode.SortOrder / 2;
         }
         else
         {
            sortOrder = ((double)selectedNode.PreviousSibling.SortOrder + (double)selectedNode.SortOrder) / 2;
         }
         tableNode.Volume = selectedNode.Volume;
         tableNode.SortOrder = sortOrder;
         PubNodeCollection siblings = selectedNode.Siblings as PubNodeCollection;
         if (siblings != null)
            (selectedNode.Siblings as PubNodeCollection).Add(tableNode);
         tableNode.InsertDb();
         return tableNode;
      }

      /// <summary>
      /// Builds volume tables for each volume except locked or grouped ones, and except the first
      /// volume when SupressFirstTable is set. Each result replaces vol.TableNodes, which becomes
      /// null when the publication defines no Volume tables.
      /// </summary>
      public void CreateAllVolumeTableNodes(IPublication pub, bool onlyCreateMissing)
      {
         foreach (IVolume vol in pub.Volumes)
         {
            if (vol.IsLockedOrGrouped)
            {
               continue;
            }
            VolumeCollection volumeCollection = pub.Volumes as VolumeCollection;
            if (volumeCollection != null && volumeCollection.GetFirst().ID == vol.ID && pub.PubOptions.SupressFirstTable)
            {
               continue;
            }
            vol.TableNodes = CreateVolumeTableNodes(vol, onlyCreateMissing);
         }
      }

      /// <summary>
      /// Skips locked or grouped volumes and lets any exception from CreateVolumeTableNode
      /// propagate.
      /// </summary>
      public void CreateAllVolumeTableNodeWithType(IPublication pub, TableContentType conType, bool onlyCreateMissing)
      {
         foreach (IVolume vol in pub.Volumes)
         {
            if (vol.IsLocked || vol.IsGrouped)
            {
               continue;
            }
            vol.TableNodes = CreateVolumeTableNode(vol, conType, onlyCreateMissing);
         }
      }

      /// <summary>
      /// Variant that handles errors per volume: showMessageIfError rethrows, otherwise the error
      /// is logged and the loop goes on to the next volume.
      /// </summary>
      public void CreateAllVolumeTableNodeWithType(IPublication pub, TableContentType conType, bool onlyCreateMissing = true, bool showMessageIfError = false)
      {
         foreach (IVolume vol in pub.Volumes)
         {
            if (vol.IsLocked || vol.IsGrouped)
            {
               continue;
            }
            try
            {
               vol.TableNodes = CreateVolumeTableNode(vol, conType, onlyCreateMissing);
            }
            catch (Exception ex)
            {
               if (showMessageIfError)
                  throw;
               if (Log.IsErrorEnabled)
                  Log.Error("CreateAllVolumeTableNodeWithType threw exception: ", ex);
            }
         }
      }

      /// <summary>
      /// For every Volume-type table, creates this volume's table node, after deleting the existing
      /// one first when onlyCreateMissing is false. Returns the created nodes, or null if the
      /// publication has no Volume tables.
      /// </summary>
      public ArrayList CreateVolumeTableNodes(IVolume volume, bool onlyCreateMissing)
      {
         ArrayList tableNodes = new ArrayList();
         TableCollection woTables = (volume.Publication.Tables as TableCollection).GetTablesWithType(TableType.Volume) as TableCollection;
         if (woTables == null || woTables.Count == 0)
            return null;

         // so that illustration is created before list of table (table of content)
         woTables.Sort();

         foreach (ITable table in woTables)
         {
            // An existing node is matched per volume by content type only.
            ITableNode tableNode = volume.GetVolumeTableNodeWithContentType(table.TableContentType);
            // only generate missing tables - do not regenerate existing
            if (onlyCreateMissing && tableNode != null)
               continue;

            if (!onlyCreateMissing && tableNode != null)
            {
               tableNode.DeleteDb();
               (tableNode.Siblings as PubNodeCollection).Remove(tableNode);
               tableNode = null;
            }
            // A fresh node is built even on regeneration; the old node was already deleted and
            // removed from its siblings.
            tableNode = GetTableNodeService();
            tableNode.Name = "Volume " + table.GetTableContentTypeString;
            tableNode.TableContent.Table = table;
            tableNode.TableContent.ReferenceObjectKey = volume.ID;
            tableNode.TableContent.InsertDb();

            tableNode.Volume = volume;
            double sortOrder = 0;
            // The table goes just before the volume's start node, using the same midpoint rule as
            // CreateTableNode.
            IPubNode iPubNode = volume.StartNode;
            if (iPubNode != null)
            {
               if (iPubNode.PreviousSibling == null)
               {
                  sortOrder = (double)iPubNode.SortOrder / 2;
               }
               else
               {
                  sortOrder = ((double)iPubNode.PreviousSibling.SortOrder + (double)iPubNode.SortOrder) / 2;
               }
               tableNode.SortOrder = sortOrder;
               (iPubNode.Siblings as PubNodeCollection).Add(tableNode);
            }
            else
            {
               // this is an empty volume, wordle actually has the table node there.
               // try to place it by volume
               IVolume nextVolume = (volume.Publication.Volumes as VolumeCollection).GetNext(volume);
               IVolume preVolume = (volume.Publication.Volumes as VolumeCollection).GetPrevious(volume);
               // An empty volume borrows a neighbour: before the next volume's start node,
               // otherwise after the previous volume's end node, otherwise at the root.
               if (nextVolume != null)
               {
                  iPubNode = nextVolume.StartNode;
                  if (iPubNode == null)
                  {
                     // When the neighbour has no start node, continue skips this table; its
                     // TableContent has already been inserted above.
                     continue;
                  }
                  if (iPubNode.PreviousSibling == null)
                  {
                     sortOrder = (double)iPubNode.SortOrder / 2;
                  }
                  else
                  {
                     sortOrder = ((double)iPubNode.PreviousSibling.SortOrder + (double)iPubNode.SortOrder) / 2;
                  }
                  tableNode.SortOrder = sortOrder;
                  (iPubNode.Siblings as PubNodeCollection).Add(tableNode);
               }
               else if (preVolume != null)
               {
                  iPubNode = preVolume.EndNode;
                  if (iPubNode == null)
                  {
                     continue;
                  }
                  // After the previous volume's end node: an end node at 10 with no next sibling
                  // gives 11, and with a next sibling at 12 also gives 11.
                  if (iPubNode.NextSibling == null)
                  {
                     sortOrder = (double)iPubNode.SortOrder + 1;
                  }
                  else
                  {
                     sortOrder = ((double)iPubNode.SortOrder + (double)iPubNode.NextSibling.SortOrder) / 2;
                  }
                  tableNode.SortOrder = sortOrder;
                  (iPubNode.Siblings as PubNodeCollection).Add(tableNode);
               }
               else
               {
                  // With no neighbouring volumes, the table goes under the root node with sort
                  // order 1.
                  sortOrder = 1;
                  tableNode.SortOrder = sortOrder;
                  (volume.Publication.RootNode.ChildNodes as PubNodeCollection).Add(tableNode);
               }
            }
            tableNode.InsertDb();
            tableNodes.Add(tableNode);
         }
         // re-compress documents as there is a good chance that it has changed now
         // after CreatePublication table nodes are added
         (volume.Publication.Volumes as VolumeCollection).Compress();
         return tableNodes;
      }

      /// <summary>
      /// Single-content-type counterpart of CreateVolumeTableNodes. It returns a one-node list, or
      /// null when no Volume tables exist, no table has this content type, a node exists and
      /// onlyCreateMissing is true, or a neighbour volume lacks a start or end node. Unlike the
      /// batch version, it doesn't call Compress, and it checks each cast for null before use.
      /// </summary>
      public ArrayList CreateVolumeTableNode(IVolume volume, TableContentType conType, bool onlyCreateMissing)
      {
         ArrayList tableNodes = new ArrayList();
         TableCollection woTables = null;
         TableCollection tableCollection = volume.Publication.Tables as TableCollection;
         if (tableCollection != null)
            woTables = tableCollection.GetTablesWithType(TableType.Volume) as TableCollection;
         if (woTables == null || woTables.Count == 0)
            return null;

         ITable table = woTables.GetSingleTableWithContentType(conType);
         if (table == null)
            return null;

         ITableNode tableNode = volume.GetVolumeTableNodeWithContentType(conType);
         // only generate missing tables - do not regenerate existing
         if (onlyCreateMissing && tableNode != null)
            return null;

         if (!onlyCreateMissing && tableNode != null)
         {
            // Regeneration here passes true to DeleteDb, unlike the batch method's call without an
            // argument.
            tableNode.DeleteDb(true);
            (tableNode.Siblings as PubNodeCollection).Remove(tableNode);
         }
         tableNode = GetTableNodeService();
         tableNode.Name = "Volume " + table.GetTableContentTypeString;
         tableNode.TableContent.Table = table;
         tableNode.TableContent.ReferenceObjectKey = volume.ID;
         tableNode.TableContent.InsertDb();

         tableNode.Volume = volume;
         double sortOrder;
         IPubNode iPubNode = volume.StartNode;
         if (iPubNode != null)
         {
            if (iPubNode.PreviousSibling == null)
            {
               sortOrder = (double)iPubNode.SortOrder / 2;
            }
            else
            {
               sortOrder = ((double)iPubNode.PreviousSibling.SortOrder + (double)iPubNode.SortOrder) / 2;
            }
            tableNode.SortOrder = sortOrder;
            PubNodeCollection siblings = iPubNode.Siblings as PubNodeCollection;
            if (siblings != null)
               (iPubNode.Siblings as PubNodeCollection).Add(tableNode);
         }
         else
         {
            // this is an empty volume, wordle actually has the table node there.
            // try to place it by volume
            IVolume nextVolume = null;
            IVolume preVolume = null;
            VolumeCollection volumeCollection = volume.Publication.Volumes as VolumeCollection;
            if (volumeCollection != null)
               nextVolume = volumeCollection.GetNext(volume);
            VolumeCollection collection = volume.Publication.Volumes as VolumeCollection;
            if (collection != null)
               preVolume = collection.GetPrevious(volume);
            if (nextVolume != null)
            {
               iPubNode = nextVolume.StartNode;
               // As in CreateVolumeTableNodes, a next or previous volume without a start or end
               // node leaves this table without a node.
               if (iPubNode == null)
                  return null;
               if (iPubNode.PreviousSibling == null)
               {
                  sortOrder = (double)iPubNode.SortOrder / 2;
               }
               else
               {
                  sortOrder = ((double)iPubNode.PreviousSibling.SortOrder + (double)iPubNode.SortOrder) / 2;
               }
               tableNode.SortOrder = sortOrder;
               PubNodeCollection siblings = iPubNode.Siblings as PubNodeCollection;
               if (siblings != null)
                  (iPubNode.Siblings as PubNodeCollection).Add(tableNode);
            }
            else if (preVolume != null)
            {
               iPubNode = preVolume.EndNode;
               if (iPubNode == null)
                  return null;
               if (iPubNode.NextSibling == null)
               {
                  sortOrder = (double)iPubNode.SortOrder + 1;
               }
               else
               {
                  sortOrder = ((double)iPubNode.SortOrder + (double)iPubNode.NextSibling.SortOrder) / 2;
               }
               tableNode.SortOrder = sortOrder;
               PubNodeCollection siblings = iPubNode.Siblings as PubNodeCollection;
               if (siblings != null)
                  (iPubNode.Siblings as PubNodeCollection).Add(tableNode);
            }
            else
            {
               sortOrder = 1;
               tableNode.SortOrder = sortOrder;
               PubNodeCollection childNodes = volume.Publication.RootNode.ChildNodes as PubNodeCollection;
               if (childNodes != null)
                  (volume.Publication.RootNode.ChildNodes as PubNodeCollection).Add(tableNode);
            }
         }
         tableNode.InsertDb();
         tableNodes.Add(tableNode);
         return tableNodes;
      }
      #endregion

      #region IPubNode Overrides
      /// <summary>
      /// Creates the publication-wide Overall tables, attaching each to the first volume or to a
      /// default volume created when there is none. Each new node goes under the root before its
      /// first child, and the volumes are compressed afterwards.
      /// </summary>
      public void CreateAllOverallTableNodes(IPublication publication, bool onlyCreateMissing)
      {
         TableCollection woTables = null;
         TableCollection tableCollection = publication.Tables as TableCollection;
         if (tableCollection != null)
            woTables = tableCollection.GetTablesWithType(TableType.Overall) as TableCollection;
         if (woTables == null || woTables.Count == 0)
            return;

         IVolume volume;

         if (publication.Volumes.Count == 0)
            volume = GetVolumeService().CreateDefaultVolume(publication);
         else
            volume = (publication.Volumes as VolumeCollection)[0];
 
         // so that illustration is created before list of table (table of content)
         woTables.Sort();

         foreach (ITable table in woTables)
         {
            if (table == null)
            {
               continue;
            }
            // The first Overall node with this content type counts as the existing one.
            ITableNode[] tableNodes = publication.GetTableNodesWithTypes(TableType.Overall, table.TableContentType);
            ITableNode tableNode = (tableNodes.Length == 0) ? null : tableNodes[0];
            // only generate missing tables - do not regenerate existing
            if (onlyCreateMissing && tableNode != null)
            {
               continue;
            }
            if (!onlyCreateMissing && tableNode != null)
            {
               tableNode.DeleteDb();
               (tableNode.Siblings as PubNodeCollection).Remove(tableNode);
            }
            tableNode = GetTableNodeService();
            tableNode.Name = "Overall " + table.GetTableContentTypeString;
            tableNode.TableContent.Table = table;
            tableNode.TableContent.ReferenceObjectKey = publication.ID;
            tableNode.TableContent.InsertDb();

            tableNode.Volume = volume;
            double sortOrder = 0;
            // Placement at the front: a first child at sort order 8 gives 4, and a null first
            // entry gives 1.
            if ((publication.RootNode.ChildNodes as PubNodeCollection)[0] == null)
               sortOrder = 1;
            else
            {
               PubNodeCollection childNodes = publication.RootNode.ChildNodes as PubNodeCollection;
               if (childNodes != null)
                  sortOrder = childNodes[0].SortOrder / 2;
            }
            tableNode.SortOrder = sortOrder;
            (publication.RootNode.ChildNodes as PubNodeCollection).Add(tableNode);
            tableNode.InsertDb();
         }
         (volume.Publication.Volumes as VolumeCollection).Compress();
         return;
      }

      /// <summary>
      /// Error-tolerant wrapper: showMessageIfError rethrows, otherwise the error is logged and
      /// swallowed. The three-argument call below binds to the other overload, because C# prefers
      /// the candidate that needs no default arguments.
      /// </summary>
      public void CreateOverallTableNode(IPublication publication, TableContentType conType, bool onlyCreateMissing = true, bool showMessageIfError = false)
      {
         try
         {
            CreateOverallTableNode(publication, conType, onlyCreateMissing);
         }
         catch (Exception ex)
         {
            if (showMessageIfError)
               throw;
            if (Log.IsErrorEnabled)
               Log.Error("CreateOverallTableNode threw exception: ", ex);
         }
      }

      /// <summary>
      /// Single-content-type version of CreateAllOverallTableNodes without the final Compress. It
      /// returns silently when no table matches or when a node exists and onlyCreateMissing is
      /// true.
      /// </summary>
      public void CreateOverallTableNode(IPublication publication, TableContentType conType, bool onlyCreateMissing)
      {
         TableCollection woTables = null;
         TableCollection tableCollection = publication.Tables as TableCollection;
         if (tableCollection != null)
            woTables = tableCollection.GetTablesWithType(TableType.Overall) as TableCollection;
         if (woTables == null || woTables.Count == 0)
            return;

         IVolume volume;

         // The default volume is created before the table lookup, so it can be created even when
         // conType has no Overall table.
         if (publication.Volumes.Count == 0)
            volume = GetVolumeService().CreateDefaultVolume(publication);
         else
            volume = (publication.Volumes as VolumeCollection)[0];

         ITable table = woTables.GetSingleTableWithContentType(conType);

         if (table == null)
            return;

         ITableNode[] tableNodes = publication.GetTableNodesWithTypes(TableType.Overall, conType);
         ITableNode tableNode = (tableNodes.Length == 0) ? null : tableNodes[0];
         // only generate missing tables - do not regenerate existing
         if (onlyCreateMissing && tableNode != null)
            return;

         if (!onlyCreateMissing && tableNode != null)
         {
            tableNode.DeleteDb(true);
            (tableNode.Siblings as PubNodeCollection).Remove(tableNode);
         }
         tableNode = GetTableNodeService();
         tableNode.Name = "Overall " + table.GetTableContentTypeString;
         tableNode.TableContent.Table = table;
         tableNode.TableContent.ReferenceObjectKey = publication.ID;
         tableNode.TableContent.InsertDb();

         tableNode.Volume = volume;
         double sortOrder = 0;
         if ((publication.RootNode.ChildNodes as PubNodeCollection)[0] == null)
            sortOrder = 1;
         else
         {
            PubNodeCollection childNodes = publication.RootNode.ChildNodes as PubNodeCollection;
            if (childNodes != null)
               sortOrder = childNodes[0].SortOrder / 2;
         }
         tableNode.SortOrder = sortOrder;
         (publication.RootNode.ChildNodes as PubNodeCollection).Add(tableNode);
         tableNode.InsertDb();

         return;
      }

      /// <summary>
      /// Walks the nodes through NextNode, starting after the root, and deletes each table node of
      /// the given type and content type unless its volume is locked or grouped. The content record
      /// is deleted before the node record, the node is removed from its sibling collection, and
      /// the volumes are compressed at the end.
      /// </summary>
      public void RemoveAllTableNodes(IPublication pub, TableType tableType, TableContentType conType)
      {
         // child nodes of root node in pub
         for (IPubNode pn = pub.RootNode.NextNode; pn != null; pn = pn.NextNode)
         {
            ITableNode tableNode = pn as ITableNode;
            if (tableNode != null && tableNode.TableType == tableType && tableNode.ContentType == conType && !pn.Volume.IsLockedOrGrouped)
            {
               tableNode.TableContent.DeleteDb();
               tableNode.DeleteDb();
               (tableNode.Siblings as PubNodeCollection).Remove(tableNode);
            }
         }
         (pub.Volumes as VolumeCollection).Compress();
      }
      #endregion
   }
}
