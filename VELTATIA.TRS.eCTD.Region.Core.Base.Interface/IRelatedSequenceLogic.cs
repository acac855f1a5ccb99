/*
 * Declares operations on related sequences of an ISubmission: finding, describing, adding and
 * removing them in an INodeGroup tree, saving metadata, and checking submission mode. Only
 * CheckSubmissionMode is asynchronous; it returns name-value items. Sequence numbers are strings
 * when adding or removing, but an int in CheckAddNewRelatedSequence.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IRelatedSequenceLogic
    {
        bool IsRegionHasRequiredRelatedSequence();
        ISubmission GetFirstRelatedSubmission(ISubmission submission);
        void AddRelatedSequenceNodeGroup(string relatedSequenceNumber, INodeGroup parentNodeGroup, ISubmission submission);
        string GetSubmissionDescription(string sequence, ISubmission submission);
        string GetSubmissionDescription(ISubmission sub);
        string GetSubmissionDescription(ISubmission sub, string templateNodeId, string metaDataName);
        /// <summary>
        /// Gives the metadata name first and the template node ID second, which is the reverse of
        /// the argument order of the three-argument GetSubmissionDescription overload.
        /// </summary>
        void GetParentTemplateNodeIdAndMetadataName(out string strMetaDataName, out string templateNodeId);
        void RemoveRelatedSequenceNodeGroup(string relatedSequenceNumber, ISubmission submission);
        /// <summary>
        /// Returns the node group it finds, and also sets the found flag through the out parameter.
        /// </summary>
        INodeGroup GetParentNodeGroup(DescriptiveObject item, INodeGroup ngRoot, out bool found);
        void SaveMetadata(INodeGroup adminNodeGroup, ISubmission sub, IMetaData md, string mdName, string mdValue, long order);
        Task<IEnumerable<INameValueItem>> CheckSubmissionMode(ISubmission relatedSubmission, ISubmission firstSubmission);
        bool IsSubmissionModeEnabled(ISubmission relatedSubmission);
        bool CheckAddNewRelatedSequence(ISubmission relatedSubmission, int sequenceNumber);
    }
}
