/*
 * Looks up review statuses in one dictionary keyed by path: a sequence such as 0001, a folder
 * after a #, and a leaf below it. WorkflowUtil.GetWorkflowStatus falls back from a node to the
 * nearest folder above it that has an entry. It never falls back to the sequence or across to
 * another sequence. CompileStatus merges the statuses of one node shown for two sequences.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The outline tree and the review report show a node's own review status, or, for a folder or
    /// leaf, the status of the nearest folder above it; a node shown once for several sequences
    /// combines their statuses.
    /// </summary>
    public class WorkflowStatusTests
    {
        /// <summary>
        /// Entries for the sequence, its m1 folder and one leaf in m1-2; m1-2 itself has no entry,
        /// which the leaf test relies on.
        /// </summary>
        private static Dictionary<string, WorkflowStatus> Statuses()
        {
            return new Dictionary<string, WorkflowStatus>
            {
                ["0001"] = new WorkflowStatus { Status = WorkflowStatusEnum.InReview },
                ["0001#m1"] = new WorkflowStatus { Status = WorkflowStatusEnum.Completed },
                ["0001#m1/m1-2/cover.pdf"] = new WorkflowStatus { Status = WorkflowStatusEnum.OnHold }
            };
        }

        [Fact]
        public void LeafHasItsOwnStatusOrTheNearestFolders()
        {
            var statuses = Statuses();

            Assert.Equal(WorkflowStatusEnum.OnHold,
                WorkflowUtil.GetWorkflowStatus("0001#m1/m1-2/cover.pdf", "eCTD", "0001", statuses, WorkflowType.Leaf, "0001#m1/m1-2").Status);
            // form.pdf has no entry and neither has its parent m1-2, so the walk up reaches m1 and
            // gives Completed, not the sequence's InReview.
            Assert.Equal(WorkflowStatusEnum.Completed,
                WorkflowUtil.GetWorkflowStatus("0001#m1/m1-2/form.pdf", "eCTD", "0001", statuses, WorkflowType.Leaf, "0001#m1/m1-2").Status);
        }

        [Fact]
        public void SequenceAndNodesOutsideAnyReviewedFolderDoNotInherit()
        {
            var statuses = Statuses();

            // Sequence 0002 has no entry and takes nothing from 0001, which is passed as its
            // parent.
            Assert.Equal(WorkflowStatus.NoWhereWorkflowStatus,
                WorkflowUtil.GetWorkflowStatus("0002", "eCTD", "0002", statuses, WorkflowType.Sequence, "0001").Status);
            // A document under m2 finds no entry for m2-3 or m2 and does not fall back to its
            // sequence's InReview.
            Assert.Equal(WorkflowStatus.NoWhereWorkflowStatus,
                WorkflowUtil.GetWorkflowStatus("0001#m2/m2-3/a.pdf", "eCTD", "0001", statuses, (int)WorkflowType.Document, "0001#m2/m2-3").Status);
        }

        [Fact]
        public void CombinedNodeIsCompletedOnlyWhenAllAre()
        {
            // Two finished statuses stay Completed; a finished status merged with one not started
            // becomes Active; NA gives way so that the other status stands whole.
            Assert.Equal(WorkflowStatusEnum.Completed, WorkflowUtil.CompileStatus(WorkflowStatusEnum.Completed, WorkflowStatusEnum.Complete));
            Assert.Equal(WorkflowStatusEnum.Active, WorkflowUtil.CompileStatus(WorkflowStatusEnum.Completed, WorkflowStatusEnum.NotStarted));
            Assert.Equal(WorkflowStatusEnum.InReview, WorkflowUtil.CompileStatus(WorkflowStatusEnum.NA, WorkflowStatusEnum.InReview));
        }
    }
}
