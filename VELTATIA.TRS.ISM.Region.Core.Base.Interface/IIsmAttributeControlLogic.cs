/*
 * Contract for the logic behind editing custom metadata. Pending edits sit in three lists,
 * addList, modList and delList, until Save is called. Helpers search the lists and prune the add
 * list, check grants and edit permission, and filter metadata.
 */
using System.Collections.Specialized;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Interface
{
    /// <summary>
    /// Pending custom metadata edits (added, changed, deleted) for one publication or submission.
    /// </summary>
    public interface IIsmAttributeControlLogic
    {
        string Property_Name { get; }

        string Property_Value { get; }

        StringCollection nodeGroups { get; set; }

        MetadataNameValueCollection delList { get; set; }

        MetadataNameValueCollection addList { get; set; }

        MetadataNameValueCollection modList { get; set; }

        /// <summary>
        /// curData is typed as object, so callers must cast it to whatever the implementation
        /// stores.
        /// </summary>
        object curData { get; set; }

        bool IsGranted(GrantedSubmissionCollection gSubms, IEctdSubmission subm);

        bool IsSubmissionNew(IEctdSubmission subm);

        bool Find(MetadataNameValueCollection namesValues, MetadataNameValue nameValue);

        EctdMetadata FindNodeGroupKey(EctdMetadataCollection list, long key);

        bool FilterEctdMetadata(IEctdMetadata metadata);

        bool HasEditPermission();

        void Save();

        bool FindFromAddList(MetadataNameValue nameValue);

        void RemoveFromAddList(MetadataNameValue mnv);
    }
}
