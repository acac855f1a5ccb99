using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents an intangible object, which consists of a content, and the file it is associated with.
    /// IDmsContent.AddContent stores a representative set of data, such as a BLOB, to the MLF file for the 
    /// indicated DMS_FILE. It adds an InfoSTEP Intangible (IDmsIntangible) to the file which knows how to 
    /// display the type of data passed in the string. When modifying an existing file, IDmsContent.AddContent
    /// allows the user to overwrite or add new data to that file. The same file can hold data
    /// as several different types. The IDmsIntangible can be examined using IDmsContent.GetContentType,
    /// and the data returned in a BLOB or as a file with the IDmsContent.PutContent(string) or
    /// IDmsContent.PutContent(BLOB) functions. The BLOB itself can be extracted using IDmsContent.GetContent().
    /// </summary>
    [DataContract]
	public class DmsContent : DmsBase
    {
        /// <summary>
        /// Used by the serializer and callers that fill properties afterwards.
        /// </summary>
        public DmsContent()
        {
        }

        /// <summary>
        /// Chains to the full constructor with a null preferred title.
        /// </summary>
        public DmsContent( DmsFile dmsFile, string contentType ) : this( dmsFile, contentType, null )
        {
        }

        /// <summary>
        /// Values are stored unchanged. An empty string keeps the existing server value, a tilde
        /// deletes it, and null is passed through as is.
        /// </summary>
        public DmsContent( DmsFile dmsFile, string contentType, string preferredTitle )
        {
            // DmsFile is a reference contract, so the same file object may be shared with other
            // members.
            DmsFile = dmsFile;
			// Expected to be one of FILE, URL, TEXT or BLOB as the property remarks describe.
			ContentType = contentType;
			// Optional; null is allowed.
			PreferredTitle = preferredTitle;
		}

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [DataMember]
        public DmsFile DmsFile { get; set; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        /// <remarks>
        /// The type of content. This is defined as a string; the recommended
        /// values are "FILE" for any operating system file, "URL" for a location
        /// within a network (including the Internet), "TEXT" for ASCII text in a
        /// character array or string, and "BLOB for binary data. If the parameter
        /// is passed as an empty string, it maintains the current value. Use a tilde
        /// (~) to delete an existing value.
        /// </remarks>
        [DataMember]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the preferred title.
        /// </summary>
        /// <value>The preferred title.</value>
        /// <remarks>
        /// An optional string used to describe the content to users; for example,
        /// "Download microform image" or "Meeting Video". If the parameter is passed
        /// as an empty string, it maintains the current value. Use a tilde (~) to
        /// delete an existing value.
        /// </remarks>
        [DataMember]
        public string PreferredTitle { get; set; }
    }
}
