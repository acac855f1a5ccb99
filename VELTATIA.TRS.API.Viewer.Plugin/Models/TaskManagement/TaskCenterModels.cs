/*
 * Data shapes for viewing and saving one task. TaskItemDto is the root: it holds modules, each
 * module holds reviewer assignments, and each assignment holds attachments. History entries can
 * point back to an assignment through AssignmentId. SaveTaskInformationRequest sends a TaskItemDto
 * in, and TaskInformationResponse returns it with a TaskRoleContextDto describing the current
 * user's roles. TaskHistoryChangeDto records field-level old and new values, split into task-level
 * and per-module changes.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.TaskManagement;

public class TaskDetailsDto
{
    public string DossierId { get; set; }

    public string SequenceId { get; set; }

    public string TaskCreator { get; set; }

    public DateTime? CreatedDate { get; set; }

    public DateTime? LastUpdatedDate { get; set; }

    public string LastUpdatedBy { get; set; }
}

public class TaskAttachmentDto
{
    public long AttachmentId { get; set; }

    public string FileName { get; set; }

    public string FileExtension { get; set; }

    /// <summary>
    /// Nullable, so an unknown size is null rather than 0.
    /// </summary>
    public long? FileSize { get; set; }

    /// <summary>
    /// Carries the whole file as a Base64 string, which takes four characters for every three
    /// bytes. For example, a 3,000-byte file becomes 4,000 characters.
    /// </summary>
    public string ContentBase64 { get; set; }
}

public class TaskAssignmentDto
{
    public long AssignmentId { get; set; }

    public int ModuleNumber { get; set; }

    public string Reviewer { get; set; }

    public long? ReviewerId { get; set; }

    public DateTime? DueDate { get; set; }

    public string Priority { get; set; }

    public string Status { get; set; }

    public string Comment { get; set; }

    /// <summary>
    /// A string key kept alongside the numeric AssignmentId; this class sets no rule linking the
    /// two.
    /// </summary>
    public string ClientKey { get; set; }

    /// <summary>
    /// Starts empty, so an assignment with no files serialises as an empty list rather than null.
    /// </summary>
    public List<TaskAttachmentDto> Attachments { get; set; } = new();
}

public class TaskModuleDto
{
    public int ModuleNumber { get; set; }

    public List<TaskAssignmentDto> Assignments { get; set; } = new();
}

public class RelatedTaskDto
{
    public long Id { get; set; }

    public string Title { get; set; }
}

public class HistoryEntryDto
{
    public long Id { get; set; }

    public string Action { get; set; }

    public string User { get; set; }

    public DateTime? Timestamp { get; set; }

    /// <summary>
    /// Nullable: null marks a task-level entry, while a value ties the entry to one
    /// TaskAssignmentDto.
    /// </summary>
    public long? AssignmentId { get; set; }
}

/// <summary>
/// Most keys and dates are nullable so that a task not yet saved, or with no linked dossier,
/// submission, leader or delegator, can be sent with nulls.
/// </summary>
public class TaskItemDto
{
    public long Id { get; set; }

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

    public string Status { get; set; }

    public string Category { get; set; }

    public string Leader { get; set; }

    public long? LeaderId { get; set; }

    public long? TaskOwnerId { get; set; }

    public string Delegator { get; set; }

    public long? DelegatorId { get; set; }

    public DateTime? CreatedDate { get; set; }

    public DateTime? ModifiedDate { get; set; }

    public DateTime? DueDate { get; set; }

    public string Priority { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Not initialised, unlike the lists below, so it stays null unless set.
    /// </summary>
    public TaskDetailsDto Details { get; set; }

    public long? RfiLinkId { get; set; }

    public long? Escalator { get; set; }

    public List<TaskModuleDto> Modules { get; set; } = new();

    public List<RelatedTaskModel> RelatedTasks { get; set; } = new();

    public List<HistoryEntryDto> History { get; set; } = new();

    public List<TaskRfiLinkModel> RfiLinks { get; set; } = new();

    /// <summary>
    /// Also not initialised; null means no change record was supplied.
    /// </summary>
    public TaskHistoryChangeDto ChangeHistory { get; set; }
}

/// <summary>
/// Independent flags for the current user. Nothing in this class derives CanEditTask from the other
/// four.
/// </summary>
public class TaskRoleContextDto
{
    public long CurrentUserId { get; set; }

    public string CurrentUserName { get; set; }

    public bool IsTaskOwner { get; set; }

    public bool IsLeader { get; set; }

    public bool IsDelegator { get; set; }

    public bool IsModuleReviewer { get; set; }

    public bool CanEditTask { get; set; }
}

public class SaveTaskInformationRequest
{
    public TaskItemDto Task { get; set; }
}

public class SaveTaskInformationResponse
{
    public bool Success { get; set; }

    public long TaskId { get; set; }

    public string Message { get; set; }
}

public class TaskInformationResponse
{
    public TaskItemDto Task { get; set; }

    public TaskRoleContextDto RoleContext { get; set; }
}

public class TaskValidationStatusResponse
{
    public long? DossierKey { get; set; }

    public string SubmissionNumber { get; set; }

    public string DossierName { get; set; }

    public string ValidationStatus { get; set; }

    public long? ValidationKey { get; set; }

    /// <summary>
    /// Fully qualified because this file imports only the TaskManagement entity namespace.
    /// </summary>
    public VELTATIA.TRS.Viewer.Entity.DossierView.ArchiveRepository ArchivedRepository { get; set; }
}

public class TaskUserOptionDto
{
    public long Id { get; set; }

    public string Name { get; set; }
}

public class TaskFieldChangeDto
{
    public string Field { get; set; }

    public string OldValue { get; set; }

    public string NewValue { get; set; }
}

public class ModuleAssignmentChangeDto
{
    public int ModuleNumber { get; set; }

    /// <summary>
    /// An int position within the module's reviewers, not a user id.
    /// </summary>
    public int ReviewerIndex { get; set; }

    public List<TaskFieldChangeDto> Changes { get; set; } = new();
}

public class TaskHistoryChangeDto
{
    public List<TaskFieldChangeDto> TaskChanges { get; set; } = new();

    public List<ModuleAssignmentChangeDto> ModuleChanges { get; set; } = new();
}
