/*
 * Represents one volume of a publication: a named run of consecutive nodes in the publication's
 * single NextNode chain, plus its cover, master page, output renditions and a database row held in
 * DataModel. Volume membership is tested node by node against this volume's ID, so StartNode is
 * the first matching node and every count, walk and table lookup stops at the first node that
 * belongs elsewhere. Lock, group and user-created states are packed as bits 1, 2 and 4 into
 * DataModel.IsLocked: SetDataModel packs them before InsertDb or UpdateDb writes the row, and
 * Data2Object and GetVolumeStatusFromDB unpack them. Repositories and node services come from
 * injected factories and are resolved on first use.
 */
using System;
using System.Collections;
using System.Data;

using Unity;

using VELTATIA.TRS.Cache;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class Volume : NameObject, IVolume
    {
        /// <summary>
        /// Raised by the IsLocked setter; the event arguments carry the new lock state.
        /// </summary>
        public delegate void VolumeLockedChangedEventHandler(Object sender, VolumeLockedChangedEventArgs ve);

        #region Private member
        #region Classes
        /// <summary>
        /// Cached result of GetServiceHelper; filled on the first read of ServiceHelper.
        /// </summary>
        private IServiceHelper _serviceHelper;
        private IDBVolumeRepository _dbVolumeRepository;
        private IDBNodeRepository _dbNodeRepository;
        #endregion Classes
        #region				Member Variables

        /// <summary>
        /// Audit type passed with every creation and removal audit entry this class writes.
        /// </summary>
        private const long VolumeAuditTrailType = 8;

        /// <summary>
        /// Cached instance from GetDmsRedention, used only as the lookup for GetByRenditionKey.
        /// </summary>
        private IDmsRendition _dmsRendition;
        /// <summary>
        /// Explicitly assigned cover node; when null, CoverNode searches this volume's nodes
        /// instead.
        /// </summary>
        private ICoverNode _coverNode;
        private ICoverPage _coverPage;
        private IMasterPage _masterPage;
        private IDmsRendition _outputDmsRendition;
        private IDmsRendition _printerOutputDmsRendition;
        private IPublication _publication;
        /// <summary>
        /// Rebuilt on every read of TableNodes, so it holds only the result of the most recent
        /// read.
        /// </summary>
        private ArrayList _tableNodes;
        /// <summary>
        /// Lock and group are kept mutually exclusive by the IsLocked and IsGrouped setters;
        /// GetVolumeStatusFromDB and Data2Object write these fields directly, without that rule and
        /// without raising the event.
        /// </summary>
        private bool _isLocked = false;
        private bool _isGrouped = false;
        /// <summary>
        /// Last status read from the database by GetVolumeStatusFromDB.
        /// </summary>
        private bool _isLockedFromDb = false;
        private bool _isGroupedFromDb = false;

        #endregion Member Variables

        #endregion Private Member
        #region public properties
        /// <summary>
        /// Indicates whether the volume was created
        /// automatically or manually.
        /// </summary>
        /// <value>True if the volume was created by a user,
        /// false otherwise.</value>
        public bool IsUserCreated { get; set; } = false;

        /// <summary>
        /// Raised only when the lock state actually changes, not on every assignment.
        /// </summary>
        public event VolumeLockedChangedEventHandler VolumeLockedChangedEvent;
        #endregion public properties

        /// <summary>
        /// Starts with an empty name and PDF version, master page type Override and sort order 0;
        /// ID stays at the data model's default until InsertDb stores the key returned by the
        /// repository.
        /// </summary>
        public Volume()
        {
            DataModel = new IpubVolume();
            DataModel.Outputpdfversion = string.Empty;
            MasterPageType = MasterPageType.Override;
            SortOrder = 0;
            Name = "";
        }

        #region Properties

        #region Overridden 
        /// <summary>
        /// ID and Name live in DataModel, so replacing DataModel in Refresh or Data2Object also
        /// replaces them.
        /// </summary>
        public override long ID
        {
            get => DataModel.VolumeKey;
            set => DataModel.VolumeKey = value;
        }
        public override string Name
        {
            get => DataModel.VolumeName;
            set => DataModel.VolumeName = value;
        }
        #endregion Overridden
        #region Volume

        /// <summary>
        /// Locking clears grouping directly, so a locked volume is never also grouped.
        /// </summary>
        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                // The change is detected before the field is overwritten, so assigning the current
                // value again raises no event.
                bool changeFired = (_isLocked != value);
                _isLocked = value;
                if (value)
                    _isGrouped = false;
                if (changeFired)
                    VolumeLockedChangedEvent?.Invoke(this, new VolumeLockedChangedEventArgs(_isLocked));
            }
        }

        /// <summary>
        /// Setting true unlocks through the IsLocked setter, which raises the event if the volume
        /// was locked; setting false leaves the lock untouched.
        /// </summary>
        public bool IsGrouped
        {
            get => _isGrouped;
            set
            {
                _isGrouped = value;
                if (value)
                    IsLocked = false;
            }
        }
        public bool IsLockedOrGrouped => IsLocked || IsGrouped;

        /// <summary>
        /// Every read queries the repository through GetVolumeStatusFromDB, which also overwrites
        /// the in-memory lock and group fields; the setter only changes the cached value until the
        /// next read.
        /// </summary>
        public bool IsLockedFromDB
        {
            get
            {
                GetVolumeStatusFromDB();
                return _isLockedFromDb;
            }
            set => _isLockedFromDb = value;
        }

        public bool IsGroupedFromDB
        {
            get
            {
                GetVolumeStatusFromDB();
                return _isGroupedFromDb;
            }
            set => _isGroupedFromDb = value;
        }
        /// <summary>
        /// Short-circuits: when the volume is locked in the database, the grouped status is not
        /// queried.
        /// </summary>
        public bool IsLockedOrGroupedFromDB => IsLockedFromDB || IsGroupedFromDB;

        /// <summary>
        /// True when at least one handler is attached to VolumeLockedChangedEvent.
        /// </summary>
        public bool VolumeLockedChangedEventAdded => VolumeLockedChangedEvent != null;

        /// <summary>
        /// Walks the whole volume through OverflowNode on each read.
        /// </summary>
        public bool IsOverloaded => OverflowNode != null;

        public ICoverNode CoverNode
        {
            get
            {
                // Returns the explicitly set node first; otherwise walks from StartNode and
                // returns the first Cover node, stopping when the next node is null or belongs to
                // another Volume instance.
                if (_coverNode != null)
                    return _coverNode;
                IPubNode current = StartNode;
                while (current != null)
                {
                    if (current.NodeType == NodeType.Cover)
                        return current as ICoverNode;
                    current = current.NextNode;
                    // Unlike the other walks, membership is tested here by reference to this
                    // instance rather than by ID.
                    if (current == null || current.Volume != this)
                        break;
                }
                return null;
            }
            set => _coverNode = value;
        }

        public ICoverPage CoverPage
        {
            get => _coverPage;
            set
            {
                _coverPage = value;
                // Keeps the stored cover page key in step with the object; null clears the key.
                DataModel.CoverPageKey = (value == null)
                    ? default(long?)
                    : value.ID;
            }
        }

        /// <summary>
        /// Last node of the consecutive run that starts at StartNode, or null when the volume has
        /// no nodes.
        /// </summary>
        public IPubNode EndNode
        {
            get
            {
                var current = StartNode;
                if (current == null)
                    return null;
                // Compares volume IDs, so the walk continues across nodes attached to another
                // Volume instance with the same ID.
                while (current.NextNode != null
                       && current.NextNode.Volume.ID == ID)
                    current = current.NextNode;
                return current;
            }
        }

        public IMasterPage MasterPage
        {
            get => _masterPage;
            set
            {
                _masterPage = value;
                // Keeps the stored master page key in step with the object; null clears the key.
                DataModel.MasterPageKey = (value == null)
                    ? default(long?)
                    : value.ID;
            }
        }
        public MasterPageType MasterPageType
        {
            // Stored as a long in the data model and cast through int back to the enum.
            get => (MasterPageType)(int)DataModel.MasterPageType;
            set => DataModel.MasterPageType = Convert.ToInt64(value);
        }

        /// <summary>
        /// Counts only nodes with a non-zero page count, so empty nodes are left out.
        /// </summary>
        public int NodesCount
        {
            get
            {
                var count = 0;
                var current = StartNode;
                for (; current != null && current.Volume.ID == ID;
                       current = current.NextNode)
                    if (current.PageCount != 0)
                        count++;
                return count;
            }
        }

        public string OutputLocation
        {
            get => DataModel.OutputLocation;
            set => DataModel.OutputLocation = value;
        }

        public IDmsRendition OutputDmsRendition
        {
            get => _outputDmsRendition;
            set
            {
                _outputDmsRendition = value;
                // Null-conditional on both the rendition and its data model: either one being null
                // clears the stored key.
                DataModel.OutputObjectKey = value?.DataModel?.DmsRenditionKey;
            }
        }

        public IDmsRendition PrinterOutputDmsRendition
        {
            get => _printerOutputDmsRendition;
            set
            {
                _printerOutputDmsRendition = value;
                // Same rule as OutputDmsRendition, written to the printer output file key.
                DataModel.Printeroutputfilekey = value?.DataModel?.DmsRenditionKey;
            }
        }

        /// <summary>
        /// Returns the first node after StartNode at which the running page total exceeds
        /// Publication.VolumeSize, or null if the run ends first. Example: VolumeSize 100 and node
        /// page counts 60, 30, 20 give totals 90 then 110, so the third node is returned; StartNode
        /// itself is never returned.
        /// </summary>
        public IPubNode OverflowNode
        {
            get
            {
                // The start node's pages seed the total before the loop advances to the next node.
                var oworPageCount = StartNode.PageCount;
                var current = StartNode;
                while (true)
                {
                    current = current.NextNode;
                    if (current == null)
                        return null;
                    if (current.Volume.ID != ID)
                        break;
                    oworPageCount = oworPageCount + current.PageCount;
                    if (oworPageCount > Publication.VolumeSize)
                        return current;
                }
                return null;
            }
        }

        /// <summary>
        /// Sum of page counts over the volume's consecutive nodes; 0 when the volume has no start
        /// node.
        /// </summary>
        public int PageCount
        {
            get
            {
                var count = 0;
                var current = StartNode;
                for (; current != null && current.Volume.ID == ID;
                       current = current.NextNode)
                    count += current.PageCount;
                return count;
            }
        }

        public IPublication Publication
        {
            get => _publication;
            set
            {
                _publication = value;
                DataModel.PublicationKey = value?.DataModel?.PublicationKey;
            }
        }

        /// <summary>
        /// Counts Slip nodes within the volume's consecutive run.
        /// </summary>
        public int SlipsCount
        {
            get
            {
                var count = 0;
                var current = StartNode;
                for (; current != null && current.Volume.ID == ID;
                       current = current.NextNode)
                    if (current.NodeType == NodeType.Slip)
                        count++;
                return count;
            }
        }

        public double SortOrder
        {
            // A null stored sort order reads as 0.
            get => DataModel.SortOrder ?? default(double);
            set => DataModel.SortOrder = value;
        }

        public IPubNode StartNode
        {
            get
            {
                // Null when the publication has no root or no top-level children; the walk then
                // starts from the first top-level child and follows NextNode, which links nodes
                // across the whole publication.
                if (Publication.RootNode == null
                    || Publication.RootNode.ChildNodes == null
                    || Publication.RootNode.ChildNodes.Count == 0)
                    return null;
                var publicationNodes = Publication.RootNode.ChildNodes
                                     as PubNodeCollection;
                // The indexer used below belongs to PubNodeCollection, so any other collection
                // type yields null.
                if (publicationNodes == null)
                    return null;
                var current = publicationNodes[0];
                // Returns the first node whose volume ID matches, or null if none matches.
                while (current != null && current.Volume.ID != ID)
                    current = current.NextNode;
                return current;
            }
        }

        /// <summary>
        /// Counts Tab nodes within the volume's consecutive run.
        /// </summary>
        public int TabsCount
        {
            get
            {
                var count = 0;
                var current = StartNode;
                for (; current != null && current.Volume.ID == ID;
                       current = current.NextNode)
                    if (current.NodeType == NodeType.Tab)
                        count++;
                return count;
            }
        }

        public ArrayList TableNodes
        {
            get
            {
                // A fresh list is built on each read, so a value assigned through the setter is
                // replaced on the next read.
                _tableNodes = new ArrayList();
                if (Publication.RootNode == null
                    || Publication.RootNode.ChildNodes == null
                    || Publication.RootNode.ChildNodes.Count == 0)
                    return null;
                for (var pubNode = StartNode;
                     pubNode != null && pubNode.Volume.ID == ID;
                     pubNode = pubNode.NextNode)
                    if (pubNode is ITableNode tableNode
                        && pubNode.NodeType == NodeType.Table
                        && tableNode.TableContent.Table.TableType == TableType.VolumeTable)
                        _tableNodes.Add(pubNode as ITableNode);
                return _tableNodes;
            }
            set => _tableNodes = value;
        }

        public string OutputPDFVersion
        {
            get => DataModel.Outputpdfversion;
            set => DataModel.Outputpdfversion = value;
        }

        #endregion Volume
        #endregion Properties
        #region Public Methods
        #region Volume

        public void Refresh()
        {
            // No repository lookup is made for an ID of -1 or lower.
            if (ID <= -1L)
                return;
            var pubVolume = DBVolumeRepository.Find(ID);
            if (pubVolume == null)
                return;
            // Replaces the whole data model with the repository row, so ID, Name and every stored
            // key now come from the database.
            DataModel = pubVolume;
            // Rebuilds the status column from bits 1, 2 and 4 only, mapping each to its
            // VolumeStatusFlags value; any other bits in the stored value are dropped. The
            // _isLocked and _isGrouped fields are not changed here.
            var isLocked = Convert.ToInt32(pubVolume.IsLocked);
            DataModel.IsLocked = (isLocked & 1) == 1
                                     ? Convert.ToInt32(VolumeStatusFlags.IsLocked)
                                     : 0;
            DataModel.IsLocked += (isLocked & 2) == 2
                                      ? Convert.ToInt32(VolumeStatusFlags.IsGrouped)
                                      : 0;
            DataModel.IsLocked += (isLocked & 4) == 4
                                      ? Convert.ToInt32(VolumeStatusFlags.IsUserCreated)
                                      : 0;
            // Resolves the output renditions from the keys of the freshly loaded row.
            RefreshOutputObject(DataModel);
        }

        /// <summary>
        /// Reads only the packed status value and overwrites both the database copies and the
        /// in-memory lock and group fields; no lock-changed event is raised. A null status leaves
        /// every field as it was.
        /// </summary>
        public void GetVolumeStatusFromDB()
        {
            if (ID <= -1L)
                return;
            var status = DBVolumeRepository.GetLockStatus(ID);
            if (status == null)
                return;
            // Bit 1 is the lock flag and bit 2 the group flag. Example: status 3 sets both to
            // true, although the setters never allow that combination.
            _isLockedFromDb = (status & 1) == 1;
            _isGroupedFromDb = (status & 2) == 2;
            _isLocked = _isLockedFromDb;
            _isGrouped = _isGroupedFromDb;
        }

        /// <summary>
        /// Loads each rendition by key through the DmsRendition lookup; the property setters also
        /// write the keys back into DataModel.
        /// </summary>
        private void RefreshOutputObject(IpubVolume pubVolume)
        {
            if (pubVolume.OutputObjectKey != null)
            {
                OutputDmsRendition = DmsRendition.GetByRenditionKey(Convert.ToInt64(pubVolume.OutputObjectKey));
            }
            else
            {
                OutputDmsRendition = null;
            }
            // A printer output key of -1 is handled like a missing key and clears the rendition.
            if (pubVolume.Printeroutputfilekey != null && pubVolume.Printeroutputfilekey != -1)
            {
                PrinterOutputDmsRendition = DmsRendition.GetByRenditionKey(Convert.ToInt64(pubVolume.Printeroutputfilekey));
            }
            else
            {
                PrinterOutputDmsRendition = null;
            }
        }

        /// <summary>
        /// Refreshes the output object.
        /// </summary>
        /// <remarks>
        /// Refreshes the output objects tied to this volume.
        /// </remarks>
        public void RefreshOutputObject()
        {
            // Same resolution as the private overload but reads the row fresh from the repository;
            // when the row is not found, both renditions are left unchanged.
            var pubVolume = DBVolumeRepository.Find(ID);
            if (pubVolume != null)
            {
                if (pubVolume.OutputObjectKey != null)
                {
                    OutputDmsRendition = DmsRendition.GetByRenditionKey(Convert.ToInt64(pubVolume.OutputObjectKey));
                }
                else
                {
                    OutputDmsRendition = null;
                }
                if (pubVolume.Printeroutputfilekey != null && pubVolume.Printeroutputfilekey != -1)
                {
                    PrinterOutputDmsRendition = DmsRendition.GetByRenditionKey(Convert.ToInt64(pubVolume.Printeroutputfilekey));
                }
                else
                {
                    PrinterOutputDmsRendition = null;
                }
            }
        }

        /// <summary>
        /// Allows the threshold beyond VolumeSize. Example: 95 pages plus a 10-page node against
        /// VolumeSize 100 and Threshold 5 gives 105 &gt; 105, false, so the node fits.
        /// </summary>
        public bool IsOverflowOnAdd(IPubNode pubNode)
        {
            return PageCount + pubNode.PageCount > Publication.VolumeSize + Publication.PubOptions.Threshold;
        }

        /// <summary>
        /// Default creates the overall table of contents and the cover.
        /// </summary>
        public void CreateVolumeTable() => CreateVolumeTable(true, true);

        public void CreateVolumeTable(bool createOverAllToc) => CreateVolumeTable(createOverAllToc, true);


        public void CreateVolumeTable(bool createOverAllToc, bool createCover)
        {
            //prematurely exit due to volume locked status if applicable
            if (IsLockedOrGrouped) return;

            //create first volume table
            var pubCol = Publication.Volumes as VolumeCollection;
            // Skipped when the publication's volumes are not a VolumeCollection; otherwise volume
            // tables are created unless this is the first volume and the first table is suppressed
            // in the options.
            if (pubCol != null && (pubCol.GetFirst().ID != ID ||
                 !Publication.PubOptions.SupressFirstTable))
                GetTableNodeService().CreateVolumeTableNodes(this, true);
            if (createOverAllToc)
            {
                // Create Miscellaneous table, if none exists
                if (Publication.Volumes.Count == 1 && Publication.OverallTableNode == null)
                    GetTableNodeService().CreateAllOverallTableNodes(Publication, true);
            }
            if (createCover) CreateCoverNode();
        }

        /// <summary>
        /// Creates a cover node only when the publication defines a cover page and this volume has
        /// none, assigned or found in its nodes.
        /// </summary>
        public void CreateCoverNode()
        {
            if (Publication.CoverPage != null && CoverNode == null)
                _coverNode = GetCoverNodeService().CreateCoverNode(this);
        }

        public void DeleteVolumeTable() => DeleteVolumeTable(true);


        /// <summary>
        /// Iterates over a freshly built TableNodes list rather than over the sibling collections,
        /// so removing each node from its siblings does not disturb the loop.
        /// </summary>
        public void DeleteVolumeTable(bool deleteCover)
        {
            if (TableNodes != null)
            {
                foreach (var o in TableNodes)
                {
                    if (!(o is ITableNode tblNode)) continue;
                    // The database row is deleted before the node is taken out of its sibling
                    // collection.
                    tblNode.DeleteDb();
                    ((PubNodeCollection)tblNode.Siblings).Remove(tblNode);
                }
            }
            // The cover is deleted without compressing so that volumes are compressed once, below.
            if (deleteCover)
                DeleteCoverNode(false);
            if (Publication.Volumes is VolumeCollection volumes)
                volumes.Compress();
        }

        /// <summary>
        /// Same as the single-argument overload, except compression of the publication's volumes is
        /// optional.
        /// </summary>
        public void DeleteVolumeTable(bool deleteCover, bool compress)
        {
            if (TableNodes != null)
            {
                foreach (var o in TableNodes)
                {
                    var tblNode = o as ITableNode;
                    if (tblNode == null) continue;
                    tblNode.DeleteDb();
                    var pubNodeCollection = tblNode.Siblings as PubNodeCollection;
                    pubNodeCollection.Remove(tblNode);
                }
            }
            if (deleteCover)
                DeleteCoverNode(false);
            if (compress)
                (Publication.Volumes as VolumeCollection)?.Compress();
        }

        /// <summary>
        /// Removes both the cover node (from the database and its siblings) and the cover page;
        /// compression of the volumes is optional.
        /// </summary>
        public void DeleteCoverNode(bool compressVolumes)
        {
            if (CoverNode != null)
            {
                CoverNode.DeleteDb();
                ((PubNodeCollection)CoverNode.Siblings).Remove(CoverNode);
                // Clears the explicit cover node; a later read of CoverNode searches the volume's
                // nodes again.
                CoverNode = null;
            }
            if (CoverPage != null)
            {
                CoverPage.DeleteDb();
                // The property is cleared before UpdateDb because SetDataModel writes
                // CoverPage?.ID, which clears the stored key.
                CoverPage = null;
                UpdateDb();
            }
            if (compressVolumes)
                (Publication.Volumes as VolumeCollection)?.Compress();
        }

        /// <summary>
        /// Copies the publication cover's document to this volume's cover page and its master page
        /// only when the page uses Override; needs both cover pages to be set.
        /// </summary>
        public void UpdateCoverPage()
        {
            CoverPage.Document = Publication.CoverPage.Document;
            if (CoverPage.MasterPageType == MasterPageType.Override)
            {
                CoverPage.MasterPage = Publication.CoverPage.MasterPage;
            }
            CoverPage.UpdateDb();
        }

        /// <summary>
        /// The volume must have its Publication before InsertDb, since SetDataModel and the audit
        /// entry read it; sort order 1 places it as the first volume.
        /// </summary>
        public virtual IVolume CreateDefaultVolume(IPublication publication)
        {
            var volume = GetVolume();
            volume.Publication = publication;
            volume.MasterPage = publication.MasterPage;
            volume.SortOrder = 1;
            (publication.Volumes as VolumeCollection)?.Add(volume);
            volume.InsertDb();
            return volume;
        }

        /// <summary>
        /// Runs a keyword query for this volume and builds a node for each row of Type 2 (document
        /// node) or Type 3 (outline node); rows of any other type are skipped. An empty result
        /// returns the empty collection.
        /// </summary>
        public SortedList GetNodes(string keyword)
        {
            var dSet = DBNodeRepository.Query(ID, keyword);
            var _pnc = GetPubNodeCollection();
            if (dSet.Tables.Count == 0)
                return _pnc;
            if (dSet.Tables[0].Rows.Count == 0)
                return _pnc;
            foreach (DataRow row in dSet.Tables[0].Rows)
                if (Convert.ToInt32(row["Type"]) == 2)
                {
                    var dn = GetDocumentNodeService();
                    // Each row opens its publication by its own key and loads its document by
                    // ReferenceObjectKey before Data2Object fills the node from the row.
                    dn.Publication = Publication.Open(Convert.ToInt64(row["PublicationKey"]),
                                                              null);
                    dn.Document = GetDocumentService()
                                             .GetDocument(
                                                          Convert.ToInt64(row["ReferenceObjectKey"]));
                    dn.Data2Object(row);
                    _pnc.Add(dn);
                }
                else if (Convert.ToInt32(row["Type"]) == 3)
                {
                    var on = GetOutlineNodeService();
                    on.Publication = Publication.Open(Convert.ToInt64(row["PublicationKey"]),
                                                              null);
                    on.Document = GetDocumentService()
                                             .GetDocument(
                                                          Convert.ToInt64(row["ReferenceObjectKey"]));
                    on.Data2Object(row);
                    _pnc.Add(on);
                }
            return _pnc;
        }

        /// <summary>
        /// Returns the first volume table node with the given content type, or null. Each
        /// TableNodes read rebuilds the list by walking the volume again.
        /// </summary>
        public ITableNode GetVolumeTableNodeWithContentType(TableContentType conType)
        {
            if (TableNodes == null || TableNodes.Count == 0)
                return null;
            foreach (var obj in TableNodes)
                if (!(obj is ITableNode tn)) continue;
                else if (tn.ContentType == conType
                         && tn.TableType == TableType.VolumeTable)
                    return tn;
            return null;
        }


        /// <summary>
        /// Returns false when the evaluated name clashed with an existing volume name and a numeric
        /// suffix had to be added; the name is saved in either case.
        /// </summary>
        public bool SetNameUsingFormatString(string volumeFormat)
        {
            bool generated = true;
            // An empty or blank format, or "Default" in any case, is replaced by a built-in format
            // chosen from the publication's output type.
            if (StringHelper.IsNullOrEmpty(volumeFormat, true)
                || string.Compare(volumeFormat, "Default", StringComparison.OrdinalIgnoreCase) == 0)
            {
                switch (Publication.PubOptions.OutputType)
                {
                    case OutputType.Print:
                        volumeFormat = "M{MN:03}-V{VN:05}";
                        break;
                    case OutputType.Report:
                        volumeFormat = "RPT-{VN:05}";
                        break;
                    default:
                        volumeFormat = "VOL-{VN:05}";
                        break;
                }
            }
            // Placeholders in the format are filled in for this volume by the variable evaluator.
            string volumeName = GetPubVariableEvaluator().EvaluateVolumeVariables(volumeFormat, this);

            // Check this volume name against the existing volume names, and change the name if that exists
            int version = 1;
            string orginalVolumeName = volumeName;
            var volumeCollection = Publication.Volumes as VolumeCollection;
            // Each clash tries the next suffix on the original name. Example: "VOL-00003" taken
            // gives "VOL-00003_1"; if that is taken as well, "VOL-00003_2".
            while (volumeCollection != null && volumeCollection.Contains(volumeName, this))
            {
                volumeName = orginalVolumeName + "_" + version.ToString();
                ++version;
                generated = false;
            }
            Name = volumeName;
            UpdateDb();
            return generated;
        }

        #endregion Volume

        #region Service instances initializer

        /// <summary>
        /// Injected factory; the ServiceHelper property calls it once and caches the result.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Null when no factory was injected; that null is not cached, so a factory injected later
        /// is still used.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IDBVolumeRepository> GetDBVolumeRepository { get; set; }

        /// <summary>
        /// Resolved once from the injected factory and reused for all volume database calls.
        /// </summary>
        protected IDBVolumeRepository DBVolumeRepository
        {
            get
            {
                if (_dbVolumeRepository == null && GetDBVolumeRepository != null)
                {
                    _dbVolumeRepository = GetDBVolumeRepository();
                }
                return _dbVolumeRepository;
            }
        }

        [Dependency]
        public Func<IDBNodeRepository> GetDBNodeRepository { get; set; }

        /// <summary>
        /// Resolved once from the injected factory; used by GetNodes for keyword queries.
        /// </summary>
        protected IDBNodeRepository DBNodeRepository
        {
            get
            {
                if (_dbNodeRepository == null && GetDBNodeRepository != null)
                {
                    _dbNodeRepository = GetDBNodeRepository();
                }
                return _dbNodeRepository;
            }
        }

        /// <summary>
        /// Factory for the rendition lookup behind DmsRendition.
        /// </summary>
        [Dependency]
        public Func<IDmsRendition> GetDmsRedention { get; set; }

        protected IDmsRendition DmsRendition
        {
            get
            {
                if (_dmsRendition == null && GetDmsRedention != null)
                    _dmsRendition = GetDmsRedention();
                return _dmsRendition;
            }
        }

        /// <summary>
        /// These factories are called on each use without caching.
        /// </summary>
        [Dependency]
        public Func<IDocument> GetDocumentService { get; set; }

        [Dependency]
        public Func<IDocumentNode> GetDocumentNodeService { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNodeService { get; set; }
        
        [Dependency]
        public Func<ITableNode> GetTableNodeService { get; set; }
        
        [Dependency]
        public Func<ICoverNode> GetCoverNodeService { get; set; }
        
        [Dependency]
        public Func<IPubVariableEvaluator> GetPubVariableEvaluator { get; set; }

        /// <summary>
        /// Used by CreateDefaultVolume to obtain the volume it sets up and inserts.
        /// </summary>
        [Dependency]
        public Func<IVolume> GetVolume { get; set; }

        /// <summary>
        /// Supplies the collection that GetNodes fills and returns.
        /// </summary>
        [Dependency]
        public Func<PubNodeCollection> GetPubNodeCollection { get; set; }

        #endregion Service instances initializer
        #endregion Public Methods
        #region Define IWCFObject

        /// <summary>
        /// Row image written by InsertDb and UpdateDb and replaced by Refresh and Data2Object.
        /// </summary>
        public IpubVolume DataModel { get; set; }

        /// <summary>
        /// Syncs keys and status bits into the data model, stores the new key returned by the
        /// repository, then writes a creation audit entry.
        /// </summary>
        public void InsertDb()
        {
            SetDataModel();
            DataModel.VolumeKey = Convert.ToInt64(DBVolumeRepository.AddNew(DataModel));
            // Template publications are audited with the volume and publication names only; others
            // add publication type, product and category names.
            if (Publication.IsTemplate)
            {
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(Publication.ID,
                                                                     VolumeAuditTrailType,
                                                                     "AuditTrail.Volume.Created.5",
                                                                     new string[]
                                                                     {
                                                                         Name,
                                                                         Publication.Name
                                                                     }));
            }
            else
            {
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(Publication.ID,
                                                                     VolumeAuditTrailType,
                                                                     "AuditTrail.Volume.Created.5",
                                                                     new string[]
                                                                     {
                                                                         Name,
                                                                         Publication.Name,
                                                                         Publication.PublicationType.Name,
                                                                         Publication.PublicationType.Product.Name,
                                                                         Publication.PublicationType.Product.Category.Name
                                                                     }));
            }
        }

        /// <summary>
        /// InsertDb() already writes a creation audit entry; the flag decides whether a second
        /// entry, built the same way, follows it.
        /// </summary>
        public void InsertDb(bool createAuditTrail)
        {
            InsertDb();
            if (createAuditTrail)
            {
                if (Publication.IsTemplate)
                {
                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(Publication.ID,
                                                                         VolumeAuditTrailType,
                                                                         "AuditTrail.Volume.Created.5",
                                                                         new string[]
                                                                         {
                                                                             Name,
                                                                             Publication.Name
                                                                         }));
                }
                else
                {
                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(Publication.ID,
                                                                         VolumeAuditTrailType,
                                                                         "AuditTrail.Volume.Created.5",
                                                                         new string[]
                                                                         {
                                                                             Name,
                                                                             Publication.Name,
                                                                             Publication.PublicationType.Name,
                                                                             Publication.PublicationType.Product.Name,
                                                                             Publication.PublicationType.Product.Category.Name
                                                                         }));
                }
            }
        }

        /// <summary>
        /// Writes a removal audit entry with the same argument rules as InsertDb.
        /// </summary>
        public void DeleteDb()
        {

            if (Publication.IsTemplate)
            {
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(Publication.ID,
                                                                     VolumeAuditTrailType,
                                                                     "AuditTrail.Volume.Removed.5",
                                                                     new string[]
                                                                     {
                                                                         Name,
                                                                         Publication.Name
                                                                     }));
            }
            else
            {
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(Publication.ID,
                                                                     VolumeAuditTrailType,
                                                                     "AuditTrail.Volume.Removed.5",
                                                                     new string[]
                                                                     {
                                                                         Name,
                                                                         Publication.Name,
                                                                         Publication.PublicationType.Name,
                                                                         Publication.PublicationType.Product.Name,
                                                                         Publication.PublicationType.Product.Category.Name
                                                                     }));
            }
        }

        /// <summary>
        /// SetDataModel runs first so the row reflects the current linked objects and status flags.
        /// </summary>
        public void UpdateDb()
        {
            SetDataModel();
            DBVolumeRepository.Update(DataModel);
        }

        /// <summary>
        /// Builds a data model from a query row; null columns become null values. It also unpacks
        /// the status bits into the lock, group and user-created state without raising the
        /// lock-changed event, and makes the new model current.
        /// </summary>
        public IpubVolume Data2Object(DataRow row)
        {
            var pubVolume = new IpubVolume
            {
                VolumeKey = long.Parse(row["VolumeKey"].ToString()),
                VolumeName = row.Field<string>("VolumeName"),
                MasterPageType = row["MasterPageType"] != DBNull.Value
                                                       ? long.Parse(row["MasterPageType"].ToString())
                                                       : default(long?),
                Outputpdfversion = row.Field<string>("OutputPDFVersion"),
                PublicationKey = row["PublicationKey"] != DBNull.Value
                                                  ? long.Parse(row["PublicationKey"].ToString())
                                                  : default(long?),
                MasterPageKey = row["MasterPageKey"] != DBNull.Value
                                                  ? long.Parse(row["MasterPageKey"].ToString())
                                                  : default(long?),
                SortOrder = row["SortOrder"] != DBNull.Value
                            ? double.Parse(row["SortOrder"].ToString())
                            : default(double?),
                CoverPageKey = row["CoverPageKey"] != DBNull.Value
                                                ? long.Parse(row["CoverPageKey"].ToString())
                                                : default(long?),
                IsLocked = row["IsLocked"] != DBNull.Value
                               ? int.Parse(row["IsLocked"].ToString())
                               : default(int?),
                OutputLocation = row.Field<string>("OutputLocation"),
                OutputObjectKey = row["OutputObjectKey"] != DBNull.Value
                                                    ? long.Parse(row["OutputObjectKey"].ToString())
                                                    : default(long?),
                Printeroutputfilekey = row["PrinterOutputFileKey"] != DBNull.Value
                                                           ? long.Parse(row["PrinterOutputFileKey"].ToString())
                                                           : default(long?)
            };

            var pv = pubVolume;
            if (row["SortOrder"] != DBNull.Value)
                pv.SortOrder = row["SortOrder"] != DBNull.Value
                                   ? double.Parse(row["SortOrder"].ToString())
                                   : default(double?);
            // A null status column counts as 0, which clears locked, grouped and user-created.
            var locked = row["IsLocked"] != DBNull.Value ? Convert.ToInt32(row["IsLocked"]) : 0;
            _isLocked = (locked & 1) == 1;
            _isGrouped = (locked & 2) == 2;
            IsUserCreated = (locked & 4) == 4;
            DataModel = pv;
            return pv;
        }

        /// <summary>
        /// Pushes the IDs of the linked objects into the data model, with null objects clearing
        /// their keys, and packs the status bits. Example: locked and user-created give 1 + 4 = 5.
        /// </summary>
        private void SetDataModel()
        {
            DataModel.PublicationKey = Publication?.ID;
            DataModel.CoverPageKey = CoverPage?.ID;
            DataModel.MasterPageKey = MasterPage?.ID;
            DataModel.OutputObjectKey = OutputDmsRendition?.ID;
            DataModel.Printeroutputfilekey = PrinterOutputDmsRendition?.ID;

            var iLocked = _isLocked ? 1 : 0;
            iLocked += _isGrouped ? 2 : 0;
            iLocked += IsUserCreated ? 4 : 0;
            DataModel.IsLocked = iLocked;
        }

        #endregion Define IWCFObject
    }
}
