/*
 * Links a caption to a rendition by storing only the rendition's numeric ID, not the rendition
 * object.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    public class DmsDbContent : DmsBase
    {
        public DmsDbContent()
        {
        }

        /// <summary>
        /// A null rend throws NullReferenceException.
        /// </summary>
        public DmsDbContent( DmsRendition rend, string caption )
        {
            DmsRenditionKey = rend.ID;
            Caption = caption;
        }

        [DataMember]
        public long DmsRenditionKey { get; set; }

        [DataMember]
        public string Caption { get; set; }
    }
}
