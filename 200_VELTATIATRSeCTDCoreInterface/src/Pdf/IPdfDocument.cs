using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    public interface IPdfDocument
    {
        void Initialize();
        string FullName { get; }
        IDocument Handle { get; }
        Document Document { get; }
        Interface.Dms.IFile DmsFile { get; }
    }
}
