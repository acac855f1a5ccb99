using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using log4net;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    public partial class ApplicationIntegrationBusiness : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ICacheManager cacheManager;

        #region Special nodes

        /// <summary>
        /// ICH folders whose content is listed per product, substance or study.
        /// </summary>
        private static readonly string[] _ichSpecialNodes =
        {
            ICH_M23P, ICH_M23S, ICH_M273, ICH_M32P, ICH_M32A1, ICH_M32A2, ICH_M32A3, ICH_M32P4, ICH_M32S, ICH_M535
        };

        /// <summary>
        /// EU module 1 folders that are specific to a country or language.
        /// </summary>
        private static readonly string[] _EuSpecialNodes =
        {
            EU_M1_0_COVER_SPECIFIC, EU_M1_2_FORM_SPECIFIC, EU_M1_3_1_SPC_LABEL_PL, EU_M1_3_2_MOCKUP_SPECIFIC,
            EU_M1_3_3_SPECIMEN_SPECIFIC, EU_M1_3_4_CONSULTATION_SPECIFIC, EU_M1_3_5_APPROVED_SPECIFIC,
            EU_M1_RESPONSES_SPECIFIC, EU_M1_ADDITIONAL_SPECIFIC
        };

        /// <summary>
        /// The EU 1.x regional versions also have the product information (PIM) folder.
        /// </summary>
        private static readonly string[] _Eu1xSpecialNodes = _EuSpecialNodes.Concat(new[] { EU_M1_3_1_PIM }).ToArray();

        private static readonly string[] _GcSpecialNodes =
        {
            GC_M1_COVER_SPECIFIC, GC_M1_FORM_SPECIFIC, GC_M1_3_1_SPC, GC_M1_3_2_LABEL, GC_M1_3_3_1_PIL, GC_M1_3_3_2_PIL,
            GC_M1_3_4_MOCKUP, GC_M1_3_5_SAMPLES, GC_M1_9_RESPONSES_SPECIFIC, GC_M1_ADDITIONAL_DATA_SPECIFIC
        };

        private static readonly string[] _JoSpecialNodes = { JO_M1_3_1_SPC, JO_M1_3_2_LABEL, JO_M1_3_3_PIL };

        private static readonly string[] _ChSpecialNodes = { CH_M1_GALENIC_FORM };

        /// <summary>
        /// US administrative and promotional material folders.
        /// </summary>
        private static readonly string[] _Us32SpecialNodes =
        {
            US_M1_ADMIN, US_ADMIN, US_ADMIN_APPLICATION, US_ADMIN_PRIMARY, US_ADMIN_SUBMISSION, US_ADMIN_FORM, US_FORM,
            US_M1_15, US_M1_15_2, US_M1_15_2_1_MATERIAL, M1_15_2_1_1, M1_15_2_1_2, M1_15_2_1_3, M1_15_2_1_4
        };

        #endregion

        /// <summary>
        /// The leaf's place in the tree as its parent folders' titles from the top down, separated by
        /// slashes (EAEU leaves show it as their section).
        /// </summary>
        private string BuildTreeParentFullPathByParentFolders(EctdLeafObject leafObject, List<EctdFolderObject> parentFolders)
        {
            if (parentFolders == null || parentFolders.Count == 0)
            {
                return string.Empty;
            }
            return string.Join("/", parentFolders.AsEnumerable().Reverse()
                .Select(folder => string.IsNullOrEmpty(folder.Title) ? folder.Name : folder.Title)
                .Where(title => !string.IsNullOrEmpty(title)));
        }

        /// <summary>
        /// Copies the EAEU document header the leaf carries into the leaf model; a leaf of a region
        /// without that logic, or without a header, keeps none.
        /// </summary>
        private void GetEAEULeafProperties(EctdLeafObject leafObject, ILeafObject leaf)
        {
            try
            {
                var properties = _logicRegional?.GetEAEUProperties(leaf);
                if (properties == null)
                {
                    return;
                }
                leafObject.LeafProperties = ToLeafProperties(properties);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to read the EAEU properties of the leaf", ex);
            }
        }

        private static LeafProperties ToLeafProperties(EAEUProperties properties)
        {
            return new LeafProperties
            {
                FileIndicator = properties.FileIndicator,
                RegFileName = properties.RegFileName,
                RegDocCode = properties.RegDocCode,
                RegDocName = properties.RegDocName,
                RegFileCode = properties.RegFileCode,
                ValidityDate = properties.ValidityDate,
                EntityName = properties.EntityName,
                Details = properties.Details,
                CreationDate = properties.CreationDate,
                AttEnumText = properties.AttEnumText,
                AttKindEnumCode = properties.AttKindEnumCode,
                AttKindName = properties.AttKindName,
                DocId = properties.DocId,
                DocName = properties.DocName,
                SectionNumber = properties.SectionNumber,
                ActiveSubstanceName = properties.ActiveSubstanceName,
                DocumentDescriptions = properties.DocumentDescriptions?.Select(ToLeafProperties).ToList()
            };
        }

        /// <summary>
        /// Drops the services and factories Unity handed in, so a disposed instance holds none.
        /// </summary>
        public void Dispose()
        {
            _lockSectionService = null;
            _logicRegional = null;
            LockSections = null;
            GetServiceHelper = null;
            GetLockSectionService = null;
            GetEctdApplicationService = null;
            GetCacheFactory = null;
        }
    }
}
