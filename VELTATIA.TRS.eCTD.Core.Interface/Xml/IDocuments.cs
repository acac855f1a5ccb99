/*
 * Bundles the index and regional XML documents with their checksums, lists all XML documents
 * together, and finds a leaf element by its file path. It is disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface IDocuments : IDisposable
    {
        IIndexXmlDocument Index { get; }
        IRegionalXmlDocument Regional { get; }
        IChecksums Checksums { get; }
        ILeafElement SelectLeaf(IFilePath filePath);
        IXmlDocument[] XmlDocuments { get; }
    }
}
