/*
 * Imports an ixp3 publication file into an existing publication tree as a worker-process helper.
 * InitializeData must run first. It fetches the ixp3 content to a session temp file and loads it.
 * It then builds an IIxp3Common through the injected factory, which imports the nodes into a fresh
 * StandardDoc. After that it writes the StandardDoc to disk and imports the DMS objects. Insert
 * then walks StandardDoc.NodesNode under SelectedNode through RecImportNodes, and GetSortOrder
 * places each top-level node using the shared _counter. Status messages and cancellation checks go
 * through the attached worker process and are skipped when none is attached.
 */
using log4net;
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using System.Security.Permissions;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.IO;
using System.Security;
using Unity;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Linq.Expressions;
using VELTATIA.TRS.Common.AuditTrail.Interface;


namespace VELTATIA.TRS.Pub.Main.Logic
{
    public partial class Ixp3Insert : IWorkerProcessHelper
    {
        // LOCALS
        #region LOCALS
        /// <summary>logger for logging</summary>
        private readonly ILog _log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both _log and Log are obtained for the same declaring type, and both are used below.
        /// </summary>
        private readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by InitializeData; it stays null until that method reaches the parse step.
        /// </summary>
        private IIxp3Common _ixp3Common;
        [Dependency]
        public Func<string, IMasterPage> CreateMasterPage { get; set; }

        [Dependency]
        public Func<IOutlineNode> GetOutlineNode { get; set; }

        [Dependency]
        public Func<IDocumentNode> GetDocumentNode { get; set; }

        [Dependency]
        public Func<IPlaceholderNode> GetPlaceholderNode { get; set; }

        [Dependency]
        public Func<ISlipNode> GetSlipNode { get; set; }

        [Dependency]
        public Func<ITabNode> GetTabNode { get; set; }

        /// <summary>
        /// Invoked in InitializeData with the StandardDoc, the parsed ixp3 document and
        /// SelectedNode's publication.
        /// </summary>
        [Dependency]
        public Func<IStandardDoc, XmlDocument, IPublication, IIxp3Common> CreateIxp3Common { get; set; }

        [Dependency]
        public Func<IStandardDoc> CreateStandardDoc { get; set; }

        /// <summary>
        /// Invoked directly for each repository fetch; no instance is cached.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        [Dependency]
        public Func<INodeCoverPageNode> GetNodeCoverPageNode { get; set; }

        private string _errorString = string.Empty;

        /// <summary>
        /// Cleared by the constructor and exposed through IsInsertCanceled.
        /// </summary>
        private bool _isInsertCancelled;
        /// <summary>
        /// Counts top-level sibling inserts in the current ImportNodes run, so that GetSortOrder
        /// can step past nodes already placed. ImportNodes resets it to zero.
        /// </summary>
        private int _counter = 0;
        /// <summary>
        /// Chooses whether top-level nodes go under SelectedNode (true) or after it as siblings
        /// (false).
        /// </summary>
        private bool _insertAsChild = true;

        public IIxp3Common Ixp3Common
        {
            get
            {
                return _ixp3Common;
            }
            set
            {
                _ixp3Common = value;
            }
        }

        public bool IsInsertCanceled
        {
            get
            {
                return _isInsertCancelled;
            }
            set
            {
                _isInsertCancelled = value;
            }
        }

        public string ErrorString
        {
            get
            {
                return _errorString;
            }
            set
            {
                _errorString = value;
            }
        }

        /// <summary>
        /// Holds the parsed ixp3 content after InitializeData; it is null before then.
        /// </summary>
        public XmlDocument _xmlDoc;
        private IStandardDoc _standardDoc;
        public IStandardDoc StandardDoc
        {
            get
            {
                return _standardDoc;
            }
        }

        /// <summary>
        /// Reads through SelectedNode, so it throws when no node is selected.
        /// </summary>
        public IPublication Publication
        {
            get
            {
                return SelectedNode.Publication;
            }
        }

        private DmsFile _dmsFile;

