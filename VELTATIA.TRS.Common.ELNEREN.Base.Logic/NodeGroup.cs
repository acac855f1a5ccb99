using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class NodeGroup : VELTATIA.TRS.Common.Core.Logic.NodeGroup
    {
        /// <summary>
        /// ELNEREN templates get one fixed root folder; all other types build their tree from the
        /// template XML.
        /// </summary>
        public override void BuildFolderTree()
        {
            this.RootFolder = this.FolderObjectInstance();

            // The comparison ignores case; a null DataModel falls through to the XML build.
            if (((IWCFObject<Data.Domain.EctdTemplate>)Template).DataModel?.Type.ToUpper() == "ELNEREN")
            {
                // Only a top-level ELNEREN template sets up its root; a child ELNEREN template keeps a
                // bare root with no group or flags.
                if (Template.ParentTemplateNodeID == string.Empty)
                {
                    this.RootFolder.NodeGroup = this;
                    this.RootFolder.Name = "Folder for Doc Contents";
                    this.RootFolder.TemplateNodeID = string.Empty;
                    // The root accepts plain leaves but no nested ELNEREN, custom folders or node
                    // extensions.
                    this.RootFolder.CanHaveLeaf = true;
                    this.RootFolder.CanHaveElneren = false;
                    this.RootFolder.CanHaveCustomFolder = false;
                    this.RootFolder.CanHaveNodeExtension = false;
                }
            }
            else
                this.BuildFolderTreeByTemplateXml();

        }
    }

}
