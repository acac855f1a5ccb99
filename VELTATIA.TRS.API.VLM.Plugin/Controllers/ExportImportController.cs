/*
 * Builds a delimited CSV export of a resource's PDF links and bookmarks, returned as a download.
 * Export writes a 40-column header row into the caller's stream, fetches the resource's PDF data,
 * then runs the bookmark reader twice around a rename step. It then merges the fetched stream with
 * the header-and-bookmark stream through MergeStreams. Any failure is logged with the request id
 * and handed to ThrowResourceUnavailableException.
 */
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.Core.Models;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.WCF.DMS.Domain.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    [Route("api/vlm")]
    public class ExportImportController : VlmBaseController
    {
        #region Private Fields

        /// <summary>
        /// One logger for all instances, named after the declaring type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These factories resolve from the plugin container each time they are invoked, not once
        /// when the controller is built.
        /// </summary>
        private Func<Hyperlink> _hyperLinkFunc;
        private Func<Bookmark> _bookmarkFunc;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Constructor for VLM export and import
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <param name="configuration">The configuration.</param>
        public ExportImportController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            _hyperLinkFunc = () => PluginPackage.PluginContainer.Resolve<Hyperlink>();
            _bookmarkFunc = () => PluginPackage.PluginContainer.Resolve<Bookmark>();
        }

        #endregion Public Constructors

        #region Methods

        /// <summary>
        /// Export Secondary Resource
        /// </summary>
        /// <param name="exportModel">The export resource.</param>
        /// <returns>Filepath</returns>
        [HttpPost]
        [Route("export")]
        public async Task<IActionResult> Export([FromBody] ExportModel exportModel)
        {
            // The RequestId header value is logged as-is, so requests that lack it log an empty
            // value.
            Log.Info(CultureInfo.InvariantCulture, $"RequestId [{Request.Headers["RequestId"]}],Controller [{nameof(ExportImportController)}],MethodName [{MethodBase.GetCurrentMethod().Name}]");
            FileInfo[] fileInfos;
            var renamedFiles = new List<string>();
            try
            {
                WriteHeaders(exportModel.Ms, exportModel.Delimiter);
                // Exactly one id and its matching version are requested. The Ms of this result is
                // placed ahead of the bookmark rows in the final file.
                var result = await this.GetDbPdfFiles(ActualRepository.ResourceRepository.GetList, ActualRepository.ReferenceWrapRepository.GetList, string.Empty, new List<string>() { exportModel.ExportResource.ResourceId },
                    new List<string> { exportModel.ExportResource.ResourceVersion }, false, false, null, false, true).ConfigureAwait(false);
                // The PDF name comes from the resource label, so label "abc" gives "abc.pdf".
                var fileNames = new List<string>() { string.Concat(exportModel.ExportResource.ResourceLabel, ".pdf") };
                fileInfos = GetLinkedInfo(fileNames);
                // delete file that are cached initially(if pdf file exists like *_1.pdf then delete *.pdf file )
                DeleteCachedFile(fileInfos);
                // first time generate file with name like abc_1.pdf,xyz_1.pdf
                exportModel.Ms = GetBookmarks(fileInfos, exportModel.AppendResourceData, exportModel.Ms, exportModel.Delimiter, exportModel.RecursiveLevel);
                //rename file with original name like abc.pdf,xyz.pdf

                RenameFile(fileInfos, renamedFiles, exportModel.Delimiter);

                // read again bookmark details from file
                exportModel.Ms = GetBookmarks(fileInfos, false, exportModel.Ms, exportModel.Delimiter, exportModel.RecursiveLevel);

                // The renamed files are deleted only after the second bookmark read.
                DeleteFile(renamedFiles);

                // MergeStreams disposes both inputs, so Ms must be replaced with the merged stream
                // before it is used again.
                exportModel.Ms = MergeStreams(result.Ms, exportModel.Ms);

                // Label "abc" gives "ExportedFile_abc.csv", while a blank or whitespace label
                // gives "ExportedFile.csv".
                return new FileStreamResult(exportModel.Ms, new Microsoft.Net.Http.Headers.MediaTypeHeaderValue("text/csv"))
                {
                    FileDownloadName = "ExportedFile" + (string.IsNullOrWhiteSpace(exportModel.ExportResource.ResourceLabel) ? "" : "_" + exportModel.ExportResource.ResourceLabel) + ".csv"
                };
            }
            catch (Exception ex)
            {
                Log.Error(CultureInfo.InvariantCulture, $"RequestId [{Request.Headers["RequestId"]}],Controller [{nameof(ExportImportController)}],MethodName [{MethodBase.GetCurrentMethod().Name}],Exception [{ex.Message} {ex.StackTrace}]");
                // The return null below only runs if this helper returns without throwing.
                ThrowResourceUnavailableException(ex);
                return null;
            }
        }

        /// <summary>
        /// Write Header line in StreamWriter
        /// </summary>
        /// <param name="ms"></param>
        private static void WriteHeaders(MemoryStream ms, string delimiter)
        {
            // StreamWriter emits the UTF-8 byte order mark only when writing starts at position 0,
            // so the rewind puts the mark before the header. leaveOpen keeps Ms usable after the
            // writer is disposed.
            ms.Position = 0;
            using (var streamWriter = new StreamWriter(ms, new UTF8Encoding(true), 4096, leaveOpen: true))
            {
                streamWriter.WriteLine(string.Join(delimiter, new[]
                {
                    "FILE_NAME",
                    "TYPE",
                    "INDENT_SRCPAGE",
                    "TITLE/TEXT",
                    "ACTION",
                    "MAGNIFICATION",
                    "DEST_PAGE",
                    "DEST_FILE",
                    "FULL_PATH",
                    "ZOOM",
                    "DEST_RECT_L",
                    "DEST_RECT_R",
                    "DEST_RECT_B",
                    "DEST_RECT_T",
                    "LEFT",
                    "RIGHT",
                    "TOP",
                    "BOTTOM",
                    "COLOR",
                    "STYLE_WIDTH",
                    "OPEN_IN_WINDOW",
                    "OPEN_CLOSE",
                    "NAMED_DEST",
                    "ABSOLUTE_PATH",
                    "HIGHLIGHT_STYLE",
                    "LINE_STYLE",
                    "RESERVED_00",
                    "RESERVED_01",
                    "RESERVED_02",
                    "RESERVED_03",
                    "RESERVED_04",
                    "DEST_DMS",
                    "DEST_VOLUME",
                    "DEST_INITIALID",
                    "DEST_OBJECTID",
                    "DEST_VERSION",
                    "DEST_CONTENTTYPE",
                    "DEST_REFPATH",
                    "DEST_LEAFNODEKEY",
                    "BOOKMARK_TITLE"
                }));
            }
        }

        /// <summary>
        /// Concatenates first and then second into a new stream, skipping a leading UTF-8 byte
        /// order mark in second so the merged file carries at most the one from first. Both inputs
        /// are disposed, and callers must use only the returned stream.
        /// </summary>
        private static MemoryStream MergeStreams(MemoryStream first, MemoryStream second)
        {
            // create an output stream which will only exist inside this method
            var output = new MemoryStream();

            // first write out the contents of the first stream
            first.Position = 0;
            // Every byte of first is copied, including any byte order mark it starts with.
            first.CopyTo(output);

            // now skip the BOM from the second file and write the ret of the bytes out
            second.Position = 0;
            var bom = System.Text.Encoding.UTF8.GetPreamble();
            var readBom = new byte[bom.Length];
            // If fewer bytes than the mark's length can be read, or they differ from it, second is
            // rewound so none of its content is lost. For example, a second stream of the
            // three-byte mark followed by 10 bytes contributes only those 10 bytes.
            if (second.Read(readBom, 0, readBom.Length) != bom.Length || !readBom.AsSpan().SequenceEqual(bom))
                second.Position = 0;
            second.CopyTo(output);

            // clear up
            first.Dispose();
            second.Dispose();
            // Rewound so the FileStreamResult reads the merged content from the start.
            output.Position = 0;

            return output;
        }
        #endregion Methods
    }
}
