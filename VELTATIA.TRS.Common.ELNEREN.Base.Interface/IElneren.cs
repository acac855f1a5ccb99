/*
 * Declares the contract for an ELNEREN study object that extends IIdObject: its title and study
 * ID, categories, node group, study leaf and owning submission. It also covers loading from the
 * database, managing categories and document content, creating or finding instances, checking
 * study IDs and fetching templates. Submission has only a getter, while NodeGroup and StudyLeaf
 * can be replaced.
 */
using System.Collections;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IElneren : IIdObject
    {
        string ElnerenVersion { get; }
        string DefaultTitle { get; }
        bool IsDefaultTitleRequired { get; set; }
        bool IsByPassNamingConvention { get; set; }
        string Title { get; set; }
        string StudyID { get; set; }
        CollectionBase ElnerenCategories { get; set; }
        INodeGroup NodeGroup { get; set; }
        ISubmission Submission { get; }
        bool CanHaveLeaf { get; set; }
        bool CanHaveLink { get; set; }
        ILeafObject StudyLeaf { get; set; }
        ILeafObject CreateLeafObjectInstance();
        void Db2Object(INodeGroup root);
        bool AddCategory(string categoryName, string infoType, string categoryValue, IEctdTemplate template);
        void RemoveCategory(string categoryName, string categoryValue);
        void CloneCategories(IElneren elneren, IEctdTemplate template);
        ILeafObject AddDocContent(long referenceNodeKey, string contentTitle, string fileTagName, string siteID);
        /// <summary>
        /// Same as the four-argument form plus a syncLeafName flag; the IDmsRendition overload
        /// takes a rendition instead of a reference node key.
        /// </summary>
        ILeafObject AddDocContent(long referenceNodeKey, string contentTitle, string fileTagName, string siteID, bool syncLeafName);
        ILeafObject AddDocContent(IDmsRendition dmsRendition, string contentTitle, string fileTagName, string siteID);
        void UpdateDocContent(ILeafObject leaf, string name, string fileTagName, string siteID);
        void RemoveDocContent(ILeafObject leaf);
        bool HasDocContent(ILeafObject referenceLeaf);
        IElneren CreateElneren(IFolderObject parent, string templateVersion);
        /// <summary>
        /// Besides the new object, returns the keys of the created node group and folder node
        /// through out parameters; copyElneren supplies a source, and sortOrder is -1 when omitted.
        /// </summary>
        IElneren CreateElneren(IFolderObject parent, string templateVersion, IElneren copyElneren, out long elnerenNodeGroupKey, out long folderNodeKey, double sortOrder = -1);
        IElneren GetElneren(ILeafObject leaf);
        /// <summary>
        /// The overloads check a study ID within a folder, an application or a submission.
        /// </summary>
        bool StudyIDExists(IFolderObject targetFolder, string studyID);
        bool StudyIDExists(IEctdApplication app, string studyID);
        bool StudyIDExists(ISubmission sub, string studyID);
        string ResolveFolderMapping(IElneren elneren, string fileTag, string siteID);
        IEctdTemplate GetElnerenTemplate();
        IEctdTemplate GetElnerenTemplateByParentTemplateNode(string parentTemplateNodeId);
    }
}
