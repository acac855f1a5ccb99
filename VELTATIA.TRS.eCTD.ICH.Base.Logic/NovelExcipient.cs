/*
 * Novel excipient type for this layer that adds no behaviour and only forwards its constructors to
 * the shared ICH base class.
 */
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class NovelExcipient : VELTATIA.TRS.Common.ICH.Base.Logic.NovelExcipient
    {
        [global::Unity.InjectionConstructor]
        public NovelExcipient() { }

        /// <summary>
        /// Passes a null folder name on to the two-argument constructor.
        /// </summary>
        public NovelExcipient(string name) : this(name, null) { }

        public NovelExcipient(string name, string folderName) : base(name, folderName) { }

    }
}
