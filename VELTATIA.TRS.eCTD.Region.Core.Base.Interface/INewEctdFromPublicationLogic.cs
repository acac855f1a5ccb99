/*
 * Regional steps for creating an eCTD submission from a publication. They initialize a submission,
 * update mappings and metadata from the publication, and increment the application sequence. They
 * also test whether a region can be selected and look up region and ICH MEF packages by region and
 * version.
 */
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface INewEctdFromPublicationLogic
    {
        /// <summary>
        /// The flag chooses whether existing virtual links are copied, and the RenditionType
        /// selects the rendition used.
        /// </summary>
        void Initialize(ISubmission submission, bool copyExistingVirtualLinks, RenditionType renditionType);
        void UpdateSubPubMapping(ISubmission submission, IPublication publication);
        void UpdateRegionalMetadataFromPublication(ISubmission submission, IPublication publication);
        /// <summary>
        /// Takes the publication first, while the other update methods take the submission first.
        /// </summary>
        void UpdateICHMetadataFromPublication(IPublication publication, ISubmission submission);
        void UpdateNodeFromPublication(IPublication publication);
        /// <summary>
        /// Returns the new sequence as an int for the given application.
        /// </summary>
        int IncrementSequence(IEctdApplication app);
        bool EnableSelectRegion(string region, string version);
        /// <summary>
        /// Written in full because the unqualified IClientMefPackage in this file is aliased to the
        /// ICH package type.
        /// </summary>
        VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage FindRegionMefPackage(string region, string version);
        IClientMefPackage FindIchMefPackage(string version);
        /// <summary>
        /// Read-only flag with no parameters, exposed alongside the lookups above.
        /// </summary>
        bool Missing { get; }
    }
}
