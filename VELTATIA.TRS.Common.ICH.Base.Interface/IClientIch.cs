/*
 * Declares client-side services: two settable Func delegates that callers invoke to get the
 * application and an IOpen, two read-only accessors, and a check that maps a version string to a
 * yes or no.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IClientIch
    {
        Func<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        Func<IOpen> Open { get; set; }
        IMetadataVariable MetadataVariable { get; }
        ITemplateNodeId TemplateNodeId { get; }
        bool EnableSelectICH(string ichVersion);
    }
}
