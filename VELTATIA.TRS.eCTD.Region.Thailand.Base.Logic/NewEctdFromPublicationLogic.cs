/*
 * Decides whether a folder matches a publication node by comparing their parent names level by
 * level up both trees.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class NewEctdFromPublicationLogic : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.NewEctdFromPublicationLogic
    {
        public NewEctdFromPublicationLogic()
        {
        }

        /// <summary>
        /// Recurses while parent names agree, and returns true once either chain has no parent
        /// left; a mismatch at any level gives false. For eCTD submission folders, a node whose
        /// parent is named "TH" is compared as if that level were absent. So folder a/b matches
        /// node a/TH/b.
        /// </summary>
        public override bool IsValidFolder(IFolderObject folder, IPubNode node)
        {
            bool isValid = false;
            if (folder == null || node == null)
            {
                return false;
            }
            string folderParentFoldername = GetParentFolderName(folder);
            string nodeParentFoldername = GetParentPubNodeName(node);

            var pFolder = folder.ParentFolder;
            var pNode = node.ParentNode;

            if (folder.Module == VELTATIA.TRS.Common.Data.Interface.Enums.Modules.EctdSubmission)
            {
                if (StringHelper.Equals(nodeParentFoldername, "TH", true, true, true))
                {
                    pNode = node.ParentNode.ParentNode;
                    nodeParentFoldername = GetParentPubNodeName(node.ParentNode);
                }
            }

            if (StringHelper.Equals(folderParentFoldername, nodeParentFoldername, true, true, true))
            {
                if (folder.ParentFolder != null && node.ParentNode != null)
                {
                    isValid = IsValidFolder(pFolder, pNode);
                }
                else
                {
                    return true;
                }
            }

            return isValid;
        }
    }
}
