using System;
using System.IO;
using System.Drawing.Imaging;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Drawing;
using System.Linq;
using DmsFile = VELTATIA.TRS.WCF.DMS.Domain.DmsFile;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;

public class ImageHandler : AbstractCopyFile
{
    public override string RegistrationName => "ImageHandler";
    /// <summary>
    /// Extensions in this list are served as copied. Every other image also gets a converted copy
    /// made. The match is case-sensitive.
    /// </summary>
    private String[] ignoreExtensions = new[] { ".svg", ".gif", ".jpg", ".jpeg" };

    /// <summary>
    /// PostProcessCopyFile
    /// </summary>
    /// <param name="processFile"></param>
    /// <param name="dmsFile"></param>
    protected override void PostProcessCopyFile(ProcessList.ProcessFile processFile, DmsFile dmsFile)
    {
        try
        {
            var file = Path.Combine(SessionFolder, processFile.DestinationFile);
            var extension = Path.GetExtension(processFile.SourceFile);

            // Image handler, we doesn't ctreate jpg file for image file
            if (ignoreExtensions.Contains(extension))
            {
                return;
            }

            // An empty checksum skips the conversion entirely, so no .md5 file and no converted
            // image are written.
            var md5 = DmsAccessUtil.GetLocalFileCheckSum(file);

            // If md5 is empty/0, we doesn't allow to view this image if we convert it to Jpeg
            if (!string.IsNullOrEmpty(md5))
            {
                File.WriteAllText(file + ".md5", md5);
                var jpegFilePath = file + ".jpg";

                var image = Image.FromFile(file);
                // EMF is converted to PNG and everything else to JPEG. This must stay in step with
                // the extension chosen in UpdateFileInformation.
                if (extension == ".emf")
                {
                    image.Save(file + ".png", ImageFormat.Png);
                }
                else
                {
                    image.Save(jpegFilePath, ImageFormat.Jpeg);
                }
                image.Dispose();
            }
        }
        catch (Exception)
        {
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
        // We need to update the destination path
        var extension = Path.GetExtension(processFile.SourceFile);
        // The path gets the converted suffix only when the copy was made. Ignored types keep their
        // own extension for the MIME lookup.
        if (!ignoreExtensions.Contains(extension))
        {
            extension = "jpg";
            if (infor.extension == "emf")
            {
                extension = "png";
            }
            infor.DestinationCachedPath = infor.DestinationCachedPath + "." + extension;
        }
        // We need to update the content type for this file
        infor.ContentType = FileFormat.Instance.GetMIMETypeByExtension(extension);
    }
}
