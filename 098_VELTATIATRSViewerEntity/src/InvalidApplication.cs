
namespace VELTATIA.TRS.Viewer.Entity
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
