/*
 * Column names for folder-node rows; TemplateNodeId here ends in a lowercase d, while
 * AlternateTitleColumn and FilterNodeColumn spell it TemplateNodeID, so the two strings do not
 * match where comparison is case-sensitive.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class  FolderObjectColumn
    {
        public const string FolderNodeKey = "FolderNodeKey";
        public const string NodeGroupKey = "NodeGroupKey";
        public const string SubmissionKey = "SubmissionKey";
        public const string TemplateNodeId = "TemplateNodeId";
        public const string Url = "Url";
        public const string FolderPath = "FolderPath";
        public const string FolderNodeStatus = "FolderNodeStatus";
        public const string IsPrimaryFolderNode = "IsPrimaryFolderNode";
        public const string IsDeleted = "IsDeleted";
    }
}
