/*
 * Wraps a PDF library page handle with its page index, an unsigned integer so it is never
 * negative.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    public interface IPage : IDisposable
    {
        VELTATIA.TRS.Common.PDF.Interface.IPage Handle { get; }
        uint Index { get; }
    }
}
