using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base
{
   /// <summary>
   /// This class only holds data. Values are not validated, and SortOrder stays 0 when the node
   /// gives none.
   /// </summary>
   public class SpecialFolderDefinition : ISpecialFolderDefinition
    {
        /// <summary>
        /// The different attribute values specified here are directly
        /// mapped from the xml configuration node...
        /// Instead of inheriting the ISpecialFolderDefinition interface,
        /// the class might have just used the existing SpecialFolders interface...
        /// since a few of the properties are not available here...no harm in utilizing this class
        /// </summary>
        public string FolderName { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public int SortOrder { get; set; }
        public string Title { get; set; }


    }
}
