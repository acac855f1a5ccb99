/*
 * A serialisable template tree node holding a title, a name, a node path, a leaf path and an id.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public class TemplateNode
    {
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string NodeName { get; set; }
        [DataMember]
        public string NodePath { get; set; }
        [DataMember]
        public string LeafPath { get; set; }
        [DataMember]
        public string NodeId { get; set; }

        /// <summary>
        /// All five properties are strings, so the memberwise copy can be edited without changing
        /// the original.
        /// </summary>
        public TemplateNode CreateShallowCopy()
        {
            return (TemplateNode)MemberwiseClone();
        }
    }
}
