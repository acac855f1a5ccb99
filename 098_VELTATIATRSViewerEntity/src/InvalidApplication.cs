
namespace VELTATIA.TRS.Viewer.Entity
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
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
