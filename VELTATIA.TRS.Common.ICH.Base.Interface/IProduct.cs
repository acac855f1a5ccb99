/*
 * Describes a drug product in an ICH submission: its name, dosage form, strength, manufacturer,
 * substance, folder name and excipients, plus operations to list, create and find product node
 * groups and folders. Appendix32A relies on IsProduct, Initialize and FolderName when it matches
 * templates and fills in folder-name metadata.
 */
using System.Collections.Generic;
using System.Collections;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IProduct
    {
        object Tag { get; set; }
        string[] TemplateNodeIds { get; }
        string Name { get; }
        string DosageForm { get; }
        string DosageStrength { get; }
        string Manufacturer { get; }
        string Substance { get; }
        string FolderName { get; }
        bool IsValid { get; }
        string ProductSuffixNumber { get; set; }
        IExcipient[] Excipients { get; }
        string TypeICH { get; set; }
        /// <summary>
        /// Appendix32A calls this with a null substance and an empty excipient array, and passes
        /// its own folder name as the product folder name. The argument order differs from
        /// Appendix32A.Initialize.
        /// </summary>
        void Initialize(string name, string dosageForm, string dosageStrength, string manufacturer, string substance, string folderName, IExcipient[] excipients);
        bool DosageFormEquals(string form1, string strength1, string form2, string strength2);
        bool DosageFormEquals(string dosageForm, string form, string strength);
        void AddExcipients(IExcipient[] excipients);
        string GetFolderNameByHref(string href);
        IProduct[] GetListProducts(INodeGroup rootNodeGroup);
        void CreateProducts(IProduct[] products, INodeGroup ichNodeGroup);
        void CreateProducts(IProduct[] products, INodeGroup ichNodeGroup, string userName);
        void CreateDrugProduct(string productTitle, INodeGroup ichNodeGroup);
        Hashtable GetDrugProduct(string title);
        IFolderObject GetDrugProductFolder(ISubmission submission, IFolderObject targetFolder, string productTitle);
        /// <summary>
        /// The flags are in the order substance, dosage form, strength, product, manufacturer.
        /// Appendix32A calls this once with which of its own fields are set and once with which
        /// variables a template declares, and compares the two answers.
        /// </summary>
        bool IsProduct(bool substance, bool dosageForm, bool dosageStrength, bool product, bool manufacturer);
        IProduct CreateProduct(VELTATIA.TRS.Common.Integration.Core.Model.Product metaDataInfo, ISubmission submission);
        bool IsProductMetadata(MetaDataCollection metaCol, Hashtable ht);
        string GetProductFolderName(string product, string dosageForm, string dosageStrength);
        IEnumerable<IProduct> GetCachedProducts(INodeGroup rootNodeGroup);
        string BuildDefaultFolderName(string productName, string dosageForm, string dosageStrength, string manufacturer, INodeGroup rootNodeGroup);
    }
}
