/*
 * Carries the settings ICreation takes to create a submission: the owning application, sequence
 * number, date, status, regional and ICH templates, copy and output folders, rendition type and
 * the submissions it inherits from.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ICreateSubmissionInfo
    {
        bool EnableToInheritIch { get; set; }
        IApplication Application { get; set; }
        int SequenceNumber { get; set; }
        string DefaultCopyFolder { get; set; }
        string DefaultOutputFolder { get; set; }
        long Status { get; set; }
        DateTime SubmissionDate { get; set; }
        IEctdTemplate RegionalTemplate { get; set; }
        IEctdTemplate ICHTemplate { get; set; }
        /// <summary>
        /// As an array property it may hold null or zero elements, so code that reads it has to
        /// handle both.
        /// </summary>
        ISubmission[] InheritingSubmissions { get; set; }
        bool CopyExistingVirtualLinks { get; set; }
        string Description { get; set; }
        RenditionType RenditionType { get; set; }
        long IsDetached { get; set; }
    }
}
