/*
 * Indication type for this eCTD layer that adds no behaviour and only forwards its constructors to
 * the shared ICH Indication base class.
 */
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using System.Xml.Serialization;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class Indication : VELTATIA.TRS.Common.ICH.Base.Logic.Indication
    {
        [global::Unity.InjectionConstructor]
        public Indication() { }

        /// <summary>
        /// Passes a null folder name on to the two-argument constructor.
        /// </summary>
        public Indication(string name) : this(name, null) { }

        public Indication(string name, string folderName) : base(name, folderName) { }

    }
}
