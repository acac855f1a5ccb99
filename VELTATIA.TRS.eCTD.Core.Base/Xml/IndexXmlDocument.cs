using System;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.Common;
using VELTATIA.TRS.Common.Core;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.WCF.DMS.Domain;

using log4net;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
namespace VELTATIA.TRS.eCTD.Core.Base.Xml
{
    /// <summary>This is the xml document for the index.xml</summary>
    public class IndexXmlDocument : XmlDocument, IIndexXmlDocument
    {
        #region - public -
        /// <summary>The file name</summary>
        public const string IndexXml = "index.xml";
        #endregion - public -

        #region - private -
        /// <summary>Logger</summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion - private -

        /// <summary>Create an instance of this class.</summary>
        /// <param name="xmlSubmission">The xml submission</param>
        public IndexXmlDocument(IXmlSubmission xmlSubmission) : base(xmlSubmission) { }

        /// <summary>Create an instance of this class.</summary>
        /// <param name="settings">The configuration settings</param>
        /// <param name="file">The file</param>
        /// <param name="documentType">The document type</param>
        public IndexXmlDocument(IConfigurationSettings settings, IFile file, DocumentType documentType) : base(settings, file, documentType) { }
        /// <summary>Create an instance of this class.</summary>
        /// <param name="xmlSubmission">The xml submission</param>
        /// <param name="file">The reference file</param>
        public IndexXmlDocument(IXmlSubmission xmlSubmission, IFile file) : base(xmlSubmission, file) { }
        /// <summary>Create an instance of this class.</summary>
        /// <param name="xmlSubmission">The xml submission</param>
        /// <param name="xmlDocument">The document</param>
        /// <param name="schema">The schema</param>
        public IndexXmlDocument(IXmlSubmission xmlSubmission, System.Xml.XmlDocument xmlDocument, ISchema schema) : base(xmlSubmission, xmlDocument, schema) { }

        /// <summary>Create a blank instance for DI</summary>
        public IndexXmlDocument() { }

        /// <summary>Gets the file name</summary>
        public override string FileName
        {
            get
            {
                return IndexXml;
            }
        }

        /// <summary>Gets the regional specific instance</summary>
        public virtual IRegionalXmlDocument Regional { get; set; }

        /// <summary>Gets the element that is added to the backbone</summary>
        public virtual ILeafElement RegionalLeafElement
        {
            get
            {
                // Derived classes must override this; reading it on this class always throws.
                throw new NotImplementedException("Shall be implemented in derived classes");
            }
        }

        /// <summary>Return the checksum</summary>
        public virtual string Checksum
        {
            get
            {
                // The local copy is purged in the finally block even when reading the text throws.
                // A file that cannot be opened, or that holds no text, gives null.
                IFile file = null;
                try
                {
                    file = new Dms.File().Open(Settings, Md5TextPath);
                    if (file != null)
                    {
                        // Surrounding whitespace, such as a trailing newline, is removed so the
                        // value can be compared directly to a computed hash.
                        var checksum = file.LocalCopy.Text;
                        return checksum == null ? checksum : checksum.Trim();
                    }
                }
                finally
                {
                    if (file != null) file.Purge(false);
                }
                return null;
            }
        }

        /// <summary>Return the checksum</summary>
        public virtual string OriginalChecksum
        {
            get
            {
                IFile file = null;
                try
                {
                    file = new Dms.File().Open(Settings, Md5TextPath);
                    if (file != null)
                    {
                        // Unlike Checksum, this returns the text exactly as stored, whitespace
                        // included.
                        var checksum = file.LocalCopy.Text;
                        return checksum == null ? checksum : checksum;
                    }
                }
                finally
                {
                    if (file != null) file.Purge(false);
                }
                return null;
            }
        }

        /// <summary>Gets the path to the md5 text</summary>
        public virtual IFilePath Md5TextPath
        {
            get
            {
                // The checksum file sits in the same folder as the index, e.g. a sibling
                // index-md5.txt next to index.xml.
                return DmsPath.Parent.Combine("index-md5.txt", true, DmsDocumentType);
            }
        }

        /// <summary>Gets the DTD file</summary>
        public virtual IFile DtdFile
        {
            get;
        }

        /// <summary>Remove the empty folders</summary>
        public virtual void RemoveEmptyFolder()
        {
            this.DocumentElement.RemoveEmptyFolder();
        }

        /// <summary>Gets the supported state</summary>
        public virtual bool Supported
        {
            get
            {
                // Uses a default of false, so a version with no configuration entry counts as
                // unsupported. The two-argument overload defaults to true instead.
                var version = XmlSubmission.Documents.Index.SchemaVersion;
                return GetSchemaSupported(XmlSubmission.Settings, version, false);
            }
        }

