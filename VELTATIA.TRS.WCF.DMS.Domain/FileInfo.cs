using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
	/// <summary>
	/// Represents a file.
	/// </summary>
    [DataContract]
    public class FileInfo : FileSystemInfo
	{
        /// <summary>
        /// Gets or sets the directory.
        /// </summary>
        /// <value>The directory.</value>
        [DataMember]
        public DirectoryInfo Directory { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>The checksum.</value>
        [DataMember]
        public string Checksum { get; set; }

        /// <summary>
        /// Gets or sets the text drawn from the "Folder Text" pane in the repository.
        /// The text can be up to 4,294,967,296 characters in length.
        /// </summary>
        /// <value>The text drawn from the ""Folder Text"" pane in the repository.</value>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the length (size) in bytes.
        /// </summary>
        /// <value>The length in bytes.</value>
        [DataMember]
        public long Length { get; set; }

        /// <summary>
        /// Gets or sets the extension (default = empty string) including the leading period, for example: ".doc".
        /// </summary>
        /// <value>The extension.</value>
        [DataMember]
        public string Extension { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether  the file is readonly.
        /// </summary>
        /// <value><c>true</c> if readonly; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool ReadOnly { get; set; }

	    /// <summary>
	    /// Nesting level of the file, presumably below the listed root; its base is not fixed here.
	    /// </summary>
	    [DataMember]
	    public int Depth { get; set; }
	}
}
