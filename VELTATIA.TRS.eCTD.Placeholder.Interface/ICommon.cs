/*
 * Shared placeholder helpers for building leaves under folder objects. They derive titles from
 * study id and title, read attribute values from raw XML nodes, and take file names from href
 * strings. They also check folders for a file and leaf type and save placeholder leaves from an
 * ELNEREN XML node.
 */
using System.Xml;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.eCTD.Placeholder.Interface
{
    public interface ICommon
    {
        ILeafObject AddNewleaf(string title, string leafPath, string fileName, IFolderObject folder);
        /// <summary>
        /// isByPassNamingConvention defaults to false, so existing callers keep the naming
        /// convention unless they opt out.
        /// </summary>
        string GetNewTitle(string studyId, string studyTitle, bool applyDefaultTitle, bool isByPassNamingConvention = false);
        string GetAttributeValue(XmlNode node, string attrName);
        string GetFileNameFromHref(string href);
        ILeafObject ValidateFolders(IFolderObject folder, string fileName, LeafType leafType);
        /// <summary>
        /// Reports success as a bool; the leaves come from the given ELNEREN XML node and go under
        /// the given folder of the submission.
        /// </summary>
        bool SavePlaceHolderLeaves(XmlNode elnerenXmlNode, IFolderObject folder, ISubmission sub, IElneren newElneren);
        /// <summary>
        /// A factory for the concrete SubmissionCommonService class rather than an interface.
        /// </summary>
        System.Func<VELTATIA.TRS.eCTD.Placeholder.Logic.SubmissionCommonService> SubmissionCommonService { get; }
    }
}