        /// <summary>Gets the path to the backbone file</summary>
        public virtual string BackboneFile
        {
            get
            {
                return GetBackboneFile(XmlSubmission.Settings);
            }
        }

        /// <summary>Merge duplicate nodes in the index</summary>
        public virtual void MergeDuplicateNodes()
        {
            throw new NotImplementedException("Shall be override in derived classes");
        }

        /// <summary>Merge duplicate nodes in the index</summary>
        public virtual void MergeDuplicateNodes(string[] templateNodeIds, bool recur)
        {
            throw new NotImplementedException("Shall be override in derived classes");
        }

        /// <summary>Checking whether the specified file is present in this document</summary>
        /// <param name="file">The file to be checked</param>
        public override bool Contains(IFile file)
        {
            // A leaf whose file fails to open is logged and skipped, so one bad leaf does not stop
            // the search. The file argument and its Path must be non-null.
            foreach (var leaf in LeafElements)
            {
                try
                {
                    var underlying = leaf.OpenDmsFile();
                    if (underlying != null)
                    {
                        if (underlying.Path.Equals(file.Path)) return true;
                    }
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("Contains eating exception: ", e);
                }
            }
            // Regional must be set before calling; a null Regional throws here once no leaf has
            // matched.
            if (((IXmlDocument)Regional).Contains(file)) return true;
            return false;
        }

        /// <summary>Gets whether the schema version is supported by the current configuration</summary>
        /// <param name="settings">The configuration settings</param>
        /// <param name="schemaVersion">The schema version</param>
        public virtual bool GetSchemaSupported(IConfigurationSettings settings, string schemaVersion)
        {
            bool defaultValue = true;
            return GetSchemaSupported(settings, schemaVersion, defaultValue);
        }
        /// <summary>Gets whether the schema version is supported by the current configuration</summary>
        /// <param name="settings">The configuration settings</param>
        /// <param name="schemaVersion">The schema version</param>
        /// <param name="defaultValue">The default value for the supported state</param>
        public virtual bool GetSchemaSupported(IConfigurationSettings settings, string schemaVersion, bool defaultValue)
        {
            // For schema version 3.2 the key is ECTD\Validation\ICH\3.2.
            var key = string.Format("ECTD\\Validation\\ICH\\{0}", schemaVersion);
            return GetSupported(settings, key, defaultValue);
        }

        /// <summary>Get the list of specified sections.</summary>
        public virtual string[] StudySections => new string[]
        {
            "m4-2",
            "m5-3"
        };

        /// <summary>Get the list of file-tag specified sections.</summary>
        public virtual string[] FileTagSpecificSections => new string[] {
            "ich-m4-2-2-7",
            "ich-m4-2-3-7",
            "ich-m4-3",
            "ich-m5-2",
            "ich-m5-3-1-4",
            "ich-m5-3-5-3",
            "ich-m5-3-5-4",
            "ich-m5-3-6",
            "ich-m5-4"
        };

        #region - protected -
        /// <summary>Select the first element</summary>
        protected override IXmlElement SelectFirstElement(IEnumerable<IXmlElement> elements)
        {
            // Settings must be the compile configuration type; any other type makes this cast
            // throw.
            var settings = (Compile.ConfigurationSettings)Settings;
            if (settings.IsCumulativeSubmission)
            {
                // Going through an integer drops leading zeros, so sequence 0003 compares as 3.
                // This matters because the comparison below is a plain string match.
                string seq = Settings.SourceSequence.ToInt32().ToString();
                var first = elements?.FirstOrDefault(xe => CompareSequence(seq, xe));
                // When no element matches the sequence, the first element is used. A null
                // collection gives null.
                if (first == null) first = elements?.FirstOrDefault();
                return first;
            }
            else
            {
                return base.SelectFirstElement(elements);
            }
        }

        private bool CompareSequence(string seq, IXmlElement xe)
        {
            // An element without internalSortOrder is matched through its children, depth first,
            // and the first match wins.
            string internalValue = xe.Handle.GetAttribute("internalSortOrder");
            if (string.IsNullOrEmpty(internalValue) && xe.ChildElements.Count() != 0)
            {
                foreach (var xchild in xe.ChildElements)
                {
                    if (CompareSequence(seq, xchild))
                    {
                        return true;
                    }
                }
            }

            // The sequence is the text before the first '-', e.g. 3-12 gives 3. A value with no
            // '-' makes Substring receive -1 and throw.
            var xseq = string.IsNullOrEmpty(internalValue) ? null : internalValue.Substring(0, internalValue.IndexOf('-'));
            // An element with no internalSortOrder and no matching child gives null here, which
            // never equals the sequence.
            return seq == xseq;
        }
        #endregion - protected -
    }
}
