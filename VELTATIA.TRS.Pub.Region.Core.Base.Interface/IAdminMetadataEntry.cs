using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using System;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// Administrative metadata entry for a filing; it is both a metadata entry and an object
    /// identified by id.
    /// </summary>
    public interface IAdminMetadataEntry : Common.Core.Interface.IMetaDataEntry, IIdObject
    {

        /// <summary>
        /// Application Number of this Metadata Entry
        /// </summary>
        Int64 ApplicationNumber { get; set; }

        /// <summary>
        /// Applicaton Type of this Metadata Entry
        /// </summary>
        string ApplicationType { get; set; }
        /// <summary>
        /// Submission type is kept as free text rather than an enum, so values are not checked
        /// here.
        /// </summary>
        string SubmissionType { get; set; }

        string CompanyName { get; set; }

        /// <summary>
        /// Read and written as a DateTime; SubmissionDateFormat gives the format used when it is
        /// shown as text.
        /// </summary>
        DateTime SubmissionDate { get; set; }

        /// <summary>
        /// Read-only, so callers cannot change how the submission date is formatted.
        /// </summary>
        System.Globalization.DateTimeFormatInfo SubmissionDateFormat { get; }
    }
}
