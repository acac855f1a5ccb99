using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum JobQueueType
    {
        Clone,
        UsfdaSubmissionAssist,
        Validation,
        QuickReview,
        LifeCycle,
        Relationship,
        Compile,
        CompileBranch,
        CompileLeaf,
        Automation365,
        SectionValidation,
        Import,
        XMLExtract,
        JobVerification,
        PublishingAndVerifying,
        Publishing,
        PublishingPD,
        Export,
        ClusterManagement,
        All,
        Publication,
        PubStop,
        Undefined,
        Tracking,
        RenditionPDF,
        RenditionTable,
        LeafCompile,
        ValidationStandalone,
        ValidationViewer,
        SectionValidate,
        AutoBuildingSubmission,
        BrowserTOCGeneration,
        PublicationPublish,
        ImportSingle,
        RenderJob
    }
}
