/*
 * Manages DMS drivers, endpoints and volumes behind one disposable object. Its lookups turn
 * repository names, driver names and full paths into endpoint names, volumes and path pieces, and
 * many bool members answer per-endpoint questions. Login, logon, logoff and cached-credential
 * members act on a DmsVolume. The Copy and Move overloads return the resulting DmsFile, and
 * Repository exposes an IDmsMetaRepository.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.Repository.Interface
{
    public interface IDmsManager : IDisposable
    {
        void AddCachedCredential(DmsVolume dmsVolume, IUser loginUser);
        bool AdjustReferencePathOnDmsDriver(string drivername);
        DmsFile Copy(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion);
        DmsFile Copy(DmsFile sourceFile, DmsFolder targetLocation, string initialVersion);
        DmsFile Copy(DmsFile sourceFile, DmsVolume targetVolume, string relativePath, string initialVersion);
        DmsFile Copy(DmsContent sourceContent, DmsFolder destDir, string fileName, string contentType);
        bool GetAttributeByQuery(string endpoint);
        /// <summary>
        /// Returns the volume for a full path and also writes relativePath as an out value; the
        /// next overload returns only the volume.
        /// </summary>
        DmsVolume GetDmsVolumeFromFullPath(string fullPath, out string relativePath);
        DmsVolume GetDmsVolumeFromFullPath(string fullPath);
        string GetDriverName(string dmsRepositoryName);
        string[] GetDriverNameList();
        string GetDriverServiceEndpoint(string drivername);
        string GetDrivernameFromFullpath(string fullpath);
        string GetEndPointFromRelativePath(string path);
        string[] GetEndpointNames();
        string GetFullName(string drivername, string volumename, string pathname);
        string GetFullNameWithoutVolume(string fullPath);
        /// <summary>
        /// Returns a list of invalid name characters and also writes drivername as an out value.
        /// </summary>
        IList<char> GetInvalidNameChars(out string drivername);
        bool GetNetworkPathToSplitPath(string endpoint);
        bool GetReferencePathToSplitPath(string endpoint);
        bool GetSearchSetup(string endpoint);
        SearchTypeEnum GetSearchType(string endpoint);
        DmsVolume GetVolume(string endpointName, string name);
        bool IgnoreCaseComparePath(string endpoint);
        void InitializeService();
        bool IsMidas(string endpoint);
        bool IsSupportedToMove(string drivername);
        bool LoadAttributes(string endpoint);
        /// <summary>
        /// location is optional and defaults to null, so a caller can pass just the volume.
        /// </summary>
        bool LoginProcedure(DmsVolume dmsVolume, string location = null);
        /// <summary>
        /// Unlike LoginProcedure, this takes an explicit user ID and password plus an applyMapping
        /// flag.
        /// </summary>
        bool LogOnProcedure(DmsVolume dmsVolume, string location, string userID, string password, bool applyMapping);
        void LogOffProcedure(DmsVolume dmsVolume);
        bool GetIsCachedCredential(DmsVolume dmsVolume);
        DmsFile Move(DmsFile sourceFile, DmsFolder targetLocation, string objectName, string initialVersion);
        DmsFile Move(DmsFile sourceFile, DmsFolder targetLocation, string initialVersion);
        void RemoveCachedCredential(DmsVolume dmsVolume, IUser loginUser, string mappedUserName);
        IDmsMetaRepository Repository { get; }
        bool SupportReadOnlyOperation(string endpoint);
    }
}
