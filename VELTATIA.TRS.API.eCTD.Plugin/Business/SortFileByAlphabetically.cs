/*
 * Decides whether a folder node of an eCTD submission can be sorted alphabetically, and sorts it.
 * GetNodes picks the child nodes that belong to the given submission: leaves with a leaf object,
 * and document folders. Sorting orders those children with SortAlphabetialCompare, then writes
 * sort orders 1, 2, 3, and so on to each leaf object or folder node group and saves each one to
 * the database. IsEnabledForFolder does only the checks and changes nothing; RunSortFile does the
 * sort.
 */
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business;

public class SortFileByAlphabetically : IDisposable
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    [Dependency]
    public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }

    /// <summary>
    /// True only when the submission exists and the node is found. The node must also be a folder
    /// with status Original_NodeGroup and have at least two children of this submission that can be
    /// sorted.
    /// </summary>
    public bool IsEnabledForFolder(IEctdApplication application, long subId, long folderKey)
    {
        var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);

        if (submission == null)
        {
            return false;
        }
        var node = GetApplicationExplorer().GetEctdNode(application.ID, submission.ID, folderKey, false);

        if (node == null)
        {
            return false;
        }

        if (node.IsLeaf)
        {
            return false;
        }

        if (node.FolderObject == null || node.FolderObject.FolderNodeStatus != FolderStatus.Original_NodeGroup)
        {
            return false;
        }
        if (GetNodes(node, submission).Count < 2)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Leaves must have a leaf object owned by this submission. Folders must be document folders
    /// owned by this submission. Any other child is left out, so it keeps its current sort order.
    /// </summary>
    private ArrayList GetNodes(EctdTreeNode etn, ISubmission sub)
    {
        var list = new ArrayList();
        foreach (EctdTreeNode n in etn.Nodes)
        {
            if (n.IsLeaf)
            {
                if (n.LeafObject == null)
                {
                    continue;
                }

                if (n.LeafObject.Submission.ID != sub.ID)
                {
                    continue;
                }
            }
            else
            {
                if (n.FolderObject == null || n.FolderObject.Submission.ID != sub.ID || n.FolderObject.FolderType != FolderType.DocFolder)
                {
                    continue;
                }
            }

            list.Add(n);
        }

        return list;
    }
    /// <summary>
    /// Checks only that the submission, the folder object and a non-leaf node exist, and returns
    /// false otherwise. It does not repeat the status and child-count checks of IsEnabledForFolder.
    /// </summary>
    public async Task<bool> RunSortFile(IEctdApplication application, string submissionNumber, long folderKey)
    {
        var currentSortFile = false;
        // submissionNumber must be a numeric string. Convert.ToInt32 throws FormatException on
        // other text.
        var sub = application.GetSubmission(Convert.ToInt32(submissionNumber));
        if (sub == null)
           return currentSortFile;

        if (application.GetFolderObject(sub, folderKey) == null)
            return currentSortFile;

        var node = GetApplicationExplorer().GetEctdNode(application.ID, sub.ID, folderKey, false);
        if (node == null || node.IsLeaf)
        {
            return false;
        }
        currentSortFile = SortFileByABC(node, sub);
       
        return await Task.FromResult(currentSortFile);
    }

    /// <summary>
    /// Nodes that both have text are ordered by String.Compare on Text. If only one has text, x
    /// goes first when it is a folder and last when it is a leaf. If neither has text, two folders
    /// are ordered by FolderObject.FullTitle, and any pair that includes a leaf counts as equal.
    /// </summary>
    private class SortAlphabetialCompare : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            if ((EctdTreeNode)x == (EctdTreeNode)y)
                return 0;

            if (String.IsNullOrEmpty(((EctdTreeNode)x).Text) && String.IsNullOrEmpty(((EctdTreeNode)y).Text))
            {
                if (!((EctdTreeNode)x).IsLeaf && !((EctdTreeNode)y).IsLeaf)
                {
                    // This branch never returns 0, so two folders with equal titles still get a
                    // fixed order.
                    return String.Compare(((EctdTreeNode)x).FolderObject.FullTitle, ((EctdTreeNode)y).FolderObject.FullTitle) > 0 ? 1 : -1;
                }

                return 0;
            }

            if (!String.IsNullOrEmpty(((EctdTreeNode)x).Text) && !String.IsNullOrEmpty(((EctdTreeNode)y).Text))
            {
                return String.Compare(((EctdTreeNode)x).Text, ((EctdTreeNode)y).Text);
            }

            if (!((EctdTreeNode)x).IsLeaf)
                return -1;

            return 1;
        }
    }

    /// <summary>
    /// Example: leaves "Beta", "Alpha" and "Gamma" get SortOrder 1, 2 and 3 in the order Alpha,
    /// Beta, Gamma. Each node is saved to the database on its own. The method always returns true.
    /// </summary>
    private bool SortFileByABC(EctdTreeNode node, ISubmission submission)
    {
        var nodes = GetNodes(node, submission);
        var comparer = new SortAlphabetialCompare();
        nodes.Sort(comparer);
        var sort = 1;
        foreach (EctdTreeNode etn in nodes)
        {
            if (etn.IsLeaf)
            {
                etn.LeafObject.SortOrder = sort++;
                etn.LeafObject.UpdateDb();
            }
            else
            {
                etn.FolderObject.NodeGroup.SortOrder = sort++;
                etn.FolderObject.NodeGroup.UpdateDb();
            }
        }
        return true;
    }

    /// <summary>
    /// Clearing the factory means the instance cannot be used after it is disposed.
    /// </summary>
    public void Dispose()
    {
        GetApplicationExplorer = null;
    }
}
