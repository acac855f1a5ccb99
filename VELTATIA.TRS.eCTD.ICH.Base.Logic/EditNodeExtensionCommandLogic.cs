/*
 * ICH node-extension edit command that only forwards construction to the core base class.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class EditNodeExtensionCommandLogic : VELTATIA.TRS.eCTD.Core.Base.EditNodeExtensionCommandLogic
    {
        public EditNodeExtensionCommandLogic() : base()
        {
        }
    }
}
