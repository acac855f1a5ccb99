using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Outcome of applying the sequence management changes to one sequence, with the messages of
    /// what failed.
    /// </summary>
    public class ApplySequenceManagementModel
    {
        public long ID { get; set; }
        public string Sequence { get; set; }
        public bool TriggerResult { get; set; }
        public List<string> DetailErrorMessages { get; set; }

        /// <summary>
        /// Instance method that ignores this object's own state and always returns a new model; a
        /// null message list gives an empty one.
        /// </summary>
        public ApplySequenceManagementModel Data2Model(SequenceManagementModel subManage, bool triggerResult, ArrayList detailErrorMessages)
        {
            return new ApplySequenceManagementModel
            {
                ID = subManage.ID,
                Sequence = subManage.Sequence,
                TriggerResult = triggerResult,
                DetailErrorMessages = detailErrorMessages?.Cast<object>().Select(m => m?.ToString()).ToList() ?? new List<string>()
            };
        }
    }
}
