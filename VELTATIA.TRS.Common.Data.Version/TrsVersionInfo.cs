/*
 * Carries one library's file and product version together with the server, port and source that
 * reported it, in a form both binary and data-contract serializers accept.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Data.Version
{
    /// <summary>
    /// Version of one installed library, tagged with the server, port and source (service) that
    /// reported it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TrsVersionInfo
    {
        public TrsVersionInfo()
        {
        }

        /// <summary>
        /// A null fileVersionInfo leaves FileName, FileVersion and ProductVersion null; otherwise
        /// the directory is dropped from the path, so bin\a.dll becomes a.dll.
        /// </summary>
        public TrsVersionInfo(string server, string port, string source, FileVersionInfo fileVersionInfo)
        {
            Server = server;
            Port = port;
            Source = source;
            if (fileVersionInfo != null)
            {
                FileName = Path.GetFileName(fileVersionInfo.FileName);
                FileVersion = fileVersionInfo.FileVersion;
                ProductVersion = fileVersionInfo.ProductVersion;
            }
        }

        /// <summary>
        /// Every property carries DataMember, since DataContractSerializer writes only marked
        /// members of a DataContract type.
        /// </summary>
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public string Port { get; set; }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileVersion { get; set; }

        [DataMember]
        public string ProductVersion { get; set; }
    }
}
