/*
 * Lists kinds of agent process and job; members number from 0 in declared order, so ProcessFailed
 * is the default of an unset field and inserting a member renumbers those after it.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum AgentProcessType
    {
        ProcessFailed,
        AutoBuildingSubmission,
        DatabaseOperation,
        GenericAgent,
        PublishingService,
        ValidationService,
        XPService,
        PDService,
        ExportService,
        ClusterManagement,
        Compile,
        Import,
        Clone,
        Archive,
        Validation,
        AutoPublishing,
        Ectd4PdfValidation,
        Unknown,
        None,
        Validate,
        Export,
        CompileHtml,
        ExportList
    }
}
