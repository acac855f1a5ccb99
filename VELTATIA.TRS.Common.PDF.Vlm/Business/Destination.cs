/*
 * Offers two async lookups built on injected factories. One reads a PDF's named destinations with
 * their target page, zoom rectangle and magnification. The other resolves a destination file to a
 * DmsInfo through a BookmarksConverter. Both do their work synchronously and wrap the result with
 * Task.FromResult.
 */
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.Common.PDF.Vlm.Business
{
    public class Destination
        : IDisposable
    {
        //===========================================================================================
        [Dependency]
        public Func<DmsHelper> GetDmsHelper { get; set; }

        [Dependency]
        public Func<BookmarksConverter> BookmarksConverter { get; set; }

        //===========================================================================================

        public async Task<IList<NamedDest>> GetNamedDestinations(DmsVlmInfo info)
        {
            IDocument2 pdfDoc;
            // The helper is disposed right after opening; the document is disposed by the using
            // block below.
            using (var dmsHelper = GetDmsHelper())
            {
                pdfDoc = dmsHelper.OpenDocument(info.Dms, info.Volume, info.InitialId, info.Version, info.ContentType);
            }
            if (pdfDoc == null)
            {
                // A document that cannot be opened yields an empty list rather than null.
                return await Task.FromResult(new List<NamedDest>());
            }
            using (pdfDoc)
            {
                return await Task.FromResult(GetNamedDests(pdfDoc));
            }
        }

        public async Task<DmsInfo> GetDestinationDmsInfo(DmsInfo info, string fullDestFile)
        {
            using (var converter = BookmarksConverter())
            {
                // A fresh converter is created for each call and disposed once the lookup returns.
                return await Task.FromResult(converter.GetDestinationDmsInfo(info, fullDestFile));
            }
        }

        public void Dispose()
        {
            // Only the helper factory is cleared; the BookmarksConverter factory is kept.
            GetDmsHelper = null;
        }

        public static IList<NamedDest> GetNamedDests(IDocument pdfDoc)
        {
            List<NamedDest> dests = new List<NamedDest>();
            // Names whose destination object cannot be resolved are skipped, so the result can
            // hold fewer entries than NamedDestinationCount.
            for (int i = 0; i < pdfDoc.NamedDestinationCount; ++i)
            {
                INamedDestination pdfNamedDest = pdfDoc.GetNamedDestination(i);
                ICosObject dest = ActionHelper.GetNamedDestDestination(pdfDoc, pdfNamedDest.Name);
                if (dest == null)
                    continue;

                var info = new NamedDest(pdfNamedDest.Name, pdfNamedDest.Page);
                info.ActionInfo = new ActionInfo
                {
                    Action = 0,
                    DestPageType = 0,
                    DestPage = ObjEx.GetDestPageIndex(dest),
                    ZoomRect = new FixedRect(ObjEx.GetDestZoomRect(dest, 0)),
                    Zoom = ObjEx.GetDestZoom(dest, 0)
                };
                // Both magnifications come from the same fit-view type and zoom, so they always
                // hold equal values.
                info.ActionInfo.ActionProperties.Magnification = Translation.GetMagnificationValueFromString(ObjEx.GetDestFitViewType(dest), info.ActionInfo.Zoom);
                info.ActionInfo.ActionProperties.NamedDestMagnification = Translation.GetMagnificationValueFromString(ObjEx.GetDestFitViewType(dest), info.ActionInfo.Zoom);

                dests.Add(info);
            };

            return dests;
        }
    }
}
