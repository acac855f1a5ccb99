/*
 * Computes list sort keys for metadata items and finds their owners. Name-based keys place
 * explorer fields (0–5, others 99) ahead of detail-pane fields (101–105, others 199). For a
 * submission metadata pair, the metadata row's template type picks either the ICH package for the
 * submission's ICH version or the region package for its region and version. That package's
 * comparer then supplies a base value and adjusts it by metadata name. This class's own
 * overridable defaults return 9000 and leave the base value unchanged.
 */
using System;
using VELTATIA.TRS.Common.Package.Interface;

using DomainIntf = VELTATIA.TRS.Common.Region.Core.Base.Interface;
using DomainLogic = VELTATIA.TRS.Common.Region.Core.Base.Logic;
using ISMIntf = VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using IchPackageIntf = VELTATIA.TRS.Common.ICH.Package.Interface;
using RegionPackageIntf = VELTATIA.TRS.Common.Region.Core.Package.Interface;

using VELTATIA.TRS.ISM.ICH.Base.Interface;
using Unity;

namespace VELTATIA.TRS.ISM.Region.Core.Base.Logic
{
    public class ListViewItemComparerLogic : VELTATIA.TRS.ISM.Region.Core.Base.Interface.IListViewItemComparerLogic
    {
        /// <summary>
        /// Cached template service, created on first access through the EctdTemplateService
        /// property.
        /// </summary>
        private DomainLogic.ISMEctdTemplate _ectdTemplateService;
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }
        [Dependency]
        public Func<DomainLogic.ISMEctdTemplate> GetEctdTemplateService { get; set; }
        /// <summary>
        /// Creates the service once and reuses it after that. It stays null when no factory was
        /// injected.
        /// </summary>
        protected DomainLogic.ISMEctdTemplate EctdTemplateService
        {
            get
            {
                if (this._ectdTemplateService == null && GetEctdTemplateService != null)
                {
                    this._ectdTemplateService = GetEctdTemplateService();
                }
                return this._ectdTemplateService;
            }
        }
        #region Constructors

        #endregion Constructors

        #region SortMetadataNameValueCollection
        /// <summary>
        /// Fixed keys by field name within each view. An explorer field such as "Region" gets 4,
        /// and any unlisted explorer field gets 99, which still sorts before every detail-pane key.
        /// </summary>
        public int SortValue(DomainIntf.IMetadataNameValue item)
        {
            bool explorerUse = item.MetadataName.ExplorerUse.Value;
            if (explorerUse) // in explorer view
            {
                switch (item.MetadataName.Name)
                {

                    case "Therapeutic Area": return 0;
                    case "Product Type": return 1;
                    case "Drug Product": return 2;
                    case "Application Format": return 3;
                    case "Region": return 4;
                    case "Country Name": return 5;
                    default: return 99;
                }
            }
            else // in detail pane
            {
                switch (item.MetadataName.Name)
                {
                    case "Agency": return 101;
                    case "Agency Center": return 102;
                    case "License": return 103;
                    case "Submission Status": return 104;
                    case "Approval Status": return 105;
                    default: return 199;
                }
            }
        }
        /// <summary>
        /// Parses the metadata row into a template only to read its Type. "ICH" sends the lookup to
        /// the ICH package, and any other type sends it to the region package. The result is that
        /// package comparer's parameterless SortBaseValue.
        /// </summary>
        public int SortBaseValue(VELTATIA.TRS.ISM.Region.Core.Base.Interface.IEctdSubmMetadata item)
        {
            var template = this.EctdTemplateService.CreateTemplate();
            template.DataModel = template.Data2Object(item.Metadata.DataRow);
            if (template.DataModel.Type == "ICH")
            {
                var mef = this.TrsApplication.Value.FindIchMefPackage(item.Subm.ICHVersion) as IchPackageIntf.IClientMefPackage;
                var listViewItemComparerLogic = mef.IsmListViewItemComparerLogic;
                return listViewItemComparerLogic.SortBaseValue();
            }
            else
            {
                var mef = this.TrsApplication.Value.FindRegionMefPackage(item.Subm.Region, item.Subm.Version) as RegionPackageIntf.IClientMefPackage;
                var listViewItemComparerLogic = mef.IsmListViewItemComparerLogic;
                return listViewItemComparerLogic.SortBaseValue();
            }
        }
        /// <summary>
        /// Default base value; package comparers that do not override it return 9000.
        /// </summary>
        public virtual int SortBaseValue() {  return 9000; }

        public int SortValue(VELTATIA.TRS.ISM.Region.Core.Base.Interface.IEctdSubmMetadata item)
        {
            var template = this.EctdTemplateService.CreateTemplate();

            // The result is stored in the template's data model, so the type check below reads
            // this item's metadata.
            template.DataModel = template.Data2Object(item.Metadata.DataRow);
            // Resolves the base value through the package chosen by the same type test, and hands
            // it to that package's name-based adjustment below.
            var baseValue = SortBaseValue(item);
            if (template.DataModel.Type == "ICH")
            {
                var mef = this.TrsApplication.Value.FindIchMefPackage(item.Subm.ICHVersion) as IchPackageIntf.IClientMefPackage;
                var listViewItemComparerLogic = mef.IsmListViewItemComparerLogic;
                return listViewItemComparerLogic.SortValue(item.Metadata.MetadataName, baseValue);
            }
            else
            {
                var mef = this.TrsApplication.Value.FindRegionMefPackage(item.Subm.Region, item.Subm.Version) as RegionPackageIntf.IClientMefPackage;
                var listViewItemComparerLogic = mef.IsmListViewItemComparerLogic;
                return listViewItemComparerLogic.SortValue(item.Metadata.MetadataName, baseValue);
            }
        }
        /// <summary>
        /// Default adjustment returns the base value unchanged, so with no overrides every item
        /// sorts at 9000.
        /// </summary>
        public virtual int SortValue(string metadataname, int baseValue) { return baseValue; }

        /// <summary>
        /// To handle Owners of Objects
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object GetOwner(object obj)
        {
            // IMetadataNameValue is tested first, so an object implementing both interfaces
            // returns its Owner. Any other type, or null, gives null.
            if (obj is DomainIntf.IMetadataNameValue)
            {
                return (obj as DomainIntf.IMetadataNameValue).Owner;
            }
            else if (obj is ISMIntf.IEctdSubmMetadata)
            {
                return (obj as ISMIntf.IEctdSubmMetadata).Subm;
            }
            return null;
        }
        #endregion SortMetadataNameValueCollection
    }
}
