/*
 * Backs the PDF options page of a publication. InitializePDFData copies ten PDF viewer, link and
 * output settings from the publication's PubOptions into a PubOptionPDFModel, and SavePDF copies
 * the same ten values back without conversion. The dictionaries provide index-keyed labels for the
 * page's dropdowns. Both directions read or write PubOptions directly, so the publication must
 * already have it.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PubOptionPDFLogic : Business.BaseNeeSLogic
    {
        #region Static Fields
        /// <summary>
        /// Logger named after this class; it is used only by SavePDF, to record a failure before
        /// rethrowing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Properties

        /// <summary>
        /// Labels for the initial-view dropdown, keyed by position. PdfInitialShow is passed
        /// through without remapping, unlike the bookmark option on the output page.
        /// </summary>
        public readonly Dictionary<int, string> ShowData = new Dictionary<int, string>()
        {
            {0, "Bookmarks Panel and Page"},
            {1, "Bookmarks Panel and Page, if bookmarks are present"},
            {2, "Page Only"},
            {3, "Pages Panel and Page"},
            {4, "Layers Panel and Page"}
        };

        /// <summary>
        /// Labels for the initial page layout dropdown; index 0 is the viewer default.
        /// </summary>
        public readonly Dictionary<int, string> PageLayoutData = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "Single Page"},
            {2, "Continuous"},
            {3, "Facing"},
            {4, "Continuous - Facing"}
        };

        /// <summary>
        /// Zoom labels run from the largest percentage down to the smallest, followed by the fit,
        /// inherit and default modes. For example, index 8 is 100% and index 12 is Fit Page.
        /// </summary>
        public readonly Dictionary<int, string> MagnificationData = new Dictionary<int, string>()
        {
            {0, "6400%"},
            {1, "3200%"},
            {2, "1600%"},
            {3, "800%"},
            {4, "400%"},
            {5, "200%"},
            {6, "150%"},
            {7, "125%"},
            {8, "100%"},
            {9, "75%"},
            {10, "50%"},
            {11, "25%"},
            {12, "Fit Page"},
            {13, "Fit Width"},
            {14, "Fit Visible"},
            {15, "Inherit Zoom"},
            {16, "Default"}
        };

        /// <summary>
        /// Link text color choices; index 0 leaves the color at its default.
        /// </summary>
        public readonly Dictionary<int, string> TextColorData = new Dictionary<int, string>()
        {
            {0, "Default"},
            {1, "Blue"},
            {2, "Red"}
        };

        /// <summary>
        /// PDF format versions 1.4 to 1.7, offered for the output version setting.
        /// </summary>
        public readonly Dictionary<int, string> OutputVersionData = new Dictionary<int, string>()
        {
            {0, "1.4"},
            {1, "1.5"},
            {2, "1.6"},
            {3, "1.7"}
        };
        #endregion

        #region Methods

        public PubOptionPDFLogic()
        {
        }

        /// <summary>
        /// 取得PDF 頁面的資訊
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <returns>回傳值 PubOptionPDFModel</returns>
        public async Task<PubOptionPDFModel> GetPDFData(IPublication publication)
        {
            // Delegates to InitializePDFData; the awaited model is wrapped again in a completed
            // task.
            return await Task.FromResult(await InitializePDFData(publication));
        }

        /// <summary>
        /// 初始化PDF 頁面的資訊
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <returns>回傳值 PubOptionPDFModel</returns>
        public async Task<PubOptionPDFModel> InitializePDFData(IPublication publication)
        {
            var pubOptions = publication.PubOptions;

            // The arguments are positional, so their order must follow the PubOptionPDFModel
            // constructor's parameters.
            return await Task.FromResult(new PubOptionPDFModel(
                pubOptions.PdfInitialShow,
                pubOptions.PdfInitialPageLayout,
                pubOptions.PdfInitialMagnification,
                pubOptions.PdfRemovePageThumbnails,
                pubOptions.PdfLinkMagnification,
                pubOptions.PdfLinkTextColor,
                pubOptions.IncludeStandaloneVLMLinks,
                pubOptions.IncludePublisherVLMLinks,
                pubOptions.PdfOutputVersion,
                pubOptions.PdfWebOptimization
            ));
        }

        /// <summary>
        /// 儲存PDF頁面的資料
        /// </summary>
        /// <param name="publication">目前選擇Publication</param>
        /// <param name="PDFModel">PublishPDFView頁面的資訊</param>
        public void SavePDF(ref IPublication publication, PubOptionPDFModel PDFModel)
        {
            // The ten assignments run in order with no rollback. If one throws, the error is
            // logged and rethrown, and values already copied stay on the publication.
            try
            {
                publication.PubOptions.PdfInitialShow = PDFModel.PdfInitialShow;
                publication.PubOptions.PdfInitialPageLayout = PDFModel.PdfInitialPageLayout;
                publication.PubOptions.PdfInitialMagnification = PDFModel.PdfInitialMagnification;
                publication.PubOptions.PdfRemovePageThumbnails = PDFModel.PdfRemovePageThumbnails;
                publication.PubOptions.PdfLinkMagnification = PDFModel.PdfLinkMagnification;
                publication.PubOptions.PdfLinkTextColor = PDFModel.PdfLinkTextColor;
                publication.PubOptions.IncludePublisherVLMLinks = PDFModel.IncludePublisherVLMLinks;
                publication.PubOptions.IncludeStandaloneVLMLinks = PDFModel.IncludeStandaloneVLMLinks;
                publication.PubOptions.PdfOutputVersion = PDFModel.PdfOutputVersion;
                publication.PubOptions.PdfWebOptimization = PDFModel.PdfWebOptimization;
            }
            catch (Exception ex)
            {
                Log.Error("SavePDF throw error: ", ex);
                throw;
            }
        }
        #endregion
    }
}
