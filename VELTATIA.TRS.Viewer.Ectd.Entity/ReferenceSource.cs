/*
 * Pairs a document-management driver name with a file path, and Leaf keeps one in its
 * ReferenceSource property. The constructor's dmsDriverType argument becomes DmsDriverName.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ReferenceSource
    {
        public ReferenceSource(string dmsDriverType, string fullPath)
        {
            DmsDriverName = dmsDriverType;
            FullPath = fullPath;
        }

        /// <summary>
        /// The name of driver
        /// </summary>
        [DataMember]
        public string DmsDriverName { get; set; }

        /// <summary>
        /// UNC path
        /// </summary>
        [DataMember]
        public string FullPath { get; set; }
    }
}
