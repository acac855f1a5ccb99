/*
 * Declares an appendix item that carries seven descriptive strings plus a type, and also creates
 * and reads appendixes over node groups and submissions. Callers fill the strings through
 * Initialize or the setters, then pass an INodeGroup or ISubmission to the reading and creating
 * members. Because it extends IAppendix32AExtensionForXmlElement, every implementation must supply
 * that interface's members as well.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IAppendix32A : IAppendix32AExtensionForXmlElement
    {
        /// <summary>
        /// Parameters arrive in the same order as the matching properties below, so one call fills
        /// all seven.
        /// </summary>
        void Initialize(string product, string substance, string dosageForm, string dosageStrength, string manufacturer, string folderName, string productSuffixNumber);
        string[] TemplateNodeIds { get; }
        string Product { get; set; }
        string Substance { get; set; }
        string DosageForm { get; set; }
        string DosageStrength { get; set; }
        string Manufacturer { get; set; }
        string FolderName { get; set; }
        string ProductSuffixNumber { get; set; }
        string TypeICH { get; set; }
        bool IsNew32ATemplate();
        object Parent { get; }
        string GetFolderNameByHref(string href);
        IAppendix32A[] GetAppendixes(INodeGroup ichNodeGroup);
        void CreateAppendixMetadata(string title, INodeGroup IchNodeGroup);
        void CreateAppendix32AMetadata(IAppendix32A[] appendixes, INodeGroup ichNodeGroup);
        /// <summary>
        /// Same as the previous overload plus a user name.
        /// </summary>
        void CreateAppendix32AMetadata(IAppendix32A[] appendixes, INodeGroup ichNodeGroup, string userName);
        IFolderObject GetAppendixFolder(ISubmission submission, IFolderObject targetFolder, string appendixTitle);
        IAppendix32A CreateAppendix32A(MetaDataGroupAckInfo metaDataInfo, ISubmission submission);
        string BuildDefaultFolderName(string product, string substance, string dosageForm, string dosageStrength, string manufacturer);
        string GetTruncatedString(string title, int maxLength);
    }
}
