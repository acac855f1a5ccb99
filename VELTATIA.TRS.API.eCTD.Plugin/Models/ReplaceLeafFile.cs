/*
 * Request to replace the file behind a leaf node with a DMS rendition: path, content type, bind
 * version, copy folder and language. It also carries the naming-check, underscore and
 * existing-file switches and the DMS content object.
 */
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ReplaceLeafFile
    {
        public long LeafNodeKey { get; set; }
        public long DmsRenditionKey { get; set; }
        public bool IgnoreUnderscores { get; set; }
        public bool EnableNamingCheck { get; set; }
        public bool IgnoreExistedFile { get; set; }
        public string DmsFilePath { get; set; }
        public string ContentType { get; set; }
        public string BindVersion { get; set; }
        public string CopyFolder { get; set; }
        /// <summary>
        /// The only lower-camel-case member, named as it stands.
        /// </summary>
        public DmsContent dmsContent { get; set; }
        public string LanguageCode { get; set; }
    }
}
