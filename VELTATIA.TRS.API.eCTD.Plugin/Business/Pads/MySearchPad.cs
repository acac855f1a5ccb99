/*
 * Searches eCTD application leaves for a keyword and builds the matches into a tree of
 * application, sequence, module and leaf nodes. GetKeywordNode covers one application, while
 * GetKeywordNodeAllApp starts one task per granted application, each running LoadPadTree against
 * the same result tree. Both store the search settings in _mySearch and the hidden node keys in
 * hideNodeKey, then call BuildPadTreeView once per submission. BuildPadTreeView in turn uses
 * GetSortNodeList to filter by leaf type, module and keyword. Because the tree and these fields
 * are shared between tasks, LoadPadTree holds _lockObject for a whole application, and
 * BuildPadTreeView merges each submission into an existing node of the same application.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using log4net;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Pads
{
    public class MySearchPad : PadBase
    {
        /// <summary>
        /// Gets/Sets MySearch
        /// </summary>
        MySearch _mySearch { get; set; }

        /// <summary>
        /// Keys of nodes hidden from the user
        /// </summary>
        (System.Collections.Generic.List<long>, System.Collections.Generic.List<long>) hideNodeKey;

        /// <summary>
        /// Get Keyword node.
        /// </summary>
        /// <param name="ectdApp">ectd application</param>
        /// <param name="mySearch"> Keyword</param>
        /// <returns></returns>
        public async Task<PadTreeNode> GetKeywordNode(IEctdApplication ectdApp, MySearch mySearch, CancellationToken token)
        {
            // A null application yields null rather than an empty tree.
            if (ectdApp == null)
            {
                return null;
            }

            var treeModel = new PadTreeNode();
            _mySearch = mySearch;
            var appExplorer = ApplicationExplorer();
            if (appExplorer != null)
            {
                // Item2 of the returned pair lists leaf IDs that BuildPadTreeView skips, and
                // .Result blocks until the lookup finishes. If ApplicationExplorer returns null,
                // hideNodeKey keeps whatever value it already had.
                this.hideNodeKey = appExplorer.GetExtendedAccess(ectdApp, ServiceHelper.LoginService.User.ID, true).Result;
            }

            foreach (ISubmission sub in ectdApp.Submissions)
            {
                // Cancellation is checked between submissions, and a cancelled search returns null
                // rather than a partial tree. Nothing here awaits real work, so the method runs
                // synchronously on the caller's thread.
                if (token.IsCancellationRequested == true)
                {
                    return await Task.FromResult(default(PadTreeNode));
                }
                BuildPadTreeView(treeModel, sub);
            }
            return await Task.FromResult(treeModel);
        }

        public async Task<PadTreeNode> GetKeywordNodeAllApp(MySearch mySearch, CancellationToken token)
        {
            GrantedEctdApplicationCollection grantedApplication = null;
            CreateEctdApplication();
            PadTreeNode tree = new PadTreeNode();
            // When SearchAllApplications is false, the empty tree is returned.
            if (mySearch.SearchAllApplications)
            {
                if (token.IsCancellationRequested == true)
                {
                    return await Task.FromResult(default(PadTreeNode));
                }
                _mySearch = mySearch;
                var curD = GetGrantedEctdApplication();
                // Grants are read for the login service's user, the same user whose ID LoadPadTree
                // passes to GetExtendedAccess.
                grantedApplication = (GrantedEctdApplicationCollection)curD.GetGrantedApplications(GetServiceHelper().LoginService.User,true);
                var tasks = new System.Collections.Generic.List<Task>();
                foreach (GrantedEctdApplication grantedApp in grantedApplication)
                {
                    if (token.IsCancellationRequested == true)
                    {
                        return await Task.FromResult(default(PadTreeNode));
                    }
                    // Every task receives the same tree. Application order in the result follows
                    // which task takes _lockObject first, so it is not fixed.
                    tasks.Add(Task.Run(() => LoadPadTree(grantedApp, tree)));
                }
                // WaitAll blocks the calling thread until every application is loaded. The token
                // is no longer checked once all tasks have started.
                Task.WaitAll(tasks.ToArray());
            }
            return await Task.FromResult(tree);
        }

        /// <summary>
        /// A failure while opening or reading one application is logged at Info level and that
        /// application is left out, so the other tasks carry on.
        /// </summary>
        private void LoadPadTree(GrantedEctdApplication grantedApp, PadTreeNode tree)
        {
            var ectdApp = grantedApp.Application;
            var appObj = CreateEctdApplication();
            try
            {
                // Applications not yet open are opened, with both flags false, before their
                // submissions are read.
                if (!ectdApp.IsOpen())
                {
                    ectdApp = appObj.Open(ectdApp.ID, false, false);
                }
                var appExplorer = ApplicationExplorer();
                // The hidden keys are shared by the instance, so setting them and building from
                // them happen under one lock for each application.
                lock (_lockObject)
                {
                    if (appExplorer != null)
                    {
                        this.hideNodeKey = appExplorer.GetExtendedAccess(ectdApp, ServiceHelper.LoginService.User.ID, true).Result;
                    }
                    // BuildPadTreeView takes _lockObject again. Monitor locks are re-entrant for
                    // the thread that holds them, so the nested locks do not block.
                    foreach (ISubmission sub in ectdApp.Submissions)
                    {
                        BuildPadTreeView(tree, sub);
                    }
                }
            }
            catch (Exception ex)
            {
                 MySearchPad.Log.Info("Load application failed due to " + ex.Message, ex);
                // Ignore the application
            }
        }

        /// <summary>
        /// _mySearch must be set first, because GetSortNodeList reads it. Leaves arrive in key
        /// order of application name, four-digit sequence, module, name and ID, so leaves sharing
        /// an application, sequence and module are adjacent and one pass with a current node at
        /// each level builds the tree.
        /// </summary>
        protected override void BuildPadTreeView(PadTreeNode tree, ISubmission sub)
        {
            SortedList padLeafNodeList = GetSortNodeList(sub);
            var sortedEnumerator = padLeafNodeList.GetEnumerator();
            PadTreeNode nodeApp = null, nodeSeq = null, nodeMod = null;
            while (sortedEnumerator.MoveNext())
            {
                ILeafObject leaf = sortedEnumerator.Value as ILeafObject;
                // IDs are compared as strings against Item2. A null Item2, including the tuple's
                // default before any lookup, hides nothing.
                if (this.hideNodeKey.Item2 != null && this.hideNodeKey.Item2.Any(k => k.ToString() == leaf.ID.ToString()))
                {
                    continue;
                }
                var nodeLeaf = Convert2LeafNodeModel(leaf, true);
                // The leaf node's tag holds its application ID.
                nodeLeaf.Tag = leaf.Submission.Application.ID;
                string appName           = leaf.Submission.Application.Name;
                int currentSequenceNumber = leaf.Submission.SequenceNumber;
                // Sequence 3 becomes "0003", the same text used in the sort key.
                string strCurrSeqNumber  = currentSequenceNumber.ToString("0000");
                string strCurModuleNumber = $"Module {leaf.Module}";
                // For the first leaf, the three group nodes are created and linked here. The leaf
                // itself is added by the branch below, where all names match.
                if (nodeApp == null)
                {
                    nodeApp = new PadTreeNode();
                    nodeApp.Name = appName;
                    nodeSeq = new PadTreeNode();
                    nodeSeq.Name = strCurrSeqNumber;
                    nodeMod = new PadTreeNode();
                    nodeMod.Name = strCurModuleNumber;
                    nodeSeq.Children.Add(nodeMod);
                    nodeApp.Children.Add(nodeSeq);
                }

                if (appName == nodeApp.Name)
                {
                    if (nodeSeq == null)
                    {
                        nodeSeq = new PadTreeNode();
                        nodeSeq.Name = strCurrSeqNumber;
                        nodeMod = new PadTreeNode();
                        nodeMod.Name = strCurModuleNumber;
                    }
                    if (strCurrSeqNumber == nodeSeq.Name)
                    {
                        if (nodeMod == null)
                        {
                            nodeMod = new PadTreeNode();
                            nodeMod.Name = strCurModuleNumber;
                        }
                        if (strCurModuleNumber == nodeMod.Name)
                        {
                            nodeMod.Children.Add(nodeLeaf);
                        }
                        else
                        {
                            // A new module within the same sequence.
                            nodeMod = new PadTreeNode();
                            nodeMod.Name = strCurModuleNumber;
                            nodeMod.Children.Add(nodeLeaf);
                            nodeSeq.Children.Add(nodeMod);
                        }
                    }
                    else
                    {
                        // A new sequence within the same application also gets a new module node.
                        nodeSeq = new PadTreeNode();
                        nodeSeq.Name = strCurrSeqNumber;
                        nodeMod = new PadTreeNode();
                        nodeMod.Name = strCurModuleNumber;
                        nodeMod.Children.Add(nodeLeaf);
                        nodeSeq.Children.Add(nodeMod);
                        nodeApp.Children.Add (nodeSeq);
                    }
                }
                else
                {
                    // Need to lock during this add, as all the applications
                    // all add at the same time. 
                    lock (_lockObject)
                    {
                        tree.Children.Add(nodeApp);
                    }
                    // Start the next application's nodes with this leaf already in place.
                    nodeApp = new PadTreeNode();
                    nodeApp.Name = appName;
                    nodeSeq = new PadTreeNode();
                    nodeSeq.Name = strCurrSeqNumber;
                    nodeMod = new PadTreeNode();
                    nodeMod.Name = strCurModuleNumber;
                    nodeSeq.Children.Add(nodeMod);
                    nodeMod.Children.Add(nodeLeaf);
                    nodeApp.Children.Add(nodeSeq);
                }
            }
            if (nodeApp != null)
            {
                lock (_lockObject)
                {
                    // Append App first if it already exists in the tree.
                    var ExistApp = tree.Children.Cast<PadTreeNode>().FirstOrDefault(x => x.Name == nodeApp.Name);
                    if (ExistApp != null)
                    {
                        // ToList copies the children before each sequence node is added under the
                        // existing application node. This keeps one node per application across
                        // the per-submission calls, and the return also releases the lock.
                        nodeApp.Children.ToList().ForEach(x => ExistApp.Children.Add(x));
                        return;
                    }

                    tree.Children.Add(nodeApp);
                }
            }
        }

        /// <summary>
        /// Only non-SPL leaves of modules One to Five whose flag is set in _mySearch are
        /// considered. Any other module value is skipped by the default case.
        /// </summary>
        protected override SortedList GetSortNodeList(ISubmission sub)
        {
            SortedList sortedListNodeLeaf = new SortedList();
            foreach (ILeafObject leaf in (LeafObjectCollection)sub.Leaves)
            {
                if (leaf.LeafType == LeafType.SPL)
                {
                    continue;
                }
                switch (leaf.Module)
                {
                    case Modules.One:
                        if (_mySearch.M1 == false)
                            continue;
                        break;
                    case Modules.Two:
                        if (_mySearch.M2 == false)
                            continue;
                        break;
                    case Modules.Three:
                        if (_mySearch.M3 == false)
                            continue;
                        break;
                    case Modules.Four:
                        if (_mySearch.M4 == false)
                            continue;
                        break;
                    case Modules.Five:
                        if (_mySearch.M5 == false)
                            continue;
                        break;
                    default:
                        continue;
                }
                string leafTitle = leaf.Name ?? string.Empty;
                string  lefHref  = leaf.HRef ?? string.Empty;

                // A case-insensitive search lower-cases the title, the href and _mySearch.KeyWord
                // itself, so the caller's search object keeps the lower-cased keyword afterwards.
                if (!_mySearch.CaseSensitive)
                {
                    leafTitle = leafTitle.ToLower();
                    lefHref   = lefHref.ToLower();
                    _mySearch.KeyWord = _mySearch.KeyWord.ToLower();
                }
                // Matching uses the title only, the href only, or both, and with neither flag set
                // nothing matches. An empty keyword matches every leaf, since IndexOf with an
                // empty string returns 0. Example: keyword "Stab", case-insensitive, against title
                // "Stability Data" gives "stability data".IndexOf("stab") = 0, a match.
                bool bMatched = false;
                if (_mySearch.LeafTitle && !_mySearch.HRef)
                {
                    bMatched = leafTitle.IndexOf(_mySearch.KeyWord) >= 0;
                }
                else if (_mySearch.HRef && !_mySearch.LeafTitle)
                {
                    bMatched = lefHref.IndexOf(_mySearch.KeyWord) >= 0;
                }
                else if (_mySearch.HRef && _mySearch.LeafTitle)
                {
                    bMatched = leafTitle.IndexOf(_mySearch.KeyWord) >= 0 || lefHref.IndexOf(_mySearch.KeyWord) >= 0;
                }

                if (bMatched)
                {
                    // The key sets the order BuildPadTreeView relies on. Because it ends with the
                    // ID, the same leaf reached twice is kept only once.
                    string hashKey = leaf.Submission.Application.Name + "|" + leaf.Submission.SequenceNumber.ToString("0000") + "|" + leaf.Module.ToString()
                                     + "|" + leaf.Name + "|" + leaf.ID.ToString();
                    if (!sortedListNodeLeaf.ContainsKey(hashKey))
                    {
                        sortedListNodeLeaf.Add(hashKey, leaf);
                    }
                }
            }
            return sortedListNodeLeaf;
        }

        public override void Dispose()
        {
            // Clears the granted-application accessor before the base class disposes.
            GetGrantedEctdApplication = null;
            base.Dispose();
        }
        /// <summary>
        /// One lock per instance. It guards tree.Children and hideNodeKey while the per-application
        /// tasks share this instance.
        /// </summary>
        protected object _lockObject = new object();
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
