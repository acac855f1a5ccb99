namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// This holds the metadata key names for node extension groups. The members are virtual, so a
    /// subclass can change a key without changing the code that reads it.
    /// </summary>
    public class NodeExtensionVariable
    {
        /// <summary>
        /// Title
        /// </summary>
        public virtual string Title { get; } = "Title";

        /// <summary>
        /// FolderName
        /// </summary>
        public virtual string FolderName { get; } = "FolderName";

        public virtual string IsSubFolder { get; } = "IsSubFolder";
        /// <summary>
        /// LeafPath
        /// </summary>
        public virtual string LeafPath { get; } = "LeafPath";
        /// <summary>
        /// Level
        /// </summary>
        public virtual string Level { get; } = "Level";
        /// <summary>
        /// JPParam
        /// </summary>
        public virtual string JPParam { get; } = "JPParam";
        /// <summary>
        /// BlockTitle
        /// </summary>
        public virtual string BlockTitle { get; } = "BlockTitle";


    }


}
