namespace VELTATIA.TRS.Job.Interface.Enums
{
    /// <summary>
    /// Kind of job in the job queue; All selects every kind in queries.
    /// </summary>
    public enum JobQueueType
    {
        Undefined = 0,
        All,
        Import,
        ImportSingle,
        Export,
        Clone,
        CloneSubmission,
        Compile,
        CompileLeaf,
        CompileBranch,
        LeafCompile,
        Validation,
        ValidationStandalone,
        ValidationViewer,
        RegionValidation,
        SectionValidate,
        SectionValidation,
        Publication,
        PublicationPublish,
        PubStop,
        Publishing,
        PublishingPD,
        PublishingAndVerifying,
        JobVerification,
        XMLExtract,
        ClusterManagement,
        LifeCycle,
        Relationship,
        Tracking,
        QuickReview,
        RenderJob,
        RenditionPDF,
        RenditionTable,
        BrowserTOCGeneration,
        UsfdaSubmissionAssist,
        AutoBuildingSubmission,
        AUTOMATION,
        AUTOMATION_EXPORT_CONFIG,
        Automation365,
        PDMXAutomation,
        API,
        API_EXPORT_CONFIG,
        API_EXPORT_CONFIG_BACKGROUND
    }
}
