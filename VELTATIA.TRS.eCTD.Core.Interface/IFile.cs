/*
 * Declares the disposable file attached to a leaf. It wraps a Dms-namespace IFile, aliased
 * IDmsFile, together with its chronicle id, content type, driver and rendition handle. Clone
 * produces a new file for another leaf under a target document type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IDmsFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

    public interface IFile : IDisposable
    {
        ILeaf Leaf { get; }
        IDmsFile DmsFile { get; }
        string ChronicleId { get; }
        ContentType ContentType { get; }
        string Driver { get; }
        IFile Clone( ILeaf leaf, DocumentType targetDocumentType );
        IDmsRendition Handle { get; }
    }
}
