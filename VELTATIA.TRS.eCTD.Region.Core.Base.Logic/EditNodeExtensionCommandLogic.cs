/*
 * Region-level command logic for editing node extensions that derives from the core base class
 * without adding any members. Its only constructor calls the base constructor and does nothing
 * else, so every behavior of this type comes from the base class.
 */
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class EditNodeExtensionCommandLogic : VELTATIA.TRS.eCTD.Core.Base.EditNodeExtensionCommandLogic
    {
        /// <summary>
        /// The constructor takes no arguments and leaves all setup to the base constructor.
        /// </summary>
        public EditNodeExtensionCommandLogic()
            : base()
        {
        }
    }
}
