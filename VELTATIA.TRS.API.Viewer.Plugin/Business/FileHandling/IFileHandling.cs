/*
 * Contract for file copying. IsNeededCopyFile tests a ProcessFile, ProceedCopyFile copies it using
 * DMS credentials, and Copy takes a FileCopyInfo.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling.ProcessList;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling
{
    interface IFileHandling
    {
        void Copy(FileCopyInfo fileInfo);
        bool IsNeededCopyFile(ProcessFile processFile);
        void ProceedCopyFile(DmsCredential dmsCredential, ProcessFile processFile);
    }
}
