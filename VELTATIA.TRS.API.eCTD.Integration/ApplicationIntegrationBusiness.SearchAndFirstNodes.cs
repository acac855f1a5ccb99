/*
 * Builds view models of an eCTD application's submissions for search and first-load requests,
 * using helpers of the partial ApplicationIntegrationBusiness class such as
 * Convert2SubmissionModelViewer and CovertToLeafObjectMode. When a request names sequences, only
 * the submissions with those names are used. Each chosen submission becomes a
 * SubmissionInteraction, and its regional and Ich node groups are filled according to the request:
 * a targeted leaf lookup that stops at the first submission with a hit, a full or first-level
 * conversion, or a sample of the first leaves per module. Content search walks a node group's
 * leaves and also writes the folders it meets into two lists supplied by the caller. The parallel
 * paths build a dictionary keyed by sequence number beforehand, so worker threads only fill in
 * entries that already exist.
 */
using System;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using System.Collections.Specialized;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;
using VELTATIA.TRS.Common.Win.Interface;
using System.Reflection;
using log4net;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    public partial class ApplicationIntegrationBusiness : IDisposable
    {
        /*
         * A function to get ectd application with node group and leaf objects 
         */
        private List<EctdLeafObject> SearchLeafWithContent(IEctdApplication application, INodeGroup nodegroup, List<EctdFolderObject> specialFolders, List<EctdFolderObject> extFolders, string content, string modules)
        {
            // Result list. The filtered query below is lazy and is evaluated only when the foreach
            // runs.
            List<EctdLeafObject> Leaves = new List<EctdLeafObject>();

            #region Level 1
            // Operator precedence makes the module filter apply to every branch: a leaf is kept
            // only if one of title, file name, parent folder title or the ELNEREN flag matches, and
            // its module name also appears in the modules string. Matching on modules is a
            // substring test, so "Module1" also matches inside "Module10".
            var leaves = nodegroup.Leaves.Cast<ILeafObject>()
                .Where(l => (!String.IsNullOrEmpty(l.Title)
                    && l.Title.IndexOf(content, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || ((!String.IsNullOrEmpty(l.HRef) && Path.GetFileName(l.HRef).IndexOf(content, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        || IsParentFolderMatchContent(l, content)
                        || (l as ILeafObject)?.IsElneren == true)
                    )
                    && modules.Contains(Enum.GetName(typeof(Modules), l.Module)));

            // Each matching leaf is converted, and its parent folders are sorted into the two
            // caller-owned lists: extFolders for m1 folders, and specialFolders for the folder
            // just before an m2 folder.
            foreach (var l in leaves)
            {
                // CovertToLeafObjectMode fills ParentFolders, which the loop below walks by index.
                var leafObject = CovertToLeafObjectMode(application, l, null, null);
                Leaves.Add(leafObject);
                for (int i = 0; i < leafObject.ParentFolders.Count; i++)
                {
                    var folder = leafObject.ParentFolders[i];
                    // extFolders is deduplicated by ID. An m1 folder shared by several matching
                    // leaves is added once, with its parent chain built from the first leaf that
                    // reaches it.
                    if (folder.FolderType == FolderType.m1Folder && extFolders.FirstOrDefault(f => f.ID == folder.ID) == null)
                    {
                        folder.ParentFolders = BuildParentToFolderObjectModel(l.ParentFolder);
                        // The rebuilt chain starts from the leaf's direct parent, so it can
                        // contain the m1 folder itself. Removing its own ID stops the folder from
                        // listing itself as its own ancestor.
                        folder.ParentFolders = folder.ParentFolders.Where(f => !(f.ID == folder.ID)).ToList();
                        extFolders.Add(folder);
                    }
                    else
                    {
                        // An m2 folder at index 0 has no preceding entry, so it is skipped.
                        // specialFolders is not deduplicated, so the same preceding folder can be
                        // added once for each matching leaf.
                        if (i > 0 && folder.FolderType == FolderType.m2Folder)
                        {
                            var parentFolder = leafObject.ParentFolders[i - 1];
                            // The preceding folder's ancestors become the entries from the m2
                            // folder onward. For example, with ParentFolders [A, B, C] and B an m2
                            // folder at i = 1, A gets [B, C].
                            parentFolder.ParentFolders = leafObject.ParentFolders.Skip(i).Cast<EctdFolderObject>().ToList();
                            parentFolder.HasChildNodes = HasChildNodes(l.ParentFolder);
                            // Gives the title the same slash-to-dash form that
                            // IsParentFolderMatchContent compares against.
                            parentFolder.FullTitle = parentFolder.FullTitle.Replace("/", "-");
                            //EAEU get full path for eAEU region
                            if (l.Submission.Region == RegionCodeEnum.EAEU.ToString())
                                parentFolder.SectionNumber = BuildTreeParentFullPathByParentFolders(leafObject, leafObject.ParentFolders);
                            specialFolders.Add(parentFolder);

                            //When show M2,M3,M4,M5 don't need display metadata of the collection, because it's displayed metadata of the section.
                            folder.MetadataVariables = new StringCollection();
                        }
                    }
                    // This runs for every folder after the branches above. A folder whose node
                    // group has metadata variables therefore gets them, even if the m2 branch has
                    // just cleared them.
                    if (folder?.NodeGroup?.MetadataVariables is not null
                         && folder.NodeGroup.MetadataVariables.Count > 0)
                    {
                        folder.MetadataVariables = folder.NodeGroup.MetadataVariables;
                    }
                }
            }
            #endregion
            return Leaves;
        }

        /// <summary>
        /// Walks from the leaf's direct parent up to the root and returns on the first ancestor
        /// whose FullTitle contains content. Both sides drop spaces and turn slashes into dashes:
        /// content "3.2.S / Drug" becomes "3.2.S-Drug" and matches the title "3.2.S-Drug
        /// Substance", normalized to "3.2.S-DrugSubstance". The comparison is ordinal and ignores
        /// case, unlike the current-culture test used for titles and file names.
        /// </summary>
        private bool IsParentFolderMatchContent(ILeafObject leaf, string content)
        {
            IFolderObject parentFolder = leaf.ParentFolder;

            while (parentFolder != null)
            {
                // A null FullTitle makes the whole expression null, which compares as false, so
                // that ancestor is passed over instead of throwing.
                if (parentFolder.FullTitle?.Replace(" ", string.Empty)?.Replace("/", "-")?.IndexOf(content.Replace(" ", string.Empty).Replace("/", "-"), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true; // Content matches this parent folder's FullTitle
                }

                parentFolder = parentFolder.ParentFolder; // Move to next level up
            }

            return false; // No match found
        }

        #region Special process
        /// <summary>
        /// Lists every submission of the application as a SubmissionInteraction with no node groups
        /// filled in.
        /// </summary>
        private void ProcessGetKeys(ApplicationInteraction app, IEctdApplication ectdApp)
        {
            app.Submissions = new List<SubmissionInteraction>();
            foreach (ISubmission submission in ectdApp.Submissions.Cast<ISubmission>())
            {
                SubmissionInteraction sub = Convert2SubmissionModelViewer(submission);
                app.Submissions.Add(sub);
            }
        }
        private void ProcessSearchLeaf(ApplicationInteraction app, IEctdApplication ectdApp, string param, string readMode, string sequences)
        {
            // sequences is a comma-separated list of submission names, and each entry is trimmed,
            // so "0001, 0002" selects both. An empty value keeps all submissions.
            IEnumerable<ISubmission> filteredSubmissions = string.IsNullOrEmpty(sequences)
                                                            ? ectdApp.Submissions.Cast<ISubmission>()
                                                            : ectdApp.Submissions.Cast<ISubmission>().Where(w => sequences.Split(',').Any(s => s.Trim() == w.Name));
            app.Submissions = new List<SubmissionInteraction>();
            // All three modes follow one pattern. Submissions are appended in order, and the loop
            // stops at the first one whose regional or Ich group returns any leaf. Earlier
            // non-matching submissions stay in the result with empty groups. Any other readMode
            // leaves the list empty.
            if (readMode == "SearchLeafByLeafId")
            {
                foreach (ISubmission submission in filteredSubmissions)
                {
                    SubmissionInteraction sub = Convert2SubmissionModelViewer(submission);
                    app.Submissions.Add(sub);

                    sub.RegionalNodeGroup = SearchLeafId(ectdApp, submission.RegionalNodeGroup, param);
                    sub.IchNodeGroup = SearchLeafId(ectdApp, submission.IchNodeGroup, param);
                    if (sub.IchNodeGroup.Leaves.Count > 0 || sub.RegionalNodeGroup.Leaves.Count > 0)
                        break;
                }
            }
            else if (readMode == "SearchLeafByXHref")
            {
                foreach (ISubmission submission in filteredSubmissions)
                {
                    SubmissionInteraction sub = Convert2SubmissionModelViewer(submission);
                    app.Submissions.Add(sub);

                    sub.RegionalNodeGroup = SearchLeafIdByHrefPath(ectdApp, submission.RegionalNodeGroup, param);
                    sub.IchNodeGroup = SearchLeafIdByHrefPath(ectdApp, submission.IchNodeGroup, param);
                    if (sub.IchNodeGroup.Leaves.Count > 0 || sub.RegionalNodeGroup.Leaves.Count > 0)
                        break;
                }
            }
            else if (readMode == "SearchLifeCycleNotInLeafId")
            {
                foreach (ISubmission submission in filteredSubmissions)
                {
                    SubmissionInteraction sub = Convert2SubmissionModelViewer(submission);
                    app.Submissions.Add(sub);

                    sub.RegionalNodeGroup = SearchLifeCycleNotInLeafId(ectdApp, submission.RegionalNodeGroup, param);
                    sub.IchNodeGroup = SearchLifeCycleNotInLeafId(ectdApp, submission.IchNodeGroup, param);
                    if (sub.IchNodeGroup.Leaves.Count > 0 || sub.RegionalNodeGroup.Leaves.Count > 0)
                        break;
                }
            }
        }
        /*
        * A function to get lifecycle leaf by path
        */
        private EctdNodeGroup SearchLeafIdByHrefPath(IEctdApplication application, INodeGroup nodegroup, string leafId)
        {
            // Only the group's first level is copied. Its Leaves are then replaced by at most one
            // matching leaf.
            EctdNodeGroup entityNodeGroup = ConvertToNodeGroupModelFirstLevel(nodegroup);
            List<EctdLeafObject> Leaves = new List<EctdLeafObject>();

            var leaf = (ILeafObject)null;
            // Backslashes become forward slashes so that a Windows-style path can be compared with
            // xlinkHref. The InitialID test uses the raw leafId.
            var path = leafId.Replace("\\", "/");
            // Both tests are substring checks against the parameter, so the first leaf whose
            // InitialID or href occurs anywhere in it is chosen.
            leaf = nodegroup.Leaves.Cast<ILeafObject>().FirstOrDefault(l => leafId.Contains(l.FileObject.InitialID) || path.Contains(l.xlinkHref));
            if (leaf != null)
            {
                var leafObject = CovertToLeafObjectMode(application, leaf, null, null);
                Leaves.Add(leafObject);
            }

            entityNodeGroup.Leaves = Leaves;
            return entityNodeGroup;
        }

        private void ProcessInformation(ApplicationInteraction app, IEctdApplication ectdApp, string sequences = "", string readMode = "")
        {
            IEnumerable<ISubmission> filteredSubmissions = null;
            var seqDict = new Dictionary<int, SubmissionInteraction>();
            if (string.IsNullOrEmpty(sequences))
            {
                filteredSubmissions = ectdApp.Submissions.Cast<ISubmission>();
            }
            else
            {
                // Unlike ProcessSearchLeaf, names are not trimmed here. "0001, 0002" matches
                // "0001" but not "0002", because the second entry keeps its leading space.
                if (sequences.IndexOf(',') > -1)
                {
                    var sqlist = sequences.Split(',');
                    if (sqlist != null && sqlist.Length > 0)
                        filteredSubmissions = ectdApp.Submissions.Cast<ISubmission>().Where(w => sqlist.Contains(w.Name));
                }
                else
                    filteredSubmissions = ectdApp.Submissions.Cast<ISubmission>().Where(w => w.Name == sequences);
            }

            // Entries are created before the parallel loop, so worker threads only read the
            // dictionary and set properties on their own entry. A repeated sequence number
            // overwrites the earlier entry.
            foreach (ISubmission submission in filteredSubmissions)
            {
                seqDict[submission.SequenceNumber] = Convert2SubmissionModelViewer(submission, true);
            }

            // filteredSubmissions is enumerated again here. Primary and non-primary submissions
            // get their full node trees, and any other submission gets only the first level.
            Parallel.ForEach(filteredSubmissions, sub =>
            {
                // A failure is logged, and that submission's entry keeps only what was set on it
                // before the exception.
                try
                {
                    var subInteraction = seqDict[sub.SequenceNumber];
                    if (sub.IsPrimarySubmission() || sub.IsNonPrimarySubmission())
                    {
                        subInteraction.RegionalNodeGroup = ConvertToNodeGroupModel(sub.RegionalNodeGroup);
                        subInteraction.IchNodeGroup = ConvertToNodeGroupModel(sub.IchNodeGroup);
                    }
                    else
                    {
                        subInteraction.RegionalNodeGroup = ConvertToNodeGroupModelFirstLevel(sub.RegionalNodeGroup);
                        subInteraction.IchNodeGroup = ConvertToNodeGroupModelFirstLevel(sub.IchNodeGroup);
                    }
                }
                catch (Exception ex)
                {
                    // log exception
                    _log.Error($"ProcessInformation throws exception", ex);
                }
            });

            app.Submissions = seqDict.Values.ToList();
        }
        /// <summary>
        /// Loads a light preview of each submission: the first M1 leaf of the regional group and
        /// the first leaf of each of M2 to M5 in the Ich group. Returns true only when leaves of
        /// all five modules were found across the submissions that were processed.
        /// </summary>
        private bool ProcessFirstNodes(ApplicationInteraction app, IEctdApplication ectdApp, string sequences = "", string readMode = "")
        {
            // These flags are shared across the parallel workers. Each is only ever set to true,
            // so a concurrent write cannot turn a found module back to false.
            bool M1 = false, M2 = false, M3 = false, M4 = false, M5 = false;
            IEnumerable<ISubmission> filteredSubmissions = null;
            var seqDict = new Dictionary<int, SubmissionInteraction>();
            bool isLastSubProcess = false;
            if (string.IsNullOrEmpty(sequences))
            {
                filteredSubmissions = ectdApp.Submissions.Cast<ISubmission>();
            }
            else
            {
                if (sequences.IndexOf(',') > -1)
                {
                    var sqlist = sequences.Split(',');
                    if (sqlist != null && sqlist.Length > 0)
                        filteredSubmissions = ectdApp.Submissions.Cast<ISubmission>().Where(w => sqlist.Contains(w.Name));
                }
                else
                    filteredSubmissions = ectdApp.Submissions.Cast<ISubmission>().Where(w => w.Name == sequences);
            }

            foreach (ISubmission submission in filteredSubmissions)
            {
                seqDict[submission.SequenceNumber] = Convert2SubmissionModelViewer(submission, true);
            }
            // At most four submissions are converted at the same time.
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = 4
            };
            // i is the zero-based position of the submission within filteredSubmissions.
            Parallel.ForEach(filteredSubmissions, parallelOptions, (sub, loopState, i) =>
            {
                // After Stop, iterations already running still finish. This check makes any
                // iteration that starts afterwards return without work, so its entry gets no node
                // groups.
                if (loopState.IsStopped)
                {
                    // Canceled, so return...
                    return;
                }
                // Exceptions are swallowed without logging. The submission keeps whatever was
                // assigned before the failure and sets no module flags.
                try
                {
                    var subInteraction = seqDict[sub.SequenceNumber];
                    subInteraction.RegionalNodeGroup = ConvertToNodeGroupModelFirstNode(ectdApp, sub.RegionalNodeGroup, new string[] { "M1" }, readMode);
                    subInteraction.IchNodeGroup = ConvertToNodeGroupModelFirstNode(ectdApp, sub.IchNodeGroup, new string[] { "M2", "M3", "M4", "M5" }, readMode);

                    if (subInteraction.RegionalNodeGroup.Leaves.Count > 0)
                        M1 = true;
                    if (subInteraction.IchNodeGroup.Leaves.Any(l => l.Module == Modules.Module2))
                        M2 = true;
                    if (subInteraction.IchNodeGroup.Leaves.Any(l => l.Module == Modules.Module3))
                        M3 = true;
                    if (subInteraction.IchNodeGroup.Leaves.Any(l => l.Module == Modules.Module4))
                        M4 = true;
                    if (subInteraction.IchNodeGroup.Leaves.Any(l => l.Module == Modules.Module5))
                        M5 = true;
                    // Once every module has been seen, no further submissions are needed, so the
                    // loop is stopped.
                    if (M1 && M2 && M3 && M4 && M5)
                    {
                        // Compares the worker's index with the count of all the application's
                        // submissions, not just the filtered ones.
                        isLastSubProcess = i == ectdApp.Submissions.Cast<ISubmission>().Count();
                        loopState.Stop();
                    }
                }
                catch (Exception)
                {
                }
            });
            // When more than one submission is selected and isLastSubProcess is false, the last
            // filtered submission is converted again here. It then has its first nodes even if
            // Stop skipped it.
            if (filteredSubmissions.Count() > 1 && !isLastSubProcess)
            {
                var submission = filteredSubmissions.Last();
                var subInteraction = seqDict[submission.SequenceNumber];
                subInteraction.RegionalNodeGroup = ConvertToNodeGroupModelFirstNode(ectdApp, submission.RegionalNodeGroup, new string[] { "M1" }, readMode);
                subInteraction.IchNodeGroup = ConvertToNodeGroupModelFirstNode(ectdApp, submission.IchNodeGroup, new string[] { "M2", "M3", "M4", "M5" }, readMode);
            }

            app.Submissions = seqDict.Values.ToList();
            return M1 && M2 && M3 && M4 && M5;
        }
        /// <summary>
        /// Starts from the first-level copy of the group and adds, for each module code in order,
        /// the first leaf whose Module text equals that code, so there is at most one leaf per
        /// code. With readMode "All" it returns at that point. Otherwise it also reads the child
        /// node groups.
        /// </summary>
        private EctdNodeGroup ConvertToNodeGroupModelFirstNode(IEctdApplication application, INodeGroup nodegroup, string[] modules, string readMode = "")
        {
            EctdNodeGroup entityNodeGroup = ConvertToNodeGroupModelFirstLevel(nodegroup);
            List<EctdLeafObject> Leaves = new List<EctdLeafObject>();
            foreach (var module in modules)
            {
                var leaf = nodegroup.Leaves.Cast<ILeafObject>().FirstOrDefault(l => l.Module.ToString() == module);
                if (leaf != null)
                {
                    var leafObject = CovertToLeafObjectMode(application, leaf, null, null);
                    Leaves.Add(leafObject);
                }
            }
            entityNodeGroup.Leaves = Leaves;
            // Properties are read in both modes, before any decision about child groups.
            entityNodeGroup.Properties = ReadProperties(nodegroup);

            if (readMode == "All")
                return entityNodeGroup;
            else
            {
                foreach (INodeGroup nd in nodegroup.NodeGroups.Cast<INodeGroup>())
                {
                    EctdNodeGroup entityNodeGroup1 = ReadMetaDataNodeGroup(nd);
                    // Only metadata groups are expanded, and only three levels below the child
                    // (nd1, nd2, nd3). Anything deeper is not read.
                    if (nd.Template?.Category.ToUpper() == METADATA)
                    {
                        entityNodeGroup1.NodeGroups = new List<EctdNodeGroup>();
                        foreach (INodeGroup nd1 in nd.NodeGroups.Cast<INodeGroup>())
                        {
                            EctdNodeGroup entityNodeGroup2 = ReadMetaDataNodeGroup(nd1);
                            entityNodeGroup2.NodeGroups = new List<EctdNodeGroup>();
                            foreach (INodeGroup nd2 in nd1.NodeGroups.Cast<INodeGroup>())
                            {
                                EctdNodeGroup entityNodeGroup3 = ReadMetaDataNodeGroup(nd2);
                                entityNodeGroup2.NodeGroups.Add(entityNodeGroup3);
                                entityNodeGroup3.NodeGroups = new List<EctdNodeGroup>();
                                foreach (INodeGroup nd3 in nd2.NodeGroups.Cast<INodeGroup>())
                                {
                                    EctdNodeGroup entityNodeGroup4 = ReadMetaDataNodeGroup(nd3);
                                    entityNodeGroup3.NodeGroups.Add(entityNodeGroup4);

                                }
                            }
                            entityNodeGroup1.NodeGroups.Add(entityNodeGroup2);
                        }
                        // For US region version 3.3 submissions, the metadata group also carries
                        // the primary submission's metadata node group and the application number.
                        if (nd.OwnerSubmission.Region == nameof(RegionCodeEnum.US) && nd.OwnerSubmission.RegionVersion == "3.3")
                        {
                            entityNodeGroup1.PrimarydNodeGroup = GetMetadataNodeGroupOfPrimarySubmission(nd);
                            entityNodeGroup1.Application = GetApplicationNumber(nodegroup.OwnerSubmission.Application);
                        }
                    }

                    // Every child group is added, whether or not it is a metadata group.
                    // Non-metadata children carry only what ReadMetaDataNodeGroup reads.
                    entityNodeGroup.NodeGroups.Add(entityNodeGroup1);
                }
                return entityNodeGroup;
            }
        }

        #endregion
    }
}
