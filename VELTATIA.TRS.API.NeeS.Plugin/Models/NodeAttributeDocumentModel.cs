/*
 * Attributes of a document node for editing: base node attributes plus the document key, bookmark
 * settings, page selection, source path, initial ID and a full DocumentObjectModel. The Allow
 * flags, PDF version fields, page range and DMS version list are not set by the constructor and
 * are left to callers. AddItemToFileProps keeps one entry per key when entries are added through
 * it, in insertion order.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NodeAttributeDocumentModel : AbstractNodeAttributeModel
    {
        public long DocumentKey { get; set; }

        public DocumentObjectModel DocumentObject { get; set; }

        public BookmarkType BookmarkType { get; set; }

        public int PageCount { get; set; }

        public bool IsAllPages { get; set; }

        public int FromPage { get; set; }

        public int ToPage { get; set; }

        public int PageTotal { get; set; }

        public string Source { get; set; }

        public string Version { get; set; }

        public string PdfVersionForHybird { get; set; }

        public bool IsPdfVersionForHybird { get; set; }

        public bool AllowOutputPDFVersionOption { get; set; }

        public bool AllowUpdatePageCountandTimeStamp { get; set; }

        public bool AllowUpdateDocumentBindingVersion { get; set; }

        public bool AllowUpdateDocumentMetaData { get; set; }

        public bool AllowDocumentBindVersionDisableMessagePrompt { get; set; }

        public bool ShowDraftWarning { get; set; }

        public string UpdateDocumentBindVersionType { get; set; }

        /// <summary>
        /// Builds a new array on each read: the names of two OutputPDFVersion values followed by
        /// four version strings, six choices in all.
        /// </summary>
        public string[] PdfVersions
        {
            get
            {
                return new[]
                {
                  Enum.GetName(typeof(OutputPDFVersion), OutputPDFVersion.REPDF),
                  Enum.GetName(typeof(OutputPDFVersion), OutputPDFVersion.ORIGINAL),
                  "1.4",
                  "1.5",
                  "1.6",
                  "1.7"
                };
            }
        }

        /// <summary>
        /// Starts empty so AddItemToFileProps can search and add without a null check.
        /// </summary>
        public IList<KeyValuePair<string, string>> DmsFileAttributes { get; set; } = new List<KeyValuePair<string, string>>();

        public string InitialId { get; set; }

        public IList<string> DmsFileVersions { get; set; }

        public NodeAttributeDocumentModel()
        {
        }

        public NodeAttributeDocumentModel(IPubNode node) : base(node)
        {
            // node.Document, its DmsDocument and node.DataModel must be non-null; only the master
            // page is optional.
            if (node.Document.MasterPage != null)
            {
                MasterPage = new MasterPageModel(node.Document.MasterPage);
            }
            // DocumentKey is Document.ID, while DocumentObject.ID becomes DataModel.DocumentKey,
            // so the two come from different properties.
            DocumentKey = node.Document.ID;
            BookmarkType = node.Document.BookmarkType;
            // The stored value is cast through int, so the two bookmark option types must share
            // numeric values.
            BookmarkOptions = (BookmarkOptions)(int)node.DataModel.BookMarkOptions.Value;
            // True exactly when the document is not split.
            IsAllPages = !node.Document.IsSplit;
            Source = node.Document.DmsDocument.ReferencePath;
            InitialId = node.Document.DmsDocument.InitialID;
            DocumentObject = new DocumentObjectModel(node.Document);
        }
        public void AddItemToFileProps(string name, string val)
        {
            // Example: adding ("Author", "A") then ("Author", "B") leaves one entry ("Author",
            // "B") at the first entry's position.
            var exists = DmsFileAttributes.Any(x => x.Key == name);
            if (!exists)
            {
                DmsFileAttributes.Add(new KeyValuePair<string, string>(name, val));
            }
            else
            {
                // SingleOrDefault throws if two entries share the key, which can happen only if
                // the list was filled without this method.
                var idx = DmsFileAttributes.IndexOf(DmsFileAttributes.SingleOrDefault(s => s.Key == name));
                DmsFileAttributes[idx] = new KeyValuePair<string, string>(name, val);
            }
        }
    }
}
