/*
 * ICH set-up steps for a submission. Initialize prepares a submission, and ICH metadata can be
 * copied from another submission or updated from a publication. GetTargetFolder picks a folder
 * object from a title, short title, publication node, module number and a folder collection.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Base.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface ICreation
    {
        void Initialize(VELTATIA.TRS.Common.Core.Interface.ISubmission submission);
        void CloneICHMetadata(ISubmission srcSubmission, ISubmission destSubmission);
        void UpdateICHMetadataFromPublication(IPublication srcSubmission, ISubmission destSubmission);
        /// <summary>
        /// The folder candidates arrive as a non-generic CollectionBase, so elements must be cast.
        /// </summary>
        IFolderObject GetTargetFolder(ISubmission submission, string title, string shortTitle, IPubNode pubNode, int moduleNum, CollectionBase folders);
        string TypeICH { get; set; }
    }
}
