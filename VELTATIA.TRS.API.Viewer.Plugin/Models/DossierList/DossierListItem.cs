using System;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierList;

/// <summary>
/// A row of the dossier list; LastCachingDate is already in the user's time zone.
/// </summary>
public class DossierListItem
{
    public long Id { get; set; }

    public string Name { get; set; }

    public string DossierType { get; set; }

    public string SubType { get; set; }

    public string Region { get; set; }

    public string RepositoryOrConnectionName { get; set; }

    public string RelativePath { get; set; }

    public Repository Repository { get; set; }

    public int SequenceCount { get; set; }

    public bool IsFavorite { get; set; }

    public bool HasCorrespondence { get; set; }

    public DateTime? LastCachingDate { get; set; }

    public WorkflowStatusEnum WorkflowStatus { get; set; }

    public bool ValidationStatus { get; set; }

    public bool IsEnableDownload { get; set; }

    public IchMetadata IchMetadata { get; set; }

    public bool IsLoadedIchData { get; set; }

    public bool IsMixedDossier { get; set; }
}
