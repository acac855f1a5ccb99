/*
 * Substance type for this layer that adds nothing beyond constructors, which forward the name,
 * manufacturer, folder name and an optional template alias to the shared ICH base.
 */
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class Substance : VELTATIA.TRS.Common.ICH.Base.Logic.Substance
    {
        /// <summary>
        /// Marked as the constructor Unity uses to build instances.
        /// </summary>
        [global::Unity.InjectionConstructor]
        public Substance() { }

        public Substance(string name, string manufacturer, string folderName) : base(name, manufacturer, folderName) { }

        public Substance(string name, string manufacturer, string folderName, string templateAlias) : base(name, manufacturer, folderName, templateAlias) { }
    }
}
