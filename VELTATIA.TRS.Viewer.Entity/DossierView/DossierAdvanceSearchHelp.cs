using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Lists and search mode passed to and from an advanced search.
    /// </summary>
    [DataContract]
    public class DossierAdvanceSearchHelp
    {
        [DataMember]
        public Dictionary<string,string> DossierKeyList { get; set; }

        [DataMember]
        public Dictionary<string,string> DossierLinkList { get; set; }

        [DataMember]
        //it is advance search when true else it is quick search   
        public bool IsMetadataSearch { get; set; }

    }
}
