/*
 * EAEU submission whose regional, ICH and VD regional backbone paths all return the same index
 * file name, which it takes from ViewerAppSettings.
 */
using VELTATIA.TRS.Viewer.Configuration;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.EAEU
{
    public class EAEUSubmission : Submission
    {
        /// <summary>
        /// Field initializers run before the base constructor, so the overrides below already
        /// return this name while the base constructor runs.
        /// </summary>
        protected string EAEUIndexFilename = ViewerAppSettings.GetEAEUIndexFileName();

        public EAEUSubmission()
            : base()
        {
        }

        public EAEUSubmission(string regionName)
           : base(regionName)
        {

        }

        public override string RegionalBackboneFilePath
        {
            get { return EAEUIndexFilename; }
        }

        public override string IchBackboneFilePath
        {
            get { return EAEUIndexFilename; }
        }

        public override string VdRegionalBackboneFilePath
        {
            get { return EAEUIndexFilename; }
        }
    }
}
