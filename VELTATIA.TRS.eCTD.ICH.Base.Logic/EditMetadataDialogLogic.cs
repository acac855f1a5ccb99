/*
 * ICH metadata dialog logic that adds nothing to its framework base.
 */
namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class EditMetadataDialogLogic : VELTATIA.TRS.eCTD.Framework.Logic.EditMetadataDialogLogic
    {
        public EditMetadataDialogLogic() : base()
        {
        }
    }
}
