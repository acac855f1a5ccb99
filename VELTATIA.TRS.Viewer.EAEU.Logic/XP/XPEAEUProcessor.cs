/*
 * Sets up the EAEU eCTD processor. On construction it resolves the EAEU template detector from the
 * DI container by name, then loads the EAEU and ICH templates into a new EAEUTemplateIds instance.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;

using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.EAEU.Logic.XP
{
    public class XPEAEUProcessor : InProgressEctdProcessor, IEctdProcessor
    {

        public XPEAEUProcessor() : base()
        {
            _regionDtdDetector = DIContainerAccess.Instance.Resolve<ITemplateDtdDetector>("EAEUTemplateDetector", null);

            var eaeuTemplateIds = new EAEUTemplateIds();
            eaeuTemplateIds.LoadTemplate("EAEU");
            eaeuTemplateIds.LoadTemplate("ICH");
        }
    }
}
