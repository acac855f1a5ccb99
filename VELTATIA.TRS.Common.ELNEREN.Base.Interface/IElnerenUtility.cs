/*
 * Contract for checking and describing file tags, site IDs and categories, and for removing
 * document contents from an Elneren through three callbacks the caller supplies.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IElnerenUtility
    {
        bool IsValidFileTag(string fileTagValue, string region);
        bool IsValidSiteID(string siteID);
        string FormatSiteID(string siteID);
        string GetFileTagDescription(string fileTagValue);
        int GetSortOrder(string fileTagValue);
        ArrayList GetFileTags();
        DescriptiveObject GetInvalidFileTagObject(string fileTagTitle);
        ArrayList GetFileTags(string region);
        /// <summary>
        /// A call that passes only a region binds to the one-argument overload above, not to this
        /// one, because C# prefers the candidate that needs no default filled in; pass the list
        /// explicitly to reach this method.
        /// </summary>
        ArrayList GetFileTags(string region, IList<string> additionalRealmValue = null);
        bool IsValidCategory(string strCategory, string folderLeafPath);
        void RemoveDocContentsFromElneren(IElneren elneren, Action<ILeafObject, string> onElnerenDeleted, Action<ILeafObject, string> MoveFileToHref, Action<ILeafObject, string> MoveCompiledFileToHref);
    }
}
