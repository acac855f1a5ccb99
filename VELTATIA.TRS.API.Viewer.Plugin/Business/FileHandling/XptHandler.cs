/*
 * Copy-file handler for XPT files, registered as "XPTHandler". After the copy step,
 * PostProcessCopyFile downloads the file from DMS into the session folder if it is not there. It
 * parses the file with XptConverter and writes a JSON file when at least one dataset is found.
 * UpdateFileInformation points the cached path and content type at that JSON file. Errors are
 * logged and not rethrown.
 */
using System;
using System.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.Common.Utility.Helper.XptHelper;
using VELTATIA.TRS.Viewer.Configuration;
using DmsFile = VELTATIA.TRS.WCF.DMS.Domain.DmsFile;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class XptHandler : AbstractCopyFile
{
    public override string RegistrationName => "XPTHandler";

    /// <summary>
    /// PostProcessCopyFile
    /// </summary>
    /// <param name="processFile"></param>
    /// <param name="dmsFile"></param>
    protected override void PostProcessCopyFile(ProcessList.ProcessFile processFile, DmsFile dmsFile)
    {
        var extension = Path.GetExtension(processFile.SourceFile);
        var directoryName = Path.GetDirectoryName(processFile.SourceFile);
        try
        {
            var destFile = Path.Combine(SessionFolder, processFile.DestinationFile);
            if (!File.Exists(destFile))
            {
                // The download uses the request's version label and object id, so the cached file
                // matches the requested version.
                DmsAccessUtil.DownloadDmsFileToCacheLocation(processFile.SourceFile, destFile, processFile.VersionLabel, processFile.ObjectId,DmsCredential);
            }
            XptConverter converter = new XptConverter();
            converter.Process(destFile);
            if (converter.XportDataSets.Count > 0)
            {
                // The JSON file is written beside the XPT file, for example "a/b.xpt" becomes "a/b.json".
                destFile = Path.ChangeExtension(destFile, ".json");
                converter.ToJsonFile(destFile);
            }
        }
        catch (Exception ex)
        {
            _log.Error("Proceed copy file for XPT extension failed.", ex);
        }
    }

    /// <summary>
    /// UpdateFileInformation
    /// </summary>
    /// <param name="infor"></param>
    /// <param name="processFile"></param>
    protected override void UpdateFileInformation(FileCopyInfo infor, ProcessList.ProcessFile processFile)
    {
        base.UpdateFileInformation(infor, processFile);
        // The cached path takes the same ".json" name that PostProcessCopyFile writes, and the
        // MIME type is looked up for "json".
        infor.DestinationCachedPath = Path.ChangeExtension(infor.DestinationCachedPath, ".json");
        infor.ContentType = FileFormat.Instance.GetMIMETypeByExtension("json");
    }
}
