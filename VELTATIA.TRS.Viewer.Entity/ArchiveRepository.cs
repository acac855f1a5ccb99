/*
 * Describes one configured document archive as a WCF data contract. Enterprise Library validation
 * attributes reject a missing or empty name or path and a searching level outside 1 to 9. A static
 * ALL entry stands in for every archive at once.
 */
using System.Runtime.Serialization;
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    [DataContract]
    public class ArchiveRepository
    {
        /// <summary>
        /// Builds a new instance on every read, so a caller that changes it affects no other
        /// caller. The entry has key 0 and the name ALL and is not read from any store.
        /// </summary>
        public static ArchiveRepository ALL
        {
            get
            {
                var archiveRepository = new ArchiveRepository();
                archiveRepository.Key = 0;
                archiveRepository.ArchiveName = "ALL";
                return archiveRepository;
            }
        }
        [DataMember]
        public int Key { get; set; }
        /// <summary>
        /// Both validators on the name share one message: null fails the not-null check, and an
        /// empty string fails the minimum length of 1.
        /// </summary>
        [DataMember]
        [NotNullValidator(MessageTemplate = "Documentum.ArchiveName.RequiredFieldMsg")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "Documentum.ArchiveName.RequiredFieldMsg")]
        public string ArchiveName { get; set; }
       
        /// <summary>
        /// Configured Archive Type, e.g. "File System" or "Documentum"
        /// </summary>
        [DataMember]
        public string ArchiveType { get; set; }
        /// <summary>
        /// Same rule as the name: null or an empty string fails, both with the path message.
        /// </summary>
        [DataMember]
        [NotNullValidator(MessageTemplate = "Documentum.ArchivePath.RequiredFieldMsg")]
        [StringLengthValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "Documentum.ArchivePath.RequiredFieldMsg")]
        public string ArchivePath { get; set; }
        [DataMember]
        public string ImageUrl { get; set; }
        /// <summary>
        /// Valid values run from 1 to 9 with both ends included, so 0 and 10 fail with the range
        /// message.
        /// </summary>
        [DataMember]
        [NotNullValidator(MessageTemplate = "Documentum.SearchingLevel.RequiredFieldMsg")]
        [RangeValidator(1, RangeBoundaryType.Inclusive, 9, RangeBoundaryType.Inclusive, MessageTemplate = "Documentum.SearchingLevel.RangeMsg")]
        public int SearchingLevel { get; set; }
        [DataMember]
        public bool? NonHierarchyStructure { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }
        [DataMember]
        public int? Status { get; set; }
        [DataMember]
        public bool IsForTMF { get; set; }

        [DataMember]
        public bool AutoValidation { get; set; }

        [DataMember]
        public int? ExportXMLReportType { get; set; }

        [DataMember]
        public DateTime? ValidateFromDate { get; set; }

        [DataMember]
        public bool IsSupported { get; set; }
        [DataMember]
        public DateTime? LastModifyDate { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer leaves it out, and a
        /// deserialized copy has it null.
        /// </summary>
        public string UpdatingBy { get; set; }
    }
}
