/*
 * Declares disposable XML helpers that read a DTD version from a document and list versions from
 * an index document and its path, loading further XML through the supplied Func<string,
 * XmlDocument>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Win.IO;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface IDataProcessor : IDisposable
    {
        string GetDtdVersion(XmlDocument xmlDocument);
        IEnumerable<string> GetElnerenVersions(XmlDocument indexXmlDocument, string indexFilePath, Func<string, XmlDocument> loadElnerenXml);
    }
}
