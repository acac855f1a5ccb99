/*
 * Creates a database rendition record for a file held in a document management store and converts
 * rendition objects to API models. CreateDmsRendition fills a new document from the source file,
 * works out the content type to store, and then creates a version and a primary rendition through
 * the injected factories and saves the rendition. GetDosExtension maps a content type back to a
 * file extension. Every object comes from a Unity-injected factory, and the service helper factory
 * is invoked on each use rather than cached.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class DmsRendition : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IDmsDocument> DmsDocumentInstance { get; set; }

        [Dependency]
        public Func<IDmsDocument, IDmsVersion> DmsVersionInstance { get; set; }

        [Dependency]
        public Func<IDmsVersion, IDmsRendition> DmsRenditionInstancebyVersion { get; set; }

        [Dependency]
        public Func<IDmsRendition> DmsRenditionInstance { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Runs the whole build on the thread pool and returns the saved rendition.
        /// </summary>
        public async virtual Task<IDmsRendition> CreateDmsRendition(WCF.DMS.Domain.DmsFile dmsSrc, string bindVersion, string contentType, bool copyFolderDisabled)
        {
            return await Task.Run(() =>
            {
                string fileName = string.Empty;
                IDmsDocument dmsDocument = DmsDocumentInstance();

                // The name is lowercased and the extension appended only when missing: "Report"
                // with "pdf" gives "report.pdf", and "Report.PDF" stays "report.pdf".
                fileName = dmsSrc.Name.ToLower();
                if (!fileName.EndsWith("." + contentType))
                {
                    fileName += "." + contentType;
                }

                dmsDocument.Name = fileName;
                // Stores the driver name for the source repository. The content-type check below
                // compares against one specific driver name.
                dmsDocument.Dms = GetServiceHelper().DmsManager.GetDriverName(dmsSrc.DmsRepositoryName);
                dmsDocument.Volume = dmsSrc.Volume.Name;
                dmsDocument.ReferencePath = dmsSrc.FullPath;
                dmsDocument.InitialID = dmsSrc.InitialID;
                dmsDocument.CreationDate = dmsSrc.CreationTime;

                //This is a TortenexVault impl specific code.
                if (!copyFolderDisabled)
                {
                    // For that driver, when the source content type begins with the requested
                    // type, the source's full content type is kept instead.
                    if (dmsDocument.Dms == "TortenexVault" && dmsSrc.ContentType.StartsWith(contentType))
                    {
                        contentType = dmsSrc.ContentType;
                    }
                    else
                    {
                        using (WCF.DMS.Repository.Interface.IDmsMetaRepository dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                        {
                            // Otherwise the volume's content types registered for this extension
                            // are fetched and the first one replaces it. If none are found, the
                            // extension string is kept as the content type.
                            IList<string> vol2Content = dmsMetaRepository.VolumeDosExt2ContentType(dmsSrc.Volume, contentType);
                            if (vol2Content != null && vol2Content.Count > 0)
                            {
                                contentType = vol2Content[0];
                            }
                        }
                    }
                }
                // When copyFolderDisabled is true, the content type arrives here exactly as passed
                // in.
                return GetDatabaseDmsRenditionFromDms(dmsDocument, dmsSrc, bindVersion, contentType);
            });
        }

        /// <summary>
        /// Convert a dmsContentType to its DOS extension value.
        /// </summary>
        /// <returns></returns>
        public string GetDosExtension(WCF.DMS.Domain.DmsVolume volume,string fileName,string contentType)
        {
            string ext = string.Empty;

            using (WCF.DMS.Repository.Interface.IDmsMetaRepository dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
            {
                // An "unknown" content type, matched case-insensitively, replaces the repository
                // result with the file name's own extension without dots.
                ext = dmsMetaRepository.VolumeContentType2DosExt(volume, contentType);
                if (string.Compare(contentType, "unknown", true) == 0)
                {
                    contentType = (new Common.Utility.Helper.PathHelper()).GetExtension(fileName).Replace(".", string.Empty);
                    ext = contentType;
                }

                ext = ext.ToLower();
                return ext;
            }
        }

        /// <summary>
        /// Copies fields one to one. A null rendition gives a null model.
        /// </summary>
        public DmsRenditionModel ToModel(IDmsRendition rendition)
        {
            if(rendition == null)
            {
                return null;
            }
            return new DmsRenditionModel
            {
                ID = rendition.ID,
                ContentType = rendition.ContentType,
                Dms = rendition.Dms,
                DmsVersionKey = rendition.DmsVersionKey,
                FullName = rendition.FullName,
                InitialID = rendition.InitialID,
                IsPdf = rendition.IsPdf,
                IsPrimaryRendition = rendition.IsPrimaryRendition,
                Name = rendition.Name,
                PageCount = rendition.PageCount,
                ReferencePath = rendition.ReferencePath,
                VersionID = rendition.VersionID,
                VersionLabel=rendition.VersionLabel,
                Volume = rendition.Volume,
            };
        }
        /// <summary>
        /// The version is built from the document and the rendition from the version, so the
        /// rendition is linked to both. Only the rendition's Save is called here.
        /// </summary>
        private IDmsRendition GetDatabaseDmsRenditionFromDms(IDmsDocument dmsDoc, WCF.DMS.Domain.DmsFile dmsSrc,string bindVersion, string contentType)
        {
            IDmsVersion dmsVersion = DmsVersionInstance(dmsDoc);

            IDmsRendition dmsRendition = DmsRenditionInstancebyVersion(dmsVersion);

            dmsVersion.VersionId = dmsSrc.NativeObjectID;
            dmsVersion.UpdatedDate = dmsSrc.LastWriteTime;
            dmsRendition.IsPrimaryRendition = true;
            // The caller's bind version wins over the source file's version label unless it is
            // empty.
            dmsVersion.VersionLabel = StringHelper.IsNullOrEmpty(bindVersion, true) ? dmsSrc.VersionLabel : bindVersion;
            dmsRendition.ContentType = contentType;
            // A missing status label is stored as an empty string.
            dmsRendition.Status = dmsSrc.TrsStatusLabel ?? string.Empty;

            dmsRendition.Save();
            return dmsRendition;
        }

        public void Dispose()
        {
        }
    }
}
