using System;
using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    /// <summary>
    /// Admin-side model of an archive repository, checked by data annotations before it is turned
    /// into the entity. Name and path must hold 1–128 and 1–512 characters, SearchingLevel must lie
    /// in 1–9, and Status is nullable only so that Required can reject a missing value.
    /// </summary>
    public class ArchiveRepository
    {
        /// <summary>
        /// Private or unique key of table
        /// </summary>

        public int Key { get; set; }



        /// <summary>
        /// archive name
        /// </summary>

        [Required]
        [StringLength(128, MinimumLength = 1)]
        public string ArchiveName { get; set; }



        /// <summary>
        /// archive path
        /// </summary>

        [Required]
        [StringLength(512, MinimumLength = 1)]
        public string ArchivePath { get; set; }



        /// <summary>
        /// archive type
        /// </summary>

        [Required]
        public string ArchiveType { get; set; }



        /// <summary>
        /// searching level
        /// </summary>

        [Required]
        [Range(1, 9)]

        public int SearchingLevel { get; set; }



        /// <summary>
        /// non hierarchy structure
        /// </summary>

        public bool? NonHierarchyStructure { get; set; }



        /// <summary>
        /// status
        /// </summary>

        [Required]
        public int? Status { get; set; }



        /// <summary>
        /// Validate after imported
        /// </summary>

        [Required]
        public bool AutoValidation { get; set; }



        /// <summary>
        /// Validate From Date
        /// </summary>

        public DateTime? ValidateFromDate { get; set; }



        /// <summary>
        /// Export XML Report Type
        /// </summary>

        public int? ExportXMLReportType { get; set; }

        /// <summary>
        /// Copies every field one-to-one into a new entity instance without further checks, so
        /// validation must already have run. A field added here must also be added to this mapping
        /// or it is silently dropped.
        /// </summary>
        public VELTATIA.TRS.Viewer.Entity.DossierView.ArchiveRepository ToEntity()
        {
            return new VELTATIA.TRS.Viewer.Entity.DossierView.ArchiveRepository{
                Key = Key,
                ArchiveName = ArchiveName,
                ArchivePath = ArchivePath,
                ArchiveType = ArchiveType,
                SearchingLevel = SearchingLevel,
                NonHierarchyStructure = NonHierarchyStructure,
                Status = Status,
                AutoValidation = AutoValidation,
                ExportXMLReportType = ExportXMLReportType,
                ValidateFromDate = ValidateFromDate
            };
        }
    }
}
