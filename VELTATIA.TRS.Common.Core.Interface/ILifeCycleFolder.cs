using System;
using System.Collections;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for ILifeCycleFolder.
    /// </summary>
    public interface ILifeCycleFolder : IFolderObject
    {
        /// <summary>
        /// Versions of the folder content across submissions.
        /// </summary>
        CollectionBase FolderVersions { get; }

        ISubmission CurrentSubmission { get; set; }

        /// <summary>
        /// Gets the first Leaf is a previous version of a document.
        /// </summary>
        /// <param name="leafObj">The leaf object.</param>
        /// <param name="subName"></param>
        /// <returns></returns>
        ILeafObject GetAncestor(ILeafObject leafObj, string subName);

        /// <summary>
        /// Gets the first Leaf is a previous version of a document.
        /// </summary>
        /// <param name="leafObj">The leaf object.</param>
        /// <returns></returns>
        ILeafObject GetFirstAncestor(ILeafObject leafObj);

        /// <summary>
        /// True when curLeaf is the latest version in its lifecycle.
        /// </summary>
        bool IsLeafCurrent(ILeafObject curLeaf);

        ArrayList GetDependentLeafs(ILeafObject leafObj);

        /// <summary>
        /// allowMultipleLeafs controls whether more than one leaf in the lifecycle is accepted.
        /// </summary>
        bool HasLifeCycleReplaceOrDelete(ISubmission selectedSubmission, ILeafObject leafObj, bool allowMultipleLeafs);

        bool CanAdded(IFolderObject target);

        /// <summary>
        /// All leaves sharing the given lifecycle origin.
        /// </summary>
        ArrayList GetLifeCycleLeafs(long lifeCycleOrigin);

        bool HasDeleteInLifeCycle(ILeafObject leaf);

        /// <summary>
        /// sort the Folder Content from original lifecycleOrigin
        /// </summary>
        void BuildSortOrder(bool immediateLeafOnly, ArrayList leaves, Hashtable lifeCycle, ISubmission submission);

        /// <summary>
        /// Leaf that deletes the lifecycle of the given origin.
        /// </summary>
        ILeafObject GetDeleteLeaf(long lifeCycleOrigin);

        bool HasSequence(int sequenceNumber, long lifeCycleOrigin);

        /// <summary>
        /// Factories set from outside, so the folder can create other lifecycle folders without
        /// knowing the concrete type.
        /// </summary>
        Func<ILifeCycleFolder> CreateLifeCycleFolderNoParam { set; get; }
        Func<IFolderObject, ILifeCycleFolder> CreateLifeCycleFolderWithParam { set; get; }

        /// <summary>
        /// Reloads the folder content.
        /// </summary>
        void Refresh();

        ILeafObject GetLifeCycledLeaf(ISubmission selectedSubmission, ILeafObject leafObj);

        ArrayList GetRelatedSequences(int sequenceNumber);

        ArrayList GetDependentSequences(int sequenceNumber);
    }
}
