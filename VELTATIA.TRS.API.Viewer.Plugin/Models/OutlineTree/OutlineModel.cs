/*
 * Plain data classes for one dossier's outline view, with no logic beyond the OutlineModel
 * constructor. OutlineModel is the root: it holds a DossierModel, a ViewerTreeView tree and a
 * string-keyed ModulePrivilege map, plus a set of independent bool flags and messages.
 * DossierModel in turn holds SubmissionModel items. FindReferenceLeafModel, FindRerefenceDocResult
 * and DocumentReferenceEntity carry cross-dossier reference lookups with two page counters.
 * RefreshDossier wraps an OutlineModel with a Submission list and paging values.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.API.Viewer.Plugin.Business.OutlineTree;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;

/// <summary>
/// Only the OutlineModel constructor creates one of these, and it leaves every collection and
/// string here null.
/// </summary>
public class DossierModel
{
    public long DossierKey { get; set; }

    public string Name { get; set; }

    public string ArchiveType { get; set; }

    public string ArchivePath { get; set; }

    public bool HasCorrespondence { get; set; }

    public bool IsFavorite { get; set; }

    public string RelativePath { get; set; }

    public string DossierType { get; set; }

    public long TrsApplicationKey { get; set; }

    /// <summary>
    /// Not initialised, so a freshly built DossierModel has null here; readers must check before
    /// indexing. String keys use the default comparer, which is case-sensitive.
    /// </summary>
    public Dictionary<string, bool> ModulePrivileges { get; set; }

    /// <summary>
    /// Typed as IEnumerable, so it can hold a deferred query; if it does, each enumeration runs the
    /// query again.
    /// </summary>
    public IEnumerable<SubmissionModel> Submissions { get; set; }

    public bool IsEnableDownload { get; set; }

    public string ArchivedName { get; set; }

    public int RepositoryKey { get; set; }
}

public class SubmissionModel
{
    public string SubmissionNumber { get; set; }

    public string Description { get; set; }
    /// <summary>
    /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null. Nothing in this
    /// class derives LastCachedDateFormat from it, so the two are set separately.
    /// </summary>
    public DateTime LastCachedDate { get; set; }
    public string LastCachedDateFormat { get; set; }

    public long SubmissionKey { get; set; }

    public string ApplicationNumber { get; set; }

    public string IchVersion { get; set; }

    public string DossierType { get; set; }

    /// <summary>
    /// Defaults to 0 when never assigned, so 0 can't be told apart from "not set".
    /// </summary>
    public int ErrorCode { get; set; }

    public bool IsNonPrimarySubmisson { get; set; }
}

/// <summary>
/// Pairs the dossier being searched from with candidate dossiers and scanned leaf references. The
/// two page numbers record how far the dossier list and that dossier's submissions have been
/// walked.
/// </summary>
public class FindReferenceLeafModel
{
    public DossierReference CurrentDossier { get; set; }
    public List<DossierReference> ListDossier { get; set; }
    public List<DocumentReference> ListLeafScan { get; set; }
    public int PageDossier { get; set; }
    public int PageSubmissionOfDossier { get; set; }
}

public class DossierReference
{
    public long DossierKey { get; set; }
    public string DossierName { get; set; }
    public string ArchivedPath { get; set; }
}

/// <summary>
/// One flat row linking a source leaf in a given submission and sequence to the leaf it references,
/// with that target's dossier, sequence, title, href and extension. ScanStatus is an int whose
/// values are not defined in this class.
/// </summary>
public class DocumentReferenceEntity
{
    public string SourceLeafId { get; set; }
    public long SourceSubmissionId { get; set; }
    public string SourceSequenceNumber { get; set; }
    public string ReferenceLeafId { get; set; }
    public string ReferenceDossierName { get; set; }
    public string ReferenceSequenceNumber { get; set; }
    public string ReferenceTitle { get; set; }
    public string ReferenceXlinkHref { get; set; }
    public string CouCode { get; set; }
    public string ReferenceExtension { get; set; }
    public int ScanStatus { get; set; }
    public string ReferenceCOULeafId { get; set; }
}

/// <summary>
/// Same two page counters as FindReferenceLeafModel, returned with the references found so far.
/// </summary>
public class FindRerefenceDocResult
{
    public List<DocumentReference> DocReferenceList { get; set; }
    public int PageDossier { get; set; }
    public int PageSubmissionOfDossier { get; set; }
}

public class OutlineModel
{
    /// <summary>
    /// Creates these three objects so callers can fill Dossier, Tree and ModulePrivilegeBySequence
    /// straight away without null checks. All other reference fields start null and all flags start
    /// false.
    /// </summary>
    public OutlineModel()
    {
        this.Dossier = new DossierModel();
        this.Tree = new ViewerTreeView();
        this.ModulePrivilegeBySequence = new Dictionary<string, ModulePrivilege>();
    }

    public int DossierStage { get; set; }

    public long DossierKey { get; set; }

    public string DossierName { get; set; }

    public string SelectedSub { get; set; }

    public string Region { get; set; }

    /// <summary>
    /// A count, not a flag; it starts at 0.
    /// </summary>
    public int NumberDossierNameMatch { get; set; }

    public string ErrorMessage { get; set; }

    public bool CanAccessDossier { get; set; }

    public bool CanGetDossier { get; set; }

    public bool IsSupportedDossier { get; set; }

    public bool IsValidInput { get; set; }

    public bool IsDmsTypeSupport { get; set; }

    public bool IsNonEctdDossier { get; set; }

    public bool IsEctdDossier { get; set; }

    public bool CanAccessVolume { get; set; }

    public bool CanAccessDossierLocation { get; set; }

    public bool IsDossierCached { get; set; }

    public bool CanAccessToSubmissions { get; set; }

    public bool IsContainsUnSupportDtd { get; set; }

    public bool IsContainsNPSubNotCached { get; set; }

    public bool IsDossierDuplicateNPSub { get; set; }

    public bool IsNonhieStructure { get; set; }

    public bool IsNotHasPrivilegesOnSequence { get; set; }

    public bool isSupportRegion { get; set; }
    public bool IsInProgress { get; set; }

    public DossierModel Dossier { get; set; }

    public ViewerTreeView Tree { get; set; }

    public string ListRelatedSequence { get; set; }

    /// <summary>
    /// String keys use the default ordinal, case-sensitive comparer, so two keys differing only by
    /// case are stored as separate entries. The setter can still replace the map with null.
    /// </summary>
    public Dictionary<string, ModulePrivilege> ModulePrivilegeBySequence { get; set; }

    public string DossierType { get; set; }

    public bool IsShowGroupSubmissionMenu { get; set; }

    public bool IsNotMappingToCacheLocationDms { get; set; }

    public bool IsSupportEAEUFileName { get; set; }

    public bool IsMixedDossier { get; set; }
}

public class ViewGroupSubmissonData
{
    public string Sequence { get; set; }

    public string  GroupSubmission { get; set; }

    public string AdditionalInformation { get; set; }

    public string Type { get; set; }
}

public class RequestViewGroupSubmissionModel
{
    public long DossierKey { get; set; }

    public string DossierType { get; set; }
}

public class DownloadSubmission
{
    public string DossierName { get; set; }

    public string SequenceNumber { get; set; }

    public string Path { get; set; }

    public string ObjectType { get; set; }

    public string InitialID { get; set; }

    public string Driver { get; set; }

    public string Volume { get; set; }
}

/// <summary>
/// Carries the current page and the next page as separate values, so the next page is not inferred
/// as PageIndex + 1 here.
/// </summary>
public class RefreshDossier
{
    public OutlineModel Outline { get; set; }

    public List<Submission> IsDeleted { get; set; }

    public int PageSize { get; set; }

    public int PageIndex { get; set; }

    public int NextPageIndex { get; set; }
}
