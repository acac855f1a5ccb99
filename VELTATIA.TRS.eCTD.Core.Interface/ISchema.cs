/*
 * Describes a backbone schema: its name, version, DTD and stylesheet files, namespace and prefix,
 * root node, header and checksums. Open finds a schema either by XML document type or by name,
 * each with a version. Create builds one from an eCTD template, and all three return an ISchema.
 * Because it is IDisposable, every instance obtained this way is for its holder to dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ISchema : IDisposable
    {
        Common.Core.Interface.ITemplate Template { get; }
        string Name { get; }
        string Version { get; }
        bool Outdated { get; }
        Common.Configuration.Interface.IUtilChecksum[] UtilChecksums { get; }
        /// <summary>
        /// There are two lookups: by the System.Xml document type of a loaded file or by schema
        /// name. Both are narrowed by version.
        /// </summary>
        Interface.ISchema Open(global::System.Xml.XmlDocumentType documentType, string version);
        Interface.ISchema Open(string name, string version);
        Interface.ISchema Create(Common.Core.Interface.IEctdTemplate template);
        string DtdVersion { get; }
        string RootNodeName { get; }
        string Prefix { get; }
        bool IsRegional { get; }
        string Namespace { get; }
        Common.Win.IO.FileInfo[] DtdFiles { get; }
        Common.Win.IO.FileInfo[] StyleSheetFiles { get; }
        bool DtdToRegional { get; }
        bool StyleSheetToRegional { get; }
        string Header { get; }
        string XLinkNamespace { get; }
        string RelatedSequenceXPath { get; }
        string Title { get; }
        string ValidValuesXml { get; }
        string StyleSheet { get; }
        string SystemId { get; }
        string DocumentTypeName { get; }
        Interface.ILogLevelCollection LogLevels { get; }
        string InfoTypeName { get; }
    }
}
