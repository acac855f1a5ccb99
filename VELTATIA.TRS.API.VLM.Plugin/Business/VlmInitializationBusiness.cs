using System;
using System.Threading.Tasks;
using log4net;
using Unity;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;

namespace VELTATIA.TRS.API.VLM.Plugin.Business
{
    /// <summary>
    /// Prepares a document before the viewer opens it: a document known only by its file path gets
    /// its DMS identity (File System DMS, volume, initial id, content type, dates) filled in.
    /// </summary>
    public class VlmInitializationBusiness : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        /// <summary>
        /// Returns the document information to open with. A document that already names its DMS
        /// document, or that has no file path, comes back as it was sent.
        /// </summary>
        public async Task<DmsInfo> PreOpenDocument(DmsInfo dmsInfo)
        {
            if (dmsInfo == null || !string.IsNullOrEmpty(dmsInfo.InitialId) || string.IsNullOrEmpty(dmsInfo.FilePath))
            {
                return await Task.FromResult(dmsInfo);
            }

            using (var dmsHelper = GetDmsHelper())
            {
                if (!dmsHelper.GetDmsInfoFromFilePath(dmsInfo.SourceVolumne, dmsInfo.FilePath, ref dmsInfo))
                {
                    Log.Warn($"PreOpenDocument cannot find the DMS document of {dmsInfo.FilePath}.");
                }
            }

            return await Task.FromResult(dmsInfo);
        }

        public void Dispose()
        {
            GetDmsHelper = null;
        }
    }
}
