
/*
 * A Dossier subtype whose display name is always the fixed text "Invalid Dossier".
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class InvalidApplication : Dossier
    {
        public override string DisplayName
        {
            get
            {
                return "Invalid Dossier";
            }
        }
    }


}
