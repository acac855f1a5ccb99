/*
 * Declares what a DMS repository reports about itself and the helpers it offers around names and
 * paths: read-only flags for the features it supports, character lists for invalid names, its
 * volumes and search criteria, and methods that convert paths or pick endpoints and driver names.
 * Callers read these members to adjust their behaviour, and the implementer decides every value.
 */
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsRepositoryProperties
    {
        bool AdjustReferencePathOnDmsdriver { get; }
        bool CanIgnoreCheckNameOccupied { get; }
        bool CanSupportAttribute { get; }
        bool CanSupportDirectCopy { get; }
        bool CanSupportDocumentType { get; }
        bool CanSupportRendition { get; }
        bool CanSupportSearch { get; }
        bool CanSupportSearchFreeText { get; }
        void DeleteFilesInFolder(DmsFile dmsFile);
        bool DisplayDriverNameAtNode();
        bool DoInitNativeitems { get; }
        string DriverName { get; }
        bool EnableBindVersion();
        bool EnableDocumenttype { get; }
        bool EnableInvalidNameChar();
        /// <summary>
        /// Only settable member of the interface; every other member is either a get-only property
        /// or a method.
        /// </summary>
        string EndPointName { get; set; }
        bool FillTabPageAfterselect { get; }
        bool FilterWithdescriptor { get; }
        /// <summary>
        /// dmsFile is an out parameter, so every implementation must assign it on each return path,
        /// including when the method returns false.
        /// </summary>
        bool FoundNewerVersion(DmsVolume dmsVolume, string dmsDocInitialID, string dmsRenVersionLabel, VersionNumberHelper versionNumberHelper, out DmsFile dmsFile);
        bool GetAttributeByquery { get; }
        string GetDefaultDriverForCheckExistingFiles();
        bool GetDefaultSortingdisable { get; }
        string GetDefaultTabePagename { get; }
        string GetDriverNameToAppendPath();
        bool GetEnableSelectButton();
        string GetEndPointFromRelativePath(string path);
        string GetFullPathFromFullPath(string fullpath);
        string GetInitSearchDrivername { get; }
        bool GetNetworkPathToSplitpath { get; }
        string GetPathFromDescriptorFullPath(string desFullpath);
        bool GetReferencePathToSplitpath { get; }
        bool GetSearchsetup { get; }
        SearchTypeEnum GetSearchtype { get; }
        string GetServiceEndpointForLogin();
        string GetSupportLookupObjectid { get; }
        bool IgnoreCaseComparepath { get; }
        /// <summary>
        /// These three lists are typed as IList&lt;char&gt;, so a caller could change them unless
        /// the implementation returns a read-only or fresh list.
        /// </summary>
        IList<char> InvalidFileNameChars { get; }
        IList<char> InvalidFolderNameChars { get; }
        IList<char> InvalidNameChars { get; }
        bool IsCaseInsensitiveToCheckPathInCombo();
        bool IsCreateNewArchiveDocument { get; }
        bool IsFilterWithpath { get; }
        bool IsMidas();
        bool IsSupportedToMove();
        bool IsVolumeSearchCriteria { get; }
        bool LoadAttributes();
        bool ParseDescriptorpath { get; }
        IList<string> SearchCriteria { get; }
        /// <summary>
        /// fileExtLookup is a non-generic Hashtable, so the types of its keys and values are not
        /// checked at compile time.
        /// </summary>
        string SetContentType4Counter(Hashtable fileExtLookup, string contentType, string renditionContentType, DmsFile mapFile, DmsVolume mapVol, string key, string rendtionVolume);
        bool ShowFoldersWithPerformance();
        bool SupportReadOnlyOperation();
        bool ValidDosExtension(string dosExtension);
        IList<DmsVolume> Volumes { get; }
    }
}
