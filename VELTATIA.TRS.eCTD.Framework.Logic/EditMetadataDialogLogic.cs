using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.eCTD.Framework.Logic
{
    /// <summary>
    /// Logic of the dialog that edits the metadata of a submission.
    /// </summary>
    public class EditMetadataDialogLogic
    {
        public EditMetadataDialogLogic()
        {
        }

        /// <summary>
        /// True when the settings ask for the warning and the metadata value of the node group is
        /// shared with the sequence before or after it (taken over from it, or taken over by it),
        /// so that a change here breaks what the two sequences had in common.
        /// </summary>
        public virtual bool isAllowShowWarningMessageWhenInheritMetadata(INodeGroup nodeGroup, string metadataName, ISubmission submission, bool showWarningFromSettings)
        {
            if (!showWarningFromSettings || nodeGroup == null || submission == null)
            {
                return false;
            }

            var value = (nodeGroup.Properties as MetaDataCollection)?.GetMetaDataValue(metadataName);
            if (value == null)
            {
                return false;
            }

            return HasSameMetadata(submission.Previous, nodeGroup.ParentTemplateNodeID, metadataName, value)
                || HasSameMetadata(submission.Next, nodeGroup.ParentTemplateNodeID, metadataName, value);
        }

        /// <summary>
        /// True when a node group of the template node in the regional part of the submission
        /// holds the metadata with that value.
        /// </summary>
        protected virtual bool HasSameMetadata(ISubmission submission, string templateNodeId, string metadataName, string value)
        {
            var nodeGroups = submission?.RegionalNodeGroup?.NodeGroups;
            if (nodeGroups == null)
            {
                return false;
            }

            return nodeGroups.Cast<INodeGroup>().Any(ng => ng.ParentTemplateNodeID == templateNodeId
                && (ng.Properties as MetaDataCollection)?.GetMetaDataValue(metadataName) == value);
        }
    }
}
