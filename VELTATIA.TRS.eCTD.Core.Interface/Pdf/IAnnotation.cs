/*
 * Wraps a PDF library annotation handle, exposing its text and the wrapping page it belongs to;
 * disposable like the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    public interface IAnnotation : IDisposable
    {
        Interface.Pdf.IPage Page { get; }
        VELTATIA.TRS.Common.PDF.Interface.IAnnotation Handle { get; }
        string Text { get; }
    }
}
