/*
 * Content node for an extension folder that carries its own title.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ExtensionFolder : Content
    {
        public ExtensionFolder(Submission sub)
            : base(sub)  
        {
        }
        [DataMember]
        public string NodeExtensionTitle { get; set; }

        /// <summary>
        /// MemberwiseClone shares every reference field, so the copy has the same Submission and
        /// lists, and its OriginalContent still refers to the object it was copied from.
        /// </summary>
        public ExtensionFolder CreateShallowCopy()
        {
            return (ExtensionFolder)this.MemberwiseClone();
        }
    }
}
