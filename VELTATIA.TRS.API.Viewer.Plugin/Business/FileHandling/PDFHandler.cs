/*
 * Copy-file handler for PDFs, registered as "PDFHandler". After the base class copies a file into
 * the session folder, PostProcessCopyFile copies it to a temp file and opens a stream on that
 * copy. It passes the stream and the session path to CommonHelper.ProcessLinearlizeAndXFAForm and
 * blocks until that finishes. If a DmsFile was supplied, it then writes an XML ".lmi" sidecar
 * describing the document, and finally deletes the temp copy. GetObjectId falls back to a
 * bracketed part of the file URL when the base returns no id.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Configuration;
using DmsFile = VELTATIA.TRS.WCF.DMS.Domain.DmsFile;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class PDFHandler : AbstractCopyFile
{
    [global::Unity.Dependency]
    public Func<DmsHelper> GetDmsHelper { get; set; }
    public override string RegistrationName => "PDFHandler";
    protected override string GetObjectId(string rawObjectId)
    {
        var objectId = base.GetObjectId(rawObjectId);
        if (string.IsNullOrEmpty(objectId))
        {
            // The match is the first bracketed segment of FileInfo.Url, brackets included. It is
            // an empty string when the URL has none.
            var input = Regex.Match(FileInfo.Url, @"\[(.*?)\]").ToString();
            // A trailing version tag is not taken as an id. "[abc123]" gives objectId "abc123",
            // while "[ver-2.0]" matches the pattern, so the base result stays. With no bracket,
            // input is empty, check is false and objectId becomes "".
            bool check = Regex.IsMatch(input, @"(\[ver-((0|[1-9][0-9]*)(\.\d+)+)\])$", RegexOptions.IgnorePatternWhitespace);
            if (!check)
                objectId = input.Trim(new char[] { '[', ']' });
        }

        return objectId;
    }

    /// <summary>
    /// PostProcessCopyFile
    /// </summary>
    /// <param name="processFile"></param>
    /// <param name="dmsFile"></param>
    protected override void PostProcessCopyFile(ProcessList.ProcessFile processFile, DmsFile dmsFile)
    {
        FileStream fileStream = null;

        var destinationFile = Common.Win.IO.Path.Combine(SessionFolder, processFile.DestinationFile);
        var extension = Common.Win.IO.Path.GetExtension(processFile.DestinationFile).TrimStart('.');
        // The temp name gets the destination's extension, e.g. "pdf", and its folder is created if
        // missing before the copy.
        var filePath = new TempFile().GetTempFileName(null) + "." + extension;
        var folderPath = Common.Win.IO.Path.GetDirectoryName(filePath);
        if (!Common.Win.IO.Directory.Exists(folderPath))
        {
            Common.Win.IO.Directory.CreateDirectory(folderPath);
        }

        Common.Win.IO.File.Copy(destinationFile, filePath);
        // The stream is opened only when the copy exists; otherwise a null stream is handed to the
        // processing call.
        if (Common.Win.IO.File.Exists(filePath))
        {
            fileStream = Common.Win.IO.File.Open(filePath, System.IO.FileMode.Open);
        }

        CommonHelper commonHelper = DIContainerAccess.Instance.Resolve<CommonHelper>(null);
        try
        {
            // Wait blocks this thread until the async processing ends. A failure surfaces from
            // Wait and skips the LMI and temp-file steps below, though the finally still closes
            // the stream.
            Task.Run(async () => {
                return await commonHelper.ProcessLinearlizeAndXFAForm(fileStream, destinationFile);
            }).Wait();
        }
        finally
        {
            fileStream?.Dispose();
        }

        // The DMS driver number for the source file is written into the LMI sidecar as the DMS
        // element.
        var driverNo = DmsAccessUtil.GetDmsDriver(processFile.SourceFile,DmsCredential);
        if (dmsFile != null)
        {
            GenerateLmiFile(dmsFile, processFile, driverNo);
        }

        // Failing to delete the temporary copy is ignored. The stream opened on it is closed
        // above, before the delete.
        try
        {
            if (Common.Win.IO.File.Exists(filePath))
            {
                Common.Win.IO.File.Delete(filePath);
            }
        }
        catch { }
    }

    /// <summary>
    /// GenerateLmiFile
    /// </summary>
    /// <param name="dmsFile"></param>
    /// <param name="processFile"></param>
    /// <param name="driverNo"></param>
    private void GenerateLmiFile(DmsFile dmsFile, ProcessList.ProcessFile processFile, string driverNo)
    {
        // Writes "<destination>.lmi" beside the cached file. Source file name and InitialID are
        // HTML-encoded; volume, version label and content type are written as they are. Any error
        // is logged and swallowed, so a missing sidecar does not fail the copy.
        try
        {
            using StreamWriter file = Common.Win.IO.File.CreateText(Common.Win.IO.Path.Combine(SessionFolder, processFile.DestinationFile) + ".lmi");
            file.WriteLine("<PDFDocument>");
            file.WriteLine(string.Format("<DMS>{0}</DMS>", driverNo));
            file.WriteLine(string.Format("<Volume>{0}</Volume>", dmsFile.Volume.Name));
            file.WriteLine(string.Format("<FileID>{0}</FileID>", System.Net.WebUtility.HtmlEncode(processFile.SourceFile)));
            file.WriteLine(string.Format("<InitialID>{0}</InitialID>", System.Net.WebUtility.HtmlEncode(dmsFile.InitialID)));
            file.WriteLine(string.Format("<VersionLabel>{0}</VersionLabel>", dmsFile.VersionLabel));
            file.WriteLine(string.Format("<ContentType>{0}</ContentType>", dmsFile.ContentType));
            // We need to use file name we generated because we can have connection PDF
            file.WriteLine(string.Format("<CachePath>{0}</CachePath>", Common.Win.IO.Path.GetFileName(processFile.DestinationFile)));
            file.WriteLine(string.Format("<FileName>{0}</FileName>", System.Net.WebUtility.HtmlEncode(processFile.SourceFile)));
            file.WriteLine("</PDFDocument>");
            file.Flush();
            file.Close();
        }
        catch (Exception ex)
        {
            _log.Error("Cannot generate LMI File", ex);
        }
    }
}
