/*
 * One submission-list row combining dossier, archive, validation and review data with its tasks.
 * Each row holds SubmissionTaskModel entries, and both classes carry their own ModuleReviewers
 * list. TaskDetail groups related tasks, request-for-information links and per-sequence task lists
 * under one dossier and submission.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.SubmissionList;

public class SubmissionListItemModel
{
    public long DossierKey { get; set; }

    public string DossierName { get; set; }

    public string DossierType { get; set; }

    public string ArchivePath { get; set; }

    public ArchiveRepository ArchivedRepository { get; set; }

    public string SequenceId { get; set; }

    public string Region { get; set; }

    public string Type { get; set; }

    public string Validation { get; set; }

    /// <summary>
    /// Nullable, so a row with no validation run carries null here rather than 0.
    /// </summary>
    public long? ValidationKey { get; set; }

    public bool IsDelete { get; set; }

    public string ReviewStatus { get; set; }

    public string Leader { get; set; }

    /// <summary>
    /// Nullable; a row with no due date shows none instead of DateTime.MinValue.
    /// </summary>
    public DateTime? DisplayDueDate { get; set; }

    public string PriorityDisplay { get; set; }

    /// <summary>
    /// Initialised to an empty list, so a new row never has null here unless the setter assigns
    /// null.
    /// </summary>
    public List<string> ModuleReviewers { get; set; } = new();

    /// <summary>
    /// Also starts empty rather than null.
    /// </summary>
    public List<SubmissionTaskModel> Tasks { get; set; } = new();
}

public class SubmissionTaskModel
{
    public long TaskNumber { get; set; }

    public string Status { get; set; }

    public DateTime? DueDate { get; set; }

    public string Priority { get; set; }

    public string Leader { get; set; }

    public string DisplayId { get; set; }

    /// <summary>
    /// Indicator type, colour and tooltip are free strings with no allowed set defined in this
    /// class.
    /// </summary>
    public string IndicatorType { get; set; }

    public string IndicatorColor { get; set; }

    public string IndicatorTooltip { get; set; }

    public string TaskIconDisplay { get; set; }

    public List<string> ModuleReviewers { get; set; } = new();
}

public class TaskDetail
{
    public string DossierName { get; set; }

    public string SubmissionNumber { get; set; }

    public string TaskCreator { get; set; }

    public string UpdatedBy { get; set; }

    public DateTime CreatedDate { get; set; }

    public DateTime LastUpdated { get; set; }

    /// <summary>
    /// All three lists start empty, so a TaskDetail built without data still enumerates safely.
    /// </summary>
    public List<RelatedTaskModel> RelatedTasks { get; set; } = new();

    public List<TaskRfiLinkModel> RFILinks { get; set; } = new();

    public List<TaskListBySequence> TaskListBySequence { get; set; } = new();
}
