/*
 * Reads one JSON object into a FolderDocument by looking up each known key by exact name. Most
 * values are copied as text and the reference number as a nullable int. Metadata goes to
 * JsonHelper as JSON text, and nested folder content is deserialized through JsonConvert as a list
 * of FolderDocument, so a folder can hold any depth of children. The converter only reads; writing
 * throws.
 */
using VELTATIA.TRS.Common.Integration.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Integration.Core.JsonConverters
{
    public class DossierContentConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // ReadJson always builds a plain FolderDocument, whatever matching type is requested.
            return typeof(FolderDocument).IsAssignableFrom(objectType);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // JObject.Load reads the whole object off the reader, so a non-object token at this
            // point, such as an array, makes Load throw.
            JObject jsonObject = JObject.Load(reader);
            FolderDocument document = new FolderDocument();
            // Each ?. lookup leaves the property null when the key is absent, and keys match
            // case-sensitively.
            document.Title = jsonObject["title"]?.ToString();
            document.FlagDocument = jsonObject["flagDocument"]?.ToString();
            // A missing key or a JSON null value leaves the value null. A present non-numeric
            // value throws.
            document.ReferenceNumber = jsonObject["referenceNumber"]?.ToObject<int?>();
            document.Number = jsonObject["number"]?.ToString();
            document.FileDirectory = jsonObject["fileDirectory"]?.ToString();
            document.Element = jsonObject["element"]?.ToString();
            document.TemplateNodeId = jsonObject["templateNodeId"]?.ToString();
            document.ParentTemplateNodeId = jsonObject["parentTemplateNodeId"]?.ToString();
            document.Comment = jsonObject["comment"]?.ToString();
            document.LifeCycleOperation = jsonObject["lifeCycleOperation"]?.ToString();
            // The key is spelled "documentIdOrleafId" with a lowercase l, and the JSON must use
            // exactly that spelling to be picked up.
            document.DocumentIdOrLeafId = jsonObject["documentIdOrleafId"]?.ToString();
            document.DmsLink = jsonObject["dmsLink"]?.ToString();
            document.DmsIdentifier = jsonObject["dmsIdentifier"]?.ToString();
            document.OldDmsLink = jsonObject["oldDmsLink"]?.ToString();
            document.DocId = jsonObject["docId"]?.ToString();
            document.FolderPath = jsonObject["folderPath"]?.ToString();
            document.Extension = jsonObject["extension"]?.ToString();
            // DocumentType is filled from the "fileType" key.
            document.DocumentType = jsonObject["fileType"]?.ToString();
            document.RepositoryName = jsonObject["repositoryName"]?.ToString();
            document.Version = jsonObject["version"]?.ToString();
            document.ModifiedSeqNumber = jsonObject["modifiedSeqNumber"]?.ToString();
            document.ModifiedFile = jsonObject["modifiedFile"]?.ToString();
            document.FileName = jsonObject["fileName"]?.ToString();
            document.FullName = jsonObject["fullName"]?.ToString();

            if (jsonObject["metaData"] != null)
            {
                // The metaData token is turned back into JSON text and parsed by
                // JsonHelper.JsonArrayToDictionary. When the key is absent, MetaData keeps
                // whatever FolderDocument's constructor gave it.
                document.MetaData = JsonHelper.JsonArrayToDictionary(jsonObject["metaData"].ToString());
            }
            if(jsonObject["folderDocumentContent"]!=null)
            {
                // The child array is turned back into text and deserialized with JsonConvert's
                // default settings.
                document.FolderDocumentContent = JsonConvert.DeserializeObject<List<FolderDocument>>(jsonObject["folderDocumentContent"].ToString());
            }
            return document;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanWrite keeps its default, so serializing a FolderDocument through this converter
            // reaches this line and throws.
            throw new NotSupportedException();
        }
    }
}
