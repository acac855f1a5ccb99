/*
 * Extends the core template type with a lookup for the highest version among the REGIONAL
 * templates of one type. The templates are fetched through a service helper that is resolved
 * lazily from an injected factory.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using System;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class EctdTemplate : VELTATIA.TRS.Common.Core.Logic.EctdTemplate
    {
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        private IServiceHelper _serviceHelper;
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        public EctdTemplate() : base()
        {
        }

        /// <summary>
        /// Folds the matching templates starting from "0.0" and takes a template's version only
        /// when VersionNumberHelper.Compare ranks it above the current one. For versions 3.1 then
        /// 2.2, with Compare ranking 3.1 highest, the result is 3.1, and with no template of that
        /// type it stays 0.0. The type match uses string.Equals, so it is case-sensitive.
        /// </summary>
        public override string GetLastestRegionalTemplateVersion(string region)
        {
            string version = "0.0";
            var versionNumberHelper = new VersionNumberHelper();

            var templates = ServiceHelper.TemplateManager.GetEctdTemplatesByCategory<EctdTemplate>("REGIONAL");
            
            string append(string current, IEctdTemplate next)
            {
                var result = versionNumberHelper.Compare(next.Version, current) > 0 ? current = next.Version : current;
                return result;
            }
            version = templates.Where(t => t.Type.Equals(region)).Aggregate(version, append);
            return version;
        }
    }
}
