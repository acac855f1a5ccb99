/*
 * Provides virtual default region and template checks for clone settings that derived classes can
 * override. Any application ID passes, the type/version and template region checks fail, no
 * message box is shown, and the region label is the source template's regional template name.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Region.Core.Base.Interface;
    using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
    using ITemplate = VELTATIA.TRS.Common.Region.Core.Base.Interface.ITemplate;

    public class CloneSettingLogic : ICloneSettingLogic
    {
        public virtual bool IsValidApplicationID(string applicationID)
        {
            return true;
        }

        public virtual bool IsValidRegion(string type, string version)
        {
            return false;
        }

        public virtual string SetlblRegionValue(ITemplate sourceTemplate)
        {
            string lblRegionValue = sourceTemplate.RegionalTemplateName;
            return lblRegionValue;
        }

        public virtual void ShowMessageBox(string destRegionType, string destRegionVersion, string regionalTemplateType, string regionalTemplateVersion)
        {
        }

        public virtual bool IsValidRegionFromTemplate(IEctdTemplate template)
        {
            return false;
        }

        /// <summary>
        /// True only when template is non-null and both regional template names match exactly,
        /// case-sensitive. sourceTemplate is dereferenced without a null check.
        /// </summary>
        public virtual bool IsValidRegionFromSourceTemplate(ITemplate sourceTemplate, ITemplate template)
        {
            bool validRegion = false;

            if (template != null && sourceTemplate.RegionalTemplateName == template.RegionalTemplateName)
            {
                validRegion = true;
            }

            return validRegion;
        }

        public CloneSettingLogic() { }
    }
}
