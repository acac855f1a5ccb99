using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.DB.WCF.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IDmsFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

    public interface IFile
    {
        ILeaf Leaf { get; }
        IDmsFile DmsFile { get; }
        string ChronicleId { get; }
        ContentType ContentType { get; }
        string Driver { get; }
        IFile Clone( ILeaf leaf, DocumentType targetDocumentType );
        IDmsRendition Handle { get; }
        TempFile CopyTo();
        TempFile CopyTo(bool exists);
        DmsRendition CopyTo(IDirectory directory, DocumentType targetDocumentType, NextVersion targetVersion);
        DmsRendition CopyTo(IFilePath filePath, DocumentType targetDocumentType, NextVersion targetVersion);
        DmsRendition CopyTo(IFile target, DocumentType targetDocumentType, NextVersion targetVersion);
        IDmsRendition CreateLink();
        void Delete();
        Common.Win.IO.FileInfo LocalCopy { get; }
        bool HasLocalCopy { get; }
        void Purge(bool forcibly);
        string Name { get; }
    }
}
