/*
 * Detects archived EAEU dossiers by running the base XML DTD detector with EAEU root element,
 * sequence tag and namespace attribute names, and turns the version it finds into a short number.
 */
using System.ComponentModel.Composition;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Logic;

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    [Export(typeof(Viewer.EAEU.Interface.IArchivedEAEUDetector))]
    [ExportMetadata("Name", "ArchiveEAEUDtdDetector")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AbsArchivedEAEUDtdDectector : AbsXmlDtdDetector, Viewer.EAEU.Interface.IArchivedEAEUDetector
    {
        protected override string FirstElementName { get { return "doc:DrugRegistrationDocDossierContentDetails"; } }
        protected override string SubmissionTagName { get { return "hcsdo:SubmissionSequence"; } }
        protected override string DtdAttributeName { get => "xmlns:doc"; }

        public override string GetDtdVersion(object source)
        {
            string version = base.GetDtdVersion(source);
            // When the base detector finds no version, "1.0.0" is reported as the default.
            if (string.IsNullOrEmpty(version))
                return "1.0.0";
            else
            {
                // The version is the text after the last colon with every "v" removed; for example
                // "a:b:v1.2" becomes "1.2".
                var arrVersion = version.Split(':');
                version = arrVersion.LastOrDefault().Replace("v", "");
            }

            return version;
        }
    }

}
