namespace VELTATIA.TRS.Job.Interface.Enums
{
    /// <summary>
    /// Kind of job as the processing history stores it (a number per job record).
    /// WCFSynchronizeMetaData is the metadata synchronization that the WCF service runs outside the
    /// queue; its number lies past those of JobQueueType, so no queued job is taken for it.
    /// </summary>
    public enum JobType
    {
        Unknown = 0,
        Compilation,
        Import,
        Clone,
        Archive,
        Publish,
        PDFRendition,
        TOCGeneration,
        LeafCompile,
        ValidationStandalone,
        ValidationViewer,
        SectionValidate,
        AutoBuildingSubmission,
        AutoPublishing,
        PdfValidate,
        AutoBuildingSubmission365,
        WCFSynchronizeMetaData = 1000
    }
}
