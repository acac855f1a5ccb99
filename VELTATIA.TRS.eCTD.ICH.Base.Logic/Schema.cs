using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// This interface/class is responsible for defining the Xml Schema identity,
    /// all Xml documents should have the Xml Schema.
    /// </summary>
    public class Schema : VELTATIA.TRS.eCTD.Core.Base.Schema
    {
        /// <summary>
        /// This id used to uniquely identify the Xml Schema.
        /// </summary>
        public override string SystemId
        {
            get { return base.SystemId; }
        }

        public override string StyleSheet
        {
            get { return base.StyleSheet; }
        }


    }
}
