/*
 * A task record that can link to a dossier, submission, validation and RFI link, each through a
 * nullable key, with title, description, dates, priority, category and a free-text status. The
 * field-change and module-change lists are not initialised, so they stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public class TaskModel
    {
        public long TaskId { get; set; }

        public long? DossierKey { get; set; }

        public string SubmissionNumber { get; set; }

        public long? SubmissionKey { get; set; }

        public string DossierName { get; set; }

        public string DossierType { get; set; }

        public string ArchivePath { get; set; }

        public string ArchiveType { get; set; }

        public long? ValidationKey { get; set; }

        public string ValidationStatus { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Only CreatedDate is non-nullable; the due and modified dates may be absent.
        /// </summary>
        public DateTime? DueDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// People appear as nullable numeric keys; only creator, leader and delegator also have the
        /// display-name fields further down.
        /// </summary>
        public long? Creator { get; set; }

        public long? Leader { get; set; }

        public long? Delegator { get; set; }

        public TaskPriority? Priority { get; set; }

        public TaskCategory? Category { get; set; }

        public string Status { get; set; }

        public long? RfiLinkId { get; set; }

        public long? Escalator { get; set; }

        public bool AutoAssign { get; set; }

        public string CreatorName { get; set; }

        public string LeaderName { get; set; }

        public string DelegatorName { get; set; }

        public List<TaskFieldChangeModel> TaskChange { get; set; }

        public List<ModuleAssignmentChangeModel> ModuleChange { get; set; }
    }
}
