/*
 * Declares a file path on top of IPath that adds an extension, a name without extension and a
 * validity flag. Its labels and document type can be set after creation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    public interface IFilePath : IPath
    {
        string Extension { get; }
        string FileNameWithoutExtension { get; }
        bool IsValid { get; }
        Label[] Labels { get; set; }
        DocumentType DocumentType { get; set; }
    }
}
