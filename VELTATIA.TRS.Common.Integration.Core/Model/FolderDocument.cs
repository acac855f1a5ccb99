/*
 * Node of a dossier's folder and document tree. Each FolderDocument holds its own title,
 * numbering, template node ids, lifecycle operation, storage links, file details, processing
 * status and error, and it keeps its children in FolderDocumentContent, so a whole dossier is one
 * root with nested nodes. Metadata sits in two StringDictionary maps, one for the node's own
 * values and one for inherited values.
 */
using VELTATIA.TRS.Common.Integration.Core.JsonConverters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    /// <summary>
    /// The class-level converter makes Newtonsoft.Json hand every FolderDocument, nested children
    /// included, to DossierContentConverter instead of using its default member mapping.
    /// </summary>
    [JsonConverter(typeof(DossierContentConverter))]
    public class FolderDocument
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("flagDocument")]
        public string FlagDocument { get; set; }

        /// <summary>
        /// Nullable, so an unnumbered node keeps null instead of 0.
        /// </summary>
        [JsonProperty("referenceNumber")]
        public int? ReferenceNumber { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("fileDirectory")]
        public string FileDirectory { get; set; }

        [JsonProperty("element")]
        public string Element { get; set; }

        [JsonProperty("templateNodeId")]
        public string TemplateNodeId { get; set; }

        [JsonProperty("parentTemplateNodeId")]
        public string ParentTemplateNodeId { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("lifeCycleOperation")]
        public string LifeCycleOperation { get; set; }

        [JsonProperty("documentIdOrleafId")]
        public string DocumentIdOrLeafId { get; set; }

        [JsonProperty("dmsLink")]
        public string DmsLink { get; set; }

        [JsonProperty("dmsIdentifier")]
        public string DmsIdentifier { get; set; }

        [JsonProperty("oldDmsLink")]
        public string OldDmsLink { get; set; }

        [JsonProperty("docId")]
        public string DocId { get; set; }

        [JsonProperty("folderPath")]
        public string FolderPath { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        /// <summary>
        /// Exposed in C# as DocumentType but named fileType in JSON.
        /// </summary>
        [JsonProperty("fileType")]
        public string DocumentType { get; set; }

        [JsonProperty("repositoryName")]
        public string RepositoryName { get; set; }

        [JsonProperty("modifiedFile")]
        public string ModifiedFile { get; set; }

        [JsonProperty("modifiedSeqNumber")]
        public string ModifiedSeqNumber { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        /// <summary>
        /// A public field, not a property, created empty; StringDictionary matches keys
        /// case-insensitively and returns them in lower case.
        /// </summary>
        [JsonProperty("metaData")]
        public StringDictionary MetaData = new StringDictionary();

        /// <summary>
        /// Child nodes; the list starts empty, so children can be added without a null check.
        /// </summary>
        [JsonProperty("folderDocumentContent")]
        public IList<FolderDocument> FolderDocumentContent = new List<FolderDocument>();

        [JsonProperty("inheritedMetadata")]
        public StringDictionary InheritedMetadata { get; set; } = new StringDictionary();
    }
}
