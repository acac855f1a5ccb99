/*
 * Declares a substance item with name, manufacturer, folder name, template alias, type and a free
 * Tag object. Its members list substances under a root node group, create them under a node group,
 * and create or find drug substance folders in a submission.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface ISubstance
    {
        string[] TemplateNodeIds { get; }
        string Name { get; }
        string Manufacturer { get; }
        string FolderName { get; }
        string TemplateAlias { get; }
        object Tag { get; set; }
        string TypeICH { get; set; }
        /// <summary>
        /// Name, Manufacturer, FolderName and TemplateAlias are get-only here, so through this
        /// interface Initialize is the only way to set them.
        /// </summary>
        void Initialize(string name, string manufacturer, string folderName, string templateAlias);
        bool IsValid { get; }
        string GetFolderNameByHref(string href);
        ISubstance[] GetListSubstances(INodeGroup rootNodeGroup);
        void CreateSubstances(ISubstance[] substances, INodeGroup ichNodeGroup);
        void CreateSubstances(ISubstance[] substances, INodeGroup ichNodeGroup, string userName);
        void CreateDrugSubstance(string substanceTitle, ISubmission submission);
        IFolderObject GetDrugSubstanceFolder(ISubmission submission, IFolderObject targetFolder, string substanceTitle);
        ISubstance CreateSubstance(MetaDataGroupAckInfo metaDataInfo, ISubmission submission);
    }
}
