/*
 * Row model for managing sequences. It is built from an ISubmission either with full permission
 * and status fields or with only ID, name and detached state.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class SequenceManagementModel
    {
		public long ID { get; set; }
		public string Sequence { get; set; }
		public bool IsDetached { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsChanged { get; set; }
        public bool CanDelete { get; set; }
        public bool CanAttachDetach { get; set; }
        public long Status { get; set; }
        public DateTime DeletedDate { get; set; }
        public bool IsIgnoreOpenRelatedSequence { get; set; }
        public bool CanChangeStatus { get; set; }
        /// <summary>
        /// Returns a new object and never reads or changes the instance it is called on. IsDetached
        /// and IsDeleted are true only when the submission's value is exactly 1, so 2 counts as
        /// false. IsChanged always starts false.
        /// </summary>
        public SequenceManagementModel Data2Model(ISubmission sub, bool canDelete, bool canAttachDetach, bool canChangeStatus, bool isIgnoreOpenRelatedSequence = false)
        {
			return new SequenceManagementModel
            {
				ID = sub.ID,
				Sequence = sub.Name,
				IsDetached = sub.IsDetached == 1L,
                IsDeleted = sub.IsDeleted == 1,
                IsChanged = false,
                CanDelete = canDelete,
                CanAttachDetach = canAttachDetach,
                Status = sub.Status,
                DeletedDate = sub.DeletedDate,
                IsIgnoreOpenRelatedSequence = isIgnoreOpenRelatedSequence,
                CanChangeStatus = canChangeStatus
            };
        }
        /// <summary>
        /// Fills only ID, Sequence and IsDetached. Every other flag stays false, Status stays 0 and
        /// DeletedDate stays DateTime.MinValue.
        /// </summary>
        public SequenceManagementModel Data2Model(ISubmission sub)
        {
			return new SequenceManagementModel
            {
				ID = sub.ID,
				Sequence = sub.Name,
				IsDetached = sub.IsDetached == 1L,
            };
        }
    }
}
