using System;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.FileHandling
{
    /// <summary>
    /// Web Side model for the File Copy
    /// </summary>
    public class FileCopyInfo
    {
        /// <summary>
        /// Ticket Id to be used for being the notifier
        /// </summary>
        public string Id;

        /// <summary>
        /// Filename of the File to be Copied
        /// </summary>
        public string FileName;

        /// <summary>
        /// Request Type can be 
        /// 1) Open In External Applications (2) External Copy
        /// </summary>
        public string RequestType;

        /// <summary>
        /// Dossier Key of the Request
        /// </summary>
        public long DossierKey;

        /// <summary>
        /// Full Path of the leaf that is calling the service
        /// </summary>
        public string OriginalPath;

        /// <summary>
        /// ObjectId from the D2 System
        /// </summary>
        public string ObjectId;

        /// <summary>
        /// LeafId of the Request
        /// </summary>
        public string LeafId;

        /// <summary>
        /// Sequence Number of the Request
        /// </summary>
        public string SequenceNumber;

        /// <summary>
        /// Leaf status of the node (if leaf node exists in tree then Initial if deleted then Ins/Del/Upd
        /// </summary>
        public string LeafStatus;

        /// <summary>
        /// To check if its a MediaFile or not 
        /// </summary>
        public bool IsMediaFile;

        /// <summary>
        /// Media file type (mp3,avi)
        /// </summary>
        public string MediaType;

        /// <summary>
        /// To Handle the openfile location
        /// </summary>
        public string OpenSource;

        /// <summary>
        /// Represents a hyperlink to a file or a web page
        /// </summary>
        public string Url;

        /// <summary>
        /// D2 or UNC drive
        /// </summary>
        public string DriverType;

        /// <summary>
        /// Content type related to the document same as the @leafType eCTD
        /// </summary>
        public string ContentType;

        /// <summary>
        /// Extension of the document
        /// </summary>
        public string extension;

        /// <summary>
        /// Attribute for the D2 document
        /// </summary>
        public string Version;

        /// <summary>
        /// Attribute for the D2 document
        /// </summary>
        public string Volume;

        /// <summary>
        /// Attribute for the D2 document
        /// </summary>
        public string InitialID;

        /// <summary>
        /// Whether its a LeafNode or not based on the NodeText
        /// </summary>
        public bool IsNonHeirarchy;

        // These 3 fields are specific to Edit & Open in External Application
        // 1) FileVdPath, 2) FileUncPath, 3) LeafType

        /// <summary>
        /// File path from the "vd:" & "hd:" keys from the location.xml
        /// </summary>
        public string FileVdPath;

        /// <summary>
        /// File path hyperlink from the UNC & HTTP that is generated from the location.xml
        /// </summary>
        public string FileUncPath;

        /// <summary>
        /// Leaf File Type from teh location.xml, "pdf", "doc", "ppt", "xls", "htm", "html", "SCD","JPG", 
        /// "GIF","PNG","tif", "url", "lnk"
        /// </summary>
        public string LeafType;

        /// <summary>
        /// The Destination folder where the converted document/ file is going to be copied
        /// </summary>
        public string Destination;

        // This are for the NotificationMessage
        /// <summary>
        /// Notification Message for Message Processing from Auditing or other operation calls
        /// </summary>
        public string NotificationMessage;

        /// <summary>
        /// DmsInitialID of the Decrypted Dossier key
        /// </summary>
        public string DmsInitialID;

        /// <summary>
        /// Module Number of the selected document from the outline tree
        /// </summary>
        public string ModuleNumber;

        /// <summary>
        /// Source file Path from the Location of the Repository
        /// </summary>
        public string SourceFilePath;

        /// <summary>
        /// Destination Path from the Cached location
        /// </summary>
        public string DestinationCachedPath;

        /// <summary>
        /// Flag which will indicate whether the file is EAEU or no
        /// </summary>
        public bool IsEAEU;

        /// <summary>
        /// Path for GetDossierInformation method to Get Transmition Level and Archive Number when downloading files
        /// </summary>
        public string PathGetDossierInfo;

        /// <summary>
        /// Flag to check if DMS cache path.
        /// </summary>
        public bool IsDMSCachePath;

        /// <summary>
        /// Template Node Id of the current selected node
        /// </summary>
        public string TemplateNodeId { get; set; }

        /// <summary>
        /// Parent Template Node Id of the current selected node
        /// </summary>
        public string ParentTemplateNodeId { get; set; }

        /// <summary>
        /// Name of the current selected node
        /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// Type of the current selected node
        /// </summary>
        public string NodeType { get; set; }

        /// <summary>
        /// Page number of the current selected node
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Submission key of the current node
        /// </summary>
        public long SubmissionKey { get; set; }

        /// <summary>
        /// Check this is ELNEREN node
        /// </summary>
        public Boolean IsElnerenLeaf { get; set; }
    }
}