        private IPubNode _selectedNode;
        public IPubNode SelectedNode
        {
            get { return _selectedNode; }
            set { _selectedNode = value; }
        }
        private IWorkerProcess _workerProcess = null;
        #endregion

        /// <summary>
        /// Only stores its arguments; no I/O happens until InitializeData is called.
        /// </summary>
        public Ixp3Insert(DmsFile dmsFile, IPubNode selectedNode, bool insertAsChild)
        {
            _dmsFile = dmsFile;
            SelectedNode = selectedNode;
            _isInsertCancelled = false;
            _insertAsChild = insertAsChild;
        }



        /// <summary>
        /// Does nothing when no worker process is attached.
        /// </summary>
        private void UpdateWorkerStatus(string msg, MessageSeverity severity)
        {
            if(_workerProcess != null) _workerProcess.SetStatusMessage(msg, severity);
        }

        /// <summary>
        /// Returns false when the ixp3 content cannot be fetched or the XML import throws. A
        /// ThreadAbortException is only logged at debug level in either place. The permission-set
        /// cleanup in finally runs on every exit path.
        /// </summary>
        public bool InitializeData()
        {
            // Unrestricted permissions are collected into this set and asserted for the whole
            // load. The finally block removes each permission type from the set again.
            PermissionSet pset = new PermissionSet(PermissionState.None);
            // The StandardDoc is created before the try, and a fresh instance replaces it inside
            // the try.
            _standardDoc = CreateStandardDoc.Invoke();
            try
            {
                //
                // Add security permissions
                //
                pset.AddPermission(new SecurityPermission(PermissionState.Unrestricted));
                pset.AddPermission(new EnvironmentPermission(PermissionState.Unrestricted));
                pset.AddPermission(new FileIOPermission(PermissionState.Unrestricted));
                pset.AddPermission(new System.Net.WebPermission(PermissionState.Unrestricted));
                pset.AddPermission(new FileDialogPermission(PermissionState.Unrestricted));
                pset.AddPermission(new IsolatedStorageFilePermission(PermissionState.Unrestricted));
                pset.AddPermission(new ReflectionPermission(PermissionState.Unrestricted));
                pset.AddPermission(new UIPermission(PermissionState.Unrestricted));
                pset.AddPermission(new System.Net.DnsPermission(PermissionState.Unrestricted));
                pset.Assert();

                //grab temp location
                _standardDoc = CreateStandardDoc.Invoke();

                try
                {
                    // Cancellation is checked before the fetch, after it, and before importing DMS
                    // objects, so a cancel request is honoured between the long steps.
                    HandleProcessCancellation();
                    // A GUID file name gives each run its own temp file in the session folder.
                    string sPath = VELTATIA.TRS.Common.Win.IO.Path.Combine(SelectedNode.Publication.LoginService.SessionFolder, Guid.NewGuid().ToString());
                    if (!VELTATIA.TRS.Common.Win.IO.Directory.Exists(SelectedNode.Publication.LoginService.SessionFolder))
                        VELTATIA.TRS.Common.Win.IO.Directory.CreateDirectory(SelectedNode.Publication.LoginService.SessionFolder);

                    // save to temp file so that it can be parsed
                    try
                    {
                        using (var x = LogTimerFactory.DMSTimer(Log, "InitializeData"))
                        {
                            using (IDmsMetaRepository dmsRepository = GetServiceHelper().GetDmsMetaRepository())
                            {
                                // The content type is the first one the file version's volume maps
                                // to "ixp3". The file's checksum is passed along with the fetch.
                                var contentType = dmsRepository.VolumeDosExt2ContentType(dmsRepository.FileGetVersion(_dmsFile).Volume, "ixp3")[0];
                                string csum = dmsRepository.FileGetChecksumNoContentype(_dmsFile);
                                dmsRepository.FileGetFileWithContentType(_dmsFile, contentType, sPath, csum);
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException ex)
                    {
                        _log.Debug("InitializeData::FileGetFileWithContentType", ex);
                    }
                    catch
                    {
                        // Any other fetch failure ends the method with false before anything is
                        // parsed.
                        _log.Error("Ixp3 content could not be retrieved.  Please ensure that the file is an ixp3 file and that you have proper access to it.");
                        return false;
                    }
                    HandleProcessCancellation();

                    // parse xmlDoc
                    _xmlDoc = new XmlDocument();
                    _xmlDoc.Load(sPath);

                    // parse
                    Ixp3Common = CreateIxp3Common.Invoke(StandardDoc, _xmlDoc, Publication);
                    // The worker process is shared with Ixp3Common before ImportNodesFromXml runs,
                    // so the node import can report progress and see cancellation.
                    if (AttachedWorkerProcess != null)
                    {
                        AttachedWorkerProcess.AttachToHelperObjects(new IWorkerProcessHelper[] { Ixp3Common }, false);
                    }
                    Ixp3Common.ImportNodesFromXml();
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    _log.Debug("InitializeData::ThreadAbortException", ex);
                }
                catch (Exception e)
                {
                    _log.Error("XML import has failed", e);
                    return false;
                }

                // write updated standard doc to disk
                try
                {
                    // A copy of the updated StandardDoc is written as StandardDoc.xml in the
                    // application base directory and overwritten on each run. A failed write is
                    // only logged.
                    string sTmpStdDocFile = System.IO.Path.Combine(AppContext.BaseDirectory, "StandardDoc.xml");
                    StandardDoc.XmlDoc.Save(sTmpStdDocFile);
                }
                catch (Exception e)
                {
                    _log.Debug("standardDoc", e);
                }

                HandleProcessCancellation();
                // This step relies on Ixp3Common having been created in the parse step above.
                InitializePublication();
                UpdateWorkerStatus("Initialize Complete", MessageSeverity.Results);
            }
            finally
            {
                pset.RemovePermission(typeof(SecurityPermission));
                pset.RemovePermission(typeof(EnvironmentPermission));
                pset.RemovePermission(typeof(FileIOPermission));
                pset.RemovePermission(typeof(System.Net.WebPermission));
                pset.RemovePermission(typeof(FileDialogPermission));
                pset.RemovePermission(typeof(IsolatedStorageFilePermission));
                pset.RemovePermission(typeof(ReflectionPermission));
                pset.RemovePermission(typeof(UIPermission));
                pset.RemovePermission(typeof(System.Net.DnsPermission));
            }
            return true;
        }

        /// <summary>
        /// Insert new nodes into pub tree & DB from StandardDoc.
        /// </summary>
        public void Insert()
        {
            // Expects InitializeData to have filled the StandardDoc; otherwise there are no nodes
            // to walk.
            UpdateWorkerStatus("Insert Start", MessageSeverity.Results);

            // save nodes & content as data records
            ImportNodes();
        }

        /// <summary>
        /// Walk Standard Doc and add to Publication
        /// </summary>
        public void ImportNodes()
        {
            // The reset makes sibling placement restart next to SelectedNode on every run.
            _counter = 0;
            // The true flag marks these nodes as top level, so GetSortOrder applies the child or
            // sibling rules to them.
            RecImportNodes(_standardDoc.NodesNode, SelectedNode, true);
            UpdateWorkerStatus("Nodes saved to database", MessageSeverity.Results);
        }

        /// <summary>
        /// Child mode places a node after the parent's last child, so a last child at 5 gives 6;
        /// with no children it uses origSortOrder + 1. Sibling mode places the first node right
        /// after SelectedNode and later ones after those already placed. Nodes below the top level
        /// always get origSortOrder + 1.
        /// </summary>
        public double GetSortOrder(IPubNode parentPubNode, bool isTopLevelInsert, double origSortOrder)
        {
            double sortOrder = 0;
            if (isTopLevelInsert)
            {
                if (_insertAsChild) // Insert: As Child
                {
                    // is there another child under the parent?  most recent child
                    if (parentPubNode.ChildNodes != null && ((PubNodeCollection)parentPubNode.ChildNodes).GetLast() != null)
                    {
                        sortOrder = ((PubNodeCollection)parentPubNode.ChildNodes).GetLast().SortOrder + 1;
                    }
                    else // insert as child doc 1 (child doc 2, child doc 3 ...)
                    {
                        sortOrder = origSortOrder + 1;
                    }
                }

                else // Insert: As Sibling
                {
                    if (_counter == 0)
                    {
                        if (SelectedNode.NextSibling == null)
                        {
                            sortOrder = SelectedNode.SortOrder + 1;
                            _counter += 1;
                        }
                        else
                        {
                            // Get Sortorder in middle
                            sortOrder = (SelectedNode.SortOrder + SelectedNode.NextSibling.SortOrder) / 2;
                            _counter += 1;
                        }
                    }
                    else
                    {
                        // iterate to my next sibling
                        IPubNode next = parentPubNode.NextSibling;
                        // Later siblings start from parentPubNode.NextSibling and step _counter -
                        // 1 more times. With _counter = 2 that reaches
                        // parentPubNode.NextSibling.NextSibling, and the new node takes the
                        // midpoint to the following node, or that node's value + 1 when none
                        // follows.
                        for (int j = 0; j < _counter - 1; j++)
                        {
                            next = next.NextSibling;
                        }

                        // get my 'next' sibling location
                        IPubNode nextSibling = next.NextSibling;

                        if (nextSibling == null)
                        {
                            sortOrder = next.SortOrder + 1;
                        }
                        else
                        {
                            sortOrder = (next.SortOrder + nextSibling.SortOrder) / 2;
                        }

                        // inc count
                        _counter += 1;
                    }
                }
            }
            else // INSERT:  AS CHILD DOC 2 (Child doc 3 , child doc 3 ...)
            {
                sortOrder = origSortOrder + 1;
            }
            return sortOrder;
        }

        /// <summary>
        /// A missing title attribute throws inside the try; the exception is logged at debug level
        /// and an empty string is returned.
        /// </summary>
        public string GetNodeTitle(XmlNode xmlNode)
        {

            try
            {
                return xmlNode.Attributes["title"].Value;
            }
            catch (Exception e)
            {
                Log.Debug(nameof(GetNodeTitle), e);
            }
            return string.Empty;
        }
        /// <summary>
        /// A missing or empty nodeNumber gives an empty string; a null xmlNode throws.
        /// </summary>
        public string GetNodeNumber(XmlNode xmlNode)
        {
            if (xmlNode.Attributes["nodeNumber"] != null && xmlNode.Attributes["nodeNumber"].Value != string.Empty)
                return xmlNode.Attributes["nodeNumber"].Value;
            return string.Empty;
        }

        private void InitializePublication()
        {
            // Needs Ixp3Common, which InitializeData creates.
            Ixp3Common.ImportDmsObjects();
        }

        /// <summary>
        /// Remove attached object without thowing any messagebox
        /// </summary>
        public void DetachWorkerProcess()
        {
            // Disposes the attached worker and clears it; after this, status and cancellation
            // calls do nothing.
            _workerProcess?.Dispose();
            _workerProcess = null;
        }
        public IWorkerProcess AttachedWorkerProcess
        {
            get
            {
                return _workerProcess;
            }
        }

        /// <summary>
        /// Attach worker process to ease handling of progress update and cancellation
        /// </summary>
        /// <param name="proc"></param>
        public void AttachWorkerProcess(IWorkerProcess proc)
        {
            // Replaces any previously attached worker without disposing it.
            _workerProcess = proc;
        }

        /// <summary>
        /// Check the cancellation flag of background worker if available
        /// </summary>
        public void HandleProcessCancellation()
        {
            // What happens on cancel is decided by the worker's CheckCancellationFlag; with no
            // worker, the check is skipped.
            if (AttachedWorkerProcess != null) AttachedWorkerProcess.CheckCancellationFlag();
        }

        /// <summary>
        /// Set the cancellation flag of background
        /// </summary>
        public void SetProcessCancellable(bool isCancellable, bool showMessage)
        {
            // Passed through to the attached worker; with no worker, the call does nothing.
            if (AttachedWorkerProcess != null) AttachedWorkerProcess.SetCancellable(isCancellable, showMessage);
        }
    }
}
